/*
 * Backs the help screen: it builds a fixed list of four manual pages whose icons follow the
 * current theme, opens a web view page for the page the user picks, and lets the user mail the log
 * file. A pick runs through ManualPage_SelectedCommand into ManualPage_Selected, which pushes a
 * ManualWebViewViewModel for that item onto the host router. The send path reads the file whose
 * path the logs-directory service returns and shows its text in an alert. It then asks the user
 * for a note and passes the note to SendMail, which attaches the same file and sends the mail
 * synchronously over SMTP.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Windows.Input;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using QuabeTro.Models;
using System.Net.Mail;
using QuabeTro.Services;
using System.IO;
using Acr.UserDialogs;
using QuabeTro.LanguageResources;
using System.Reactive.Linq;
using System.Threading.Tasks;
using NLog;
using System.Net.Mime;

namespace QuabeTro.ViewModels
{
    public partial class ManualViewModel : BaseViewModel
    {
        /// <summary>
        /// A single static logger is shared by every instance of this view model.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Filled once in the constructor, so the icon colours match the theme that was active when
        /// the view model was created.
        /// </summary>
        [Reactive] public partial ObservableCollection<ListItemWithIcon> ManualPages { get; set; }

        /// <summary>
        /// Reset to false each time the view activates, through the main thread because it is bound
        /// to the UI.
        /// </summary>
        [Reactive] public partial bool IsSendButtonVisible { get; set;  }

        public ReactiveCommand<ListItemWithIcon, Unit> ManualPage_SelectedCommand { get; set; }

        /// <summary>
        /// A new Command is built on each read of the property. The lambda awaits the task, so
        /// failures reach the try/catch inside SendEmailWithLogFileAsync.
        /// </summary>
        public ICommand SendEmailWithLogFileCommand => new Command(async () => await SendEmailWithLogFileAsync());

        public ManualViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(AppResources.HelpAndManual, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            // Wraps ManualPage_Selected so a list selection can bind to a command that takes the
            // tapped item.
            ManualPage_SelectedCommand = ReactiveCommand.Create<ListItemWithIcon>(
                item => ManualPage_Selected(item));

            ManualPages = getManualsList();

            // Runs on every activation of the view, not only the first.
            this.WhenActivated(disposables =>
           {
               Device.BeginInvokeOnMainThread(() =>
               {
                   IsSendButtonVisible = false;
               });

               Disposable
                    .Create(() =>
                    {
                    })
                    .DisposeWith(disposables);
           });
        }

        /// <summary>
        /// Builds the page list. Each Id is the HTML file name that ManualWebViewViewModel appends
        /// to its resource path. Only the Dark theme gives "_white"; Light and Unspecified keep
        /// "_blue". For example, "infoAbout" becomes "infoAbout_white.png" in dark mode and
        /// "infoAbout_blue.png" otherwise.
        /// </summary>
        public ObservableCollection<ListItemWithIcon> getManualsList()
        {
            var appTheme = GlobalSettings.Instance.CurrentTheme;
            string appThemeColor = "_blue";
            if (appTheme == OSAppTheme.Dark)
            {
                appThemeColor = "_white";
            }
            return new ObservableCollection<ListItemWithIcon>
            {
                new ListItemWithIcon
                {
                    Id = "eman_intro.html",
                    Title = "Intro",
                    ImageItem = ImageSource.FromFile("infoAbout" + appThemeColor + ".png"),
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Id = "eman_sim.html",
                    Title = "Simulator",
                    ImageItem = ImageSource.FromFile("simulator" + appThemeColor + ".png"),
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Id = "eman_wlan.html",
                    Title = "Wi-Fi",
                    ImageItem = ImageSource.FromFile("wifi" + appThemeColor + ".png"),
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Id = "eman_ble.html",
                    Title = "Bluetooth LE",
                    ImageItem = ImageSource.FromFile("bluetooth" + appThemeColor + ".png"),
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
            };
        }

        /// <summary>
        /// Any exception from reading the log, from the dialogs or from SMTP ends in the catch,
        /// which logs the full exception and shows its message. The finally hides the loading
        /// indicator on every path, including a cancelled prompt.
        /// </summary>
        private async Task SendEmailWithLogFileAsync()
        {
            try
            {
                logger.Error("Test crash will be send");
                await generateTestCrashAsync();
                // The prompt result is passed on only when the user confirms; cancelling stops the
                // send.
                var promtResult = await UserDialogs.Instance.PromptAsync("please add some additional Info, where the bug or error happened", "add additional information", "OK", AppResources.Cancel);
                if (!promtResult.Ok)
                {
                    return;
                }

                // The indicator appears only after the user confirms, and it stays up while
                // SendMail blocks.
                UserDialogs.Instance.ShowLoading();
                
                logger.Error("send Log File manually");
                // The user's note becomes the mail body; an empty entry gives an empty body.
                SendMail(promtResult.Text);
                await generateTestCrashAsync();
            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                logger.Error("Could not send Log File because of Exception: \n" + e.ToString());
                await UserDialogs.Instance.ConfirmAsync(e.Message, "Could not send Log File", "OK", AppResources.Cancel);
            }
            finally 
            {
                UserDialogs.Instance.HideLoading();
            };
        }

        public async Task generateTestCrashAsync()
        {
            logger.Error("Test crash will be send");

          // The value from GetLogsDir is used as the path of a single file, and its whole content
          // is read into memory.
          string text = System.IO.File.ReadAllText(DependencyService.Get<IDirectory>().GetLogsDir());

            await UserDialogs.Instance.AlertAsync(text, "Log Text", "Ok");
        }

        /// <summary>
        /// Builds one message with fixed sender, recipient and subject, attaches the log file when
        /// a path exists, and sends it synchronously. Send failures surface as exceptions for the
        /// caller to handle.
        /// </summary>
        public void SendMail(string text)
        {
            System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
            SmtpClient SmtpServer = new SmtpClient("smtp.gmail.com");

            mail.From = new MailAddress("app.logs@mail.example");
            mail.To.Add("support@mail.example");
            mail.Subject = "Test Mail - 1";
            mail.Body = text;

            var logDir = DependencyService.Get<IDirectory>().GetLogsDir();
            // With a null path the mail is still sent, only without an attachment.
            if (logDir != null)
            {
                // The bytes are read up front, so the attachment stream does not depend on the
                // file staying open or unchanged.
                byte[] content = File.ReadAllBytes(logDir);

                Attachment attachment = new Attachment(new MemoryStream(content), "QuabeTro.log", "application/octet-stream");


                // FileInfo supplies the file's dates, name and length for the content disposition
                // headers below.
                FileInfo fileInfo = new FileInfo(logDir);

                ContentDisposition disposition = attachment.ContentDisposition;
                disposition.CreationDate = fileInfo.CreationTime;
                disposition.ModificationDate = fileInfo.LastWriteTime;
                disposition.ReadDate = fileInfo.LastAccessTime;
                // Puts the file's own name into the disposition header, alongside the name given
                // in the Attachment constructor.
                disposition.FileName = fileInfo.Name;
                // The size comes from the file on disk when this line runs, not from the byte
                // array read above.
                disposition.Size = fileInfo.Length;
                disposition.DispositionType = DispositionTypeNames.Attachment;

                mail.Attachments.Add(attachment);
            }

            // Port 587 with EnableSsl set makes SmtpClient upgrade the connection with STARTTLS.
            SmtpServer.Port = 587;
            SmtpServer.Credentials = new System.Net.NetworkCredential("app.logs@mail.example", "<SMTP_PASSWORD>");
            SmtpServer.EnableSsl = true;

            // Blocks the calling thread until the server accepts the mail or an exception is
            // thrown.
            SmtpServer.Send(mail);
        }

        public void ManualPage_Selected(ListItemWithIcon item)
        {
            var manualWebViewViewModel = new ManualWebViewViewModel(item);
            // ReactiveCommand.Execute returns a cold observable, so navigation happens only once
            // it is subscribed.
            HostScreen.Router.Navigate.Execute(manualWebViewViewModel).Subscribe();
            item = null;
        }
    }
}
