// Stand-in for App Center (Microsoft.AppCenter, .Analytics, .Crashes): no service is reached; the start and the tracked
// errors go nowhere, and the attachment callback for crash reports is kept but never asked.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) { }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport { }

    public class ErrorAttachmentLog
    {
        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) => new ErrorAttachmentLog();

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string fileName, string contentType) => new ErrorAttachmentLog();
    }

    public static class Crashes
    {
        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) { }
    }
}
