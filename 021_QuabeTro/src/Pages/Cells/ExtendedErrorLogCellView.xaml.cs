/*
 * Shows one error-log entry in a list cell by binding five view model properties one way to the
 * Text of same-named labels, with a caption prefixed to all but the name. The bindings are created
 * on each activation and disposed on deactivation.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using Xamarin.Forms.Xaml;
using System.Reactive.Disposables;
using QuabeTro.ViewModels;
using ReactiveUI.XamForms;

namespace QuabeTro.Pages.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtendedErrorLogCellView : ReactiveViewCell<ExtendedErrorLogCellViewModel>
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedErrorLogCellView"/> class.
        /// </summary>
        public ExtendedErrorLogCellView()
        {
            // Must run first, since it creates the labels that the binding expressions below read.
            this.InitializeComponent();

            // Registering through the disposables means the bindings are torn down when the cell
            // deactivates, so they don't pile up.
            this.WhenActivated(
                disposables =>
                {
                this.OneWayBind(
                        ViewModel,
                        x => x.Name,
                        x => x.Name.Text)
                    .DisposeWith(disposables);

                    // The converter joins caption and value, so 42 shows "Error Code: 42", and
                    // null shows just "Error Code: ".
                    this.OneWayBind(
                            ViewModel,
                            x => x.ErrorCode,
                            x => x.ErrorCode.Text, x => "Error Code: " + x)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                            ViewModel,
                            x => x.OperatingSeconds,
                            x => x.OperatingSeconds.Text, x => "Operating Seconds: " + x)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                            ViewModel,
                            x => x.WarningCode,
                            x => x.WarningCode.Text, x => "Warning Code: " + x)
                        .DisposeWith(disposables);

                // Same captioning pattern as the bindings above.
                this.OneWayBind(
                           ViewModel,
                           x => x.Type,
                           x => x.Type.Text, x => "Type: " + x)
                       .DisposeWith(disposables);
            });
        }
    }

    #endregion Public Constructors
}
