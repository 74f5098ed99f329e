/*
 * Shows a popup that previews an image, lets the user replace it with a gallery or camera photo,
 * and hands that photo back to the caller. The page is its own binding context, so it supplies the
 * button captions and commands itself. The edit command stores the chosen photo in a field and
 * updates the preview. OK passes that stored photo to the constructor's callback. Cancel and the
 * back button close the popup through the popup navigation stack.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using System.Windows.Input;
using Xamarin.Forms;
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using QuabeTro.LanguageResources;

namespace QuabeTro.Pages
{
    public partial class ImagePopupPage
    {
        /// <summary>
        /// Callback supplied by the caller; only OK invokes it, and only once a photo is stored.
        /// </summary>
        private Action<MediaFile> _mediaFilePicked;
        /// <summary>
        /// Set by each pick or capture, which may leave it null; OK sends nothing while it is null.
        /// </summary>
        private MediaFile _photoFile;

        public String Cancel => AppResources.Cancel;
        public String Upload => AppResources.Upload;
        public String Edit => AppResources.Edit;
        /// <summary>
        /// Each read of these properties builds a new Command wrapping the async handler.
        /// </summary>
        public ICommand OkButton_ClickedCommand => new Command(async () => await OkButton_ClickedAsync());
        public ICommand EditButton_ClickedCommand => new Command(async () => await EditButton_ClickedAsync());
        public ICommand CancelButton_ClickedCommand => new Command(async () => await CancelButton_ClickedAsync());

        private IUserDialogs _dialogs = UserDialogs.Instance;

        public ImagePopupPage(Action<MediaFile> mediaFilePicked,
                              ImageSource imageSource = null)
        {
            InitializeComponent();

            BindingContext = this;

            // With no starting image, the preview stays empty and the label shows the no-image
            // text.
            if (imageSource != null)
            {
                ImageView.Source = imageSource;
            }
            else
            {
                ImageText.Text = AppResources.NoImageUploaded;
            }

            _mediaFilePicked = mediaFilePicked;
        }

        /// <summary>
        /// OK does not close the popup; it only hands the photo to the callback.
        /// </summary>
        private async Task OkButton_ClickedAsync()
        {
            if (_photoFile != null)
            {
                _mediaFilePicked(_photoFile);
            }
        }

        private async Task CancelButton_ClickedAsync()
        {
            await PopupNavigation.Instance.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // The popup is popped on a background task, and returning true stops the platform's
            // default back handling from also running.
            Task.Run(async () => await PopupNavigation.Instance.PopAsync());
            return true;
        }

        public async Task EditButton_ClickedAsync()
        {
            // The edit command does nothing unless both the camera and gallery picking are
            // supported.
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsPickPhotoSupported)
            {
                // ConfirmAsync returns true for the Gallery button and false for the Camera
                // button, so this branch picks from the gallery.
                if (await UserDialogs.Instance
                                     .ConfirmAsync(AppResources.CaptureImageOrSelectImage,
                                                   AppResources.PleaseChoose,
                                                   AppResources.Gallery,
                                                   AppResources.Camera))
                {
                    try
                    {
                        var file = await CrossMedia.Current
                                                   .PickPhotoAsync(new PickMediaOptions
                                                   {
                                                       PhotoSize = PhotoSize.Medium,
                                                       CompressionQuality = 90
                                                   });
                        _photoFile = file;
                    }
                    catch (Exception)
                    {
                        // Any failure while picking is reported as a missing permission, and the
                        // preview is left unchanged.
                        await _dialogs.AlertAsync(AppResources.MediaPermissionNeeded);
                        return;
                    }
                }
                else
                {
                    try
                    {
                        var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            PhotoSize = PhotoSize.Medium,
                            CompressionQuality = 90
                        });
                        _photoFile = file;
                    }
                    catch (MediaPermissionException)
                    {
                        await _dialogs.AlertAsync(AppResources.MediaPermissionNeeded);
                        return;
                    }
                }

                // A file without a path is treated as no file, so the label falls back to the
                // no-image text.
                if (_photoFile != null && _photoFile.Path != null)
                {
                    ImageView.Source = ImageSource.FromFile(_photoFile.Path);
                    ImageText.Text = "";
                }
                else
                {
                    ImageText.Text = AppResources.NoImageUploaded;
                }

            }
        }
    }
}
