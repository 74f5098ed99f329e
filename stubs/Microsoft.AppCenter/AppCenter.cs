// Stand-in for App Center (Microsoft.AppCenter, .Analytics, .Crashes): no service is reached; what the app tells it
// (the start, the services, the tracked errors, the attachment callback for crash reports) is kept in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string AppSecret { get; private set; }
        public static Type[] Services { get; private set; } = new Type[0];

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services = services;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
        public ErrorReport(Exception exception) => Exception = exception;
        public Exception Exception { get; }
    }

    public class ErrorAttachmentLog
    {
        public string FileName { get; private set; }
        public string ContentType { get; private set; }
        public byte[] Data { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { Data = Encoding.UTF8.GetBytes(text ?? ""), FileName = fileName, ContentType = "text/plain" };

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string fileName, string contentType) =>
            new ErrorAttachmentLog { Data = data, FileName = fileName, ContentType = contentType };
    }

    public static class Crashes
    {
        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

        /// <summary>Every error tracked.</summary>
        public static ConcurrentQueue<Exception> TrackedErrors { get; } = new ConcurrentQueue<Exception>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) => TrackedErrors.Enqueue(exception);
    }
}
