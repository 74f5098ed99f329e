/*
 * Carries the progress of an FTP transfer, both as display text and as a numeric value.
 */
namespace QuabeTro.Messages
{
    public class FtpTransferProgressMessage
    {
        public FtpTransferProgressMessage()
        {
        }

        /// <summary>
        /// 1.5245
        /// </summary>
        public string ProgressText { get; set; }

        /// <summary>
        /// 0.1245
        /// </summary>
        public double ProgressValue { get; set; }
    }
}
