/*
 * Lays out a horizontal row of tappable segments, one Frame with a Label per item in
 * SegmentedStackItems, and sizes them to the screen width. setupSegmentedStack first calls
 * calculateVisibleSegments, which fills _frameWidth and SegmentedStackWidth, then rebuilds
 * Children from the items; calculateVisibleSegmentsAfterRotate recomputes the same values and
 * resizes the existing frames. Each tap runs Command with the tapped Frame as its parameter. The
 * two empty-check methods walk a DeviceMenuItem tree and decide whether anything in it would be
 * visible at a given access level.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Converters;
using QuabeTro.Helper;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.ViewModels;

namespace QuabeTro.Controls
{
    public class CustomSegmentedStack : StackLayout
    {
        #region variables
        /// <summary>
        /// The setter below ignores null, so once a device has been assigned it stays assigned.
        /// </summary>
        private IBelteMex _currentDevice;
        /// <summary>
        /// Width per segment in layout units, set by either calculate method and read by
        /// setupSegmentedStack and the rotate resize.
        /// </summary>
        private int _frameWidth;
        #endregion

        #region properties
        public static readonly BindableProperty CommandParameterProperty =
    BindableProperty.Create(
        propertyName: "CommandParameter",
        returnType: typeof(object),
        declaringType: typeof(CustomSegmentedStack),
        defaultValue: null,
        defaultBindingMode: BindingMode.OneWay);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(
                propertyName: "Command",
                returnType: typeof(ICommand),
                declaringType: typeof(CustomSegmentedStack),
                defaultValue: default(ICommand));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly BindableProperty SegmentedStackItemsProperty =
            BindableProperty.Create(
                propertyName: "SegmentedStackItems",
                returnType: typeof(ObservableCollection<SegementedStackItem>),
                declaringType: typeof(CustomSegmentedStack),
                defaultValue: default(ObservableCollection<SegementedStackItem>),
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: onItemsChanging);

        public ObservableCollection<SegementedStackItem> SegmentedStackItems
        {
            get { return (ObservableCollection<SegementedStackItem>)GetValue(SegmentedStackItemsProperty); }
            set { SetValue(SegmentedStackItemsProperty, value); }
        }
        public int SegmentedStackWidth { get; set; }

        public IBelteMex CurrentDevice
        {
            get => _currentDevice;
            set
            {
                if (value != null)
                    _currentDevice = value;
            }
        }
        #endregion

        #region converter
        private GuidToStringConverter _guidConverter = new GuidToStringConverter();
        #endregion

        #region methods
        /// <summary>
        /// Nothing happens when the list is empty, so existing children stay in place; otherwise
        /// all children are rebuilt from scratch.
        /// </summary>
        public void setupSegmentedStack()
        {
            if (SegmentedStackItems.Count > 0)
            {
                // Must run before the loop because it sets the _frameWidth that every frame's
                // width is based on.
                calculateVisibleSegments(SegmentedStackItems.Count);

                Children.Clear();

                foreach (SegementedStackItem segmentStackItem in SegmentedStackItems)
                {
                    // Segments whose label contains one of these words get 50 extra units of
                    // width, so with _frameWidth 95 such a frame requests 145.
                    if (segmentStackItem.LabelText.Contains("intern") || segmentStackItem.LabelText.Contains("Intern") || segmentStackItem.LabelText.Contains("internal") || segmentStackItem.LabelText.Contains("Internal"))
                        segmentStackItem.FrameWidth = _frameWidth + 50;
                    else
                        segmentStackItem.FrameWidth = _frameWidth;

                    Frame _customSegmentSegment = new Frame
                    {
                        Padding = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        CornerRadius = 1,
                        HeightRequest = 40,
                        HasShadow = false,
                        BorderColor = segmentStackItem.FrameBorderColor,
                        BackgroundColor = segmentStackItem.FrameBackgroundColor,
                        WidthRequest = segmentStackItem.FrameWidth,
                        Content = new Label
                        {
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            Padding = new Thickness(5),
                            TextColor = segmentStackItem.LabelTextColor,
                            Text = segmentStackItem.LabelText,
                        }
                    };

                    // The recognizer reads Command once, at setup, so later changes to Command
                    // only reach segments built by a later setup call. The parameter is the Frame
                    // itself, not the CommandParameter property.
                    TapGestureRecognizer _tapRecognizer = new TapGestureRecognizer
                    {
                        Command = Command,
                        CommandParameter = _customSegmentSegment
                    };

                    _customSegmentSegment.GestureRecognizers.Add(_tapRecognizer);

                    Children.Add(_customSegmentSegment);
                }
            }
        }

        /// <summary>
        /// Berechnet die Anzahl der Segmente für den Stack und die Breite eines Sgments in Abhäginkeit der Displaygröße
        /// </summary>
        public void calculateVisibleSegmentsAfterRotate(int segments)
        {
            // Finds how many segments fit: 3 up to a screen width of 360, plus one more for each
            // further 150. For a ScreenWidth of 400 the loop runs once (breakpoint 510) and ends
            // with a count of 4.
            int _twoDigitsBreakpoint = 360;
            int _count = 3;

            while (App.ScreenWidth > _twoDigitsBreakpoint)
            {
                _twoDigitsBreakpoint = _twoDigitsBreakpoint + 150;
                _count++;
            }

            // When all segments fit, they share the screen width less a 20 margin; with width 400
            // and 3 segments the stack is 380 and each frame 126, after integer division.
            if (segments <= _count)
            {
                SegmentedStackWidth = App.ScreenWidth - 20;
                _frameWidth = SegmentedStackWidth / segments;
            }
            else
            {
                // When there are more segments than fit, each keeps the width of one of count
                // visible slots and the stack grows past the screen; with width 400, count 4 and 6
                // segments, a frame is 95 and the stack 95 * 6 + 150 = 720.
                SegmentedStackWidth = (App.ScreenWidth - 20) / _count * segments + 150;
                _frameWidth = (App.ScreenWidth - 20) / _count;
            }

            // Resizes the frames already built, with the same extra 50 for a label containing
            // "intern", and without rebuilding them. The casts assume every child is a Frame
            // holding a Label, as setupSegmentedStack creates them.
            foreach (Frame frame in Children)
            {
                if (((Label)frame.Content).Text.Contains("intern"))
                    frame.WidthRequest = _frameWidth + 50;
                else
                    frame.WidthRequest = _frameWidth;
            }
        }

        /// <summary>
        /// Berechnet die Anzahl der Segmente für den Stack und die Breite eines Sgments in Abhäginkeit der Displaygröße
        /// </summary>
        public void calculateVisibleSegments(int segments)
        {
            // Same sizing rule as calculateVisibleSegmentsAfterRotate, without touching existing
            // children. The segments value must be positive, since the first branch divides by it;
            // setupSegmentedStack only calls this with a non-zero count.
            int _twoDigitsBreakpoint = 360;
            int _count = 3;

            while (App.ScreenWidth > _twoDigitsBreakpoint)
            {
                _twoDigitsBreakpoint = _twoDigitsBreakpoint + 150;
                _count++;
            }

            if (segments <= _count)
            {
                SegmentedStackWidth = App.ScreenWidth - 20;
                _frameWidth = SegmentedStackWidth / segments;
            }
            else
            {
                SegmentedStackWidth = (App.ScreenWidth - 20) / _count * segments + 150;
                _frameWidth = (App.ScreenWidth - 20) / _count;
            }
        }

        /// <summary>
        /// Returns true only when the menu has no direct submenu that subMenuIsEmpty finds
        /// non-empty and no direct parameter that passes the visibility test. The view models are
        /// built only to be counted.
        /// </summary>
        public bool parameterAndSubMenusEmpty(DeviceMenuItem menu, int accessLevel)
        {
            ObservableCollection<ParameterAndSubmenuViewModel> _items = new ObservableCollection<ParameterAndSubmenuViewModel>();

            foreach (DeviceMenuItem submenu in menu.SubMenus)
            {
                if (!subMenuIsEmpty(submenu, accessLevel))
                    _items.Add(new ParameterAndSubmenuViewModel(null, null, null)
                    {
                        Name = (string)(_guidConverter.Convert(submenu.Name, typeof(Guid), null, null)),
                        Type = submenu.GetType(),
                        Submenu = submenu,
                        IsParameter = false,
                        ListItemTemplate = "SubmenuNavigation",
                    });
            }

            foreach (DeviceParameterItem parameter in menu.Parameters)
            {
                // A parameter counts as visible when it is shown on the parameter tab and either
                // is flagged for lower access levels or needs a level no higher than the given
                // one; for example, level 3 is hidden at access level 2 unless it has the
                // lower-level flag.
                if (parameter.ShowOnParameterTabPage)
                {
                    if (parameter.ShowOnLowerAccessLevel || parameter.AccessLevel <= accessLevel)
                    {
                        _items.Add(new ParameterAndSubmenuViewModel(null, null, null)
                        {
                            Name = (string)(_guidConverter.Convert(parameter.Name, typeof(Guid), null, null)),
                            Type = parameter.GetType(),
                            Submenu = null,
                            Parameter = parameter,
                            ListItemTemplate = "Parameter",
                            RegisterItemValue = AppResources.NoData,
                            RegisterItemValueIsVisible = true,
                            IsParameter = true,
                            DeviceService = CurrentDevice.getDeviceService(),
                            CurrentAccessLevel = accessLevel,
                        });
                    }
                }

            }

            return _items.Count == 0;
        }

        /// <summary>
        /// Depth-first recursion that returns false at the first visible parameter found at any
        /// depth, using the same visibility test as parameterAndSubMenusEmpty; a submenu with no
        /// parameters and no submenus is empty.
        /// </summary>
        public bool subMenuIsEmpty(DeviceMenuItem submenu, int accessLevel)
        {
            if (submenu.Parameters.Count > 0)
            {
                foreach (DeviceParameterItem parameter in submenu.Parameters)
                {
                    if (parameter.ShowOnParameterTabPage)
                    {
                        if (parameter.ShowOnLowerAccessLevel || parameter.AccessLevel <= accessLevel)
                            return false;
                    }
                }
            }
            // A submenu whose own parameters are all hidden still counts as non-empty when a
            // nested submenu holds a visible one.
            foreach (DeviceMenuItem subsubmenu in submenu.SubMenus)
            {
                if (!subMenuIsEmpty(subsubmenu, accessLevel))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// This callback is empty, so assigning SegmentedStackItems does not rebuild the segments;
        /// setupSegmentedStack has to be called for that.
        /// </summary>
        private static void onItemsChanging(BindableObject bindable, object oldValue, object newValue)
        {

        }
        #endregion
    }
}
