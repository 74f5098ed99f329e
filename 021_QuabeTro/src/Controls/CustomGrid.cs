/*
 * Lays out device parameters and submenus as a grid of square tiles whose column count follows the
 * screen width. buildTiles gathers the items flagged for the calling page from the menu tree and
 * sorts them by PositionIndex. Then, on the main thread, it places each item with a cursor that
 * walks the rows left to right and records skipped cells as free spots, which later tiles or the
 * two stretch passes fill. Parameter tiles show a title and a value bound to the device's register
 * store, optionally with an icon, an arc gauge or a slider that writes back through the page's
 * view model. Submenu tiles are carousels of the submenu's out-of-threshold parameters; a
 * DataStore subscription replaces a carousel when that list or its raw values change, and a 3.5
 * second timer advances carousels while sliding is enabled.
 */
using NLog;
using PanCardView;
using PanCardView.Controls;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Converters;
using QuabeTro.Helper;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.Services;
using QuabeTro.ViewModels;
using CarouselView = PanCardView.CarouselView;

namespace QuabeTro.Controls
{

    /// <summary>
    /// Grid that builds and owns the tile dashboard; through Splat's IEnableLogger it gets
    /// this.Log(), used for debug messages, while the static NLog logger records exceptions.
    /// </summary>
    public class CustomGrid : Grid, IEnableLogger
    {



        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One converter instance serves every Name-to-text conversion in the class; it is called
        /// with typeof(Guid) as target type and its result is cast to string for titles.
        /// </summary>
        private GuidToStringConverter _guidConverter;
        public static readonly BindableProperty CommandParameterProperty =
                    BindableProperty.Create("CommandParameter", typeof(object), typeof(CustomGrid), null, BindingMode.TwoWay);
        /// <summary>
        /// Read while parameter tiles are built and copied into each tile's TapGestureRecognizer,
        /// so a Command bound or changed after buildTiles reaches the tiles only after the next
        /// build. A tap sends the tile's DeviceParameterItem as the command parameter.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(CustomGrid), null, BindingMode.TwoWay);

        private List<DeviceMenuItem> _deviceMenu;
        /// <summary>
        /// Item template of the most recently created special tile. createSpecialTile replaces it
        /// on every call and dataStore_PropertyChanged reuses it for replacement carousels, so
        /// those take their card size from the design of the last submenu built.
        /// </summary>
        private DataTemplate _templateSpecialTile;
        /// <summary>
        /// Shared by every carousel timer: while it is false, each timer's next tick returns false
        /// and that timer stops. createSpecialTile sets it true and stopSpecialTileSlide sets it
        /// false.
        /// </summary>
        private bool _autoSlideEnabled = false;

        /// <summary>
        /// Device whose DataStore supplies register values, and which also supplies the access
        /// level and product code; buildTiles subscribes to its DataStore, so it has to be set
        /// before the first build.
        /// </summary>
        private IBelteMex _currentDevice;
        /// <summary>
        /// Edge length of one grid cell, computed in buildTiles from the screen width; row heights
        /// and the size requests of tiles and carousel cards all derive from it.
        /// </summary>
        private double _tileSizeStandard;
        /// <summary>
        /// Screen-width window (_min, _max] that calculateNumberOfColums moves upward 200 at a
        /// time; buildTiles resets it to 0 and 250 before each calculation, because the loop
        /// continues from wherever the window was left.
        /// </summary>
        private int _min = 0;
        private int _max = 250;
        /// <summary>
        /// Starts at 4 and grows by 2 for each 200-unit window step; after buildTiles it is the
        /// number of grid columns.
        /// </summary>
        private int _columnCount = 4;
        /// <summary>
        /// Placement cursor: the next unused column in row _rowFree. A value equal to _columnCount
        /// means the row is closed and the next tile opens a new row.
        /// </summary>
        private int _columnFree = 0;
        /// <summary>
        /// Index of the last row reached by the cursor. Every increment goes together with a new
        /// RowDefinition, so RowDefinitions.Count stays _rowFree + 1 during a build.
        /// </summary>
        private int _rowFree = 0;

        /// <summary>
        /// Subscription to DataStore.WhenPropertyChanged; buildTiles disposes the previous one
        /// before subscribing again, so repeated builds do not stack handlers.
        /// </summary>
        private IDisposable _propertyChangedSub;

        private bool isBuilding = false;
        /// <summary>
        /// Items of the current build, sorted by PositionIndex. Positions in this list are the
        /// Index values in TilesWithGridParameterList and the ClassId of gauge canvases, and both
        /// are used to look items up here by position.
        /// </summary>
        private ObservableCollection<DeviceParameterOrSubmenu> _itemSource = new ObservableCollection<DeviceParameterOrSubmenu>();
        /// <summary>
        /// Grid cells left empty during placement, each stored as a 1x2 array {{column, row}}.
        /// Entries for one row are added in ascending column order, which the width checks in
        /// columsAndRowsWithinFreeSpots rely on; the stretch passes consume whatever is left.
        /// </summary>
        private List<int[,]> _freeSpots = new List<int[,]>();
        /// <summary>
        /// Speed control mode read while building a slider tile. One field is shared by all slider
        /// tiles, so the unit shown by any slider's ValueChanged handler follows the value stored
        /// by the slider tile built last.
        /// </summary>
        private int _speedControlMode;

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { base.SetValue(CommandParameterProperty, value); }
        }
        public ICommand Command
        {
            get { return (ICommand)base.GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public IBelteMex CurrentDevice
        {
            get
            {
                return _currentDevice;
            }
            // A null value is ignored, so once a device is set this property never returns to
            // null.
            set
            {
                if (value != null)
                    _currentDevice = value;
            }
        }

        /// <summary>
        /// Gauge settings loaded in the constructor; createParameterTile matches an entry's Name
        /// against design.TileIcon to decide whether an icon tile also draws an arc gauge.
        /// </summary>
        public List<ParameterTileWithIcon> ParameterTileWithIconList { get; set; }

        /// <summary>
        /// One entry per built tile, with its placement. ColumnSpan and RowSpan hold the exclusive
        /// right and bottom edges, not spans, because Children.Add(view, left, right, top, bottom)
        /// takes edges; a tile at column 1 that is two cells wide is stored as Column 1, ColumnSpan
        /// 3.
        /// </summary>
        public List<TilesWithGridParameter> TilesWithGridParameterList { get; set; }

        /// <summary>
        /// Reads the persisted tile settings once, at construction, and keeps their TileIcon list
        /// for gauge lookups.
        /// </summary>
        public CustomGrid()
        {
            var parameterTileWithIcon = PersistenceManager.GetParameterTilesSettings();
            ParameterTileWithIconList = parameterTileWithIcon.TileIcon;
            TilesWithGridParameterList = new List<TilesWithGridParameter>();
            _guidConverter = new GuidToStringConverter();
        }




        /// <summary>
        /// Methode to build the tiles.
        /// </summary>
        /// <param name="deviceMenu">List of type DeviceMenuItem that containes the information for what tiles to build.</param>
        /// <param name="type">The type of page from where the grid is called.</param>
        /// <param name="accesslevel">On what accesslevel we currently are.</param>
        public void buildTiles(List<DeviceMenuItem> deviceMenu, Type type, int accesslevel)
        {
            // lookForParamtersInSubmenus appends to _itemSource, so the list is emptied first;
            // without this a rebuild would carry the previous items along.
            _itemSource?.Clear();
            lookForParamtersInSubmenus(deviceMenu, type, accesslevel);
            // OrderBy is a stable sort: two items with PositionIndex 5 keep the order in which the
            // menu walk found them. The field now points to a new collection, and that is the
            // object createParameterTile locks on.
            _itemSource = new ObservableCollection<DeviceParameterOrSubmenu>(_itemSource?.OrderBy(p => p.PositionIndex));

            // Collecting and sorting run on the caller's thread; everything that touches views or
            // grid definitions is queued to the main thread.
            Device.BeginInvokeOnMainThread(() => {
                // With nothing to show, the method returns before touching the grid, so tiles from
                // an earlier build stay on screen.
                if (_itemSource.Count == 0) {
                    this.Log().Debug("ItemsSource is empty");
                    return;
                }
                try {
                    if (Children == null) {
                        return;
                    }
                    // Dropping the old subscription before creating a new one keeps a single
                    // DataStore handler per grid across rebuilds.
                    _propertyChangedSub?.Dispose();
                    _propertyChangedSub = _currentDevice.DataStore.WhenPropertyChanged.Subscribe(args => {
                        dataStore_PropertyChanged(args);
                    });

                    // All layout state starts over: the placement list, the free spots, the cursor
                    // and the width window used by calculateNumberOfColums.
                    TilesWithGridParameterList.Clear();
                    _freeSpots.Clear();
                    _min = 0;
                    _max = 250;
                    _columnCount = 4;
                    _tileSizeStandard = 0;
                    _columnFree = 0;
                    _rowFree = 0;
                    // Example: a width of 360 falls outside (0, 250] but inside (200, 450], giving
                    // 6 columns.
                    _columnCount = calculateNumberOfColums();

                    // Old definitions are removed so that the column count and the row invariant
                    // of this build start from scratch.
                    if (ColumnDefinitions.Any()) {
                        ColumnDefinitions.Clear();
                    }
                    if (RowDefinitions.Any()) {
                        RowDefinitions.Clear();
                    }

                    // Six units of spacing per gap, counting one gap before each column and one
                    // after the last: with width 360 and 6 columns, (360 - 7 * 6) / 6 = 53.
                    _tileSizeStandard = (App.ScreenWidth - (_columnCount + 1) * 6) / _columnCount;
                    for (int c = 0; c < _columnCount; c++) {
                        ColumnDefinitions.Add(new ColumnDefinition());
                    }
                    // Row 0 exists before any tile is placed; the placement methods add a
                    // RowDefinition each time the cursor moves to a new row.
                    RowDefinitions.Add(new RowDefinition { Height = _tileSizeStandard });

                    for (int i = 0; i < _itemSource.Count; i++) {
                        DesignProperty design;
                        // A parameter supplies its own design; a submenu without one is shown as a
                        // 3x3 tile with a fixed color and no icon.
                        if (_itemSource[i].Parameter != null) {
                            design = _itemSource[i].Parameter.Design;
                        }
                        else {
                            design = _itemSource[i].Submenu.Design;
                            if (design == null) {
                                design = new DesignProperty {
                                    TileColor = "#ffffe0",
                                    TileHeight = 3,
                                    TileWidth = 3,
                                    TileIcon = ""
                                };
                            }
                        }

                        // generateTile sizes the tile and lays out its rows for parameter content;
                        // for a submenu the returned grid is not used, since createSpecialTile
                        // builds a carousel in its place.
                        Grid tile = generateTile(_itemSource[i], design, _tileSizeStandard);
                        // Placement changes the cursor, the free spots and the row definitions, so
                        // tiles must be placed one by one in sorted order; each earlier tile
                        // decides where later ones can go.
                        GridParameter gp = calculateColumnsAndRows(design);
                        int column = gp.Column;
                        int columnSpan = gp.ColumnSpan;
                        int row = gp.Row;
                        int rowSpan = gp.RowSpan;

                        if (_itemSource[i].Parameter != null) {
                            if (_itemSource.Count != 0) {
                                // The item's position i becomes the gauge canvas ClassId, through
                                // which paint handlers find the parameter in _itemSource again.
                                tile = createParameterTile(design, tile, _itemSource[i], i);
                            }
                            // Example: a parameter tile at column 2, two wide, on row 1 with
                            // height 1 is stored as Column 2, ColumnSpan 4, Row 1, RowSpan 2.
                            TilesWithGridParameterList.Add(new TilesWithGridParameter {
                                Tile = tile,
                                Index = i,
                                Column = column,
                                ColumnSpan = column + columnSpan,
                                Row = row,
                                RowSpan = row + rowSpan
                            });
                        }
                        else {
                            View specialTile = createSpecialTile(design, _itemSource[i]);
                            // Index lets dataStore_PropertyChanged find this carousel again when
                            // the submenu's list of out-of-range parameters changes.
                            TilesWithGridParameterList.Add(new TilesWithGridParameter {
                                Tile = specialTile,
                                Index = i,
                                Column = column,
                                ColumnSpan = column + columnSpan,
                                Row = row,
                                RowSpan = row + rowSpan
                            });
                        }
                    }

                    // Stretching runs only after every tile is placed, since until then a free
                    // spot may still be claimed by a later, smaller tile. The horizontal pass goes
                    // first, so a spot beside a tile widens that tile before the vertical pass can
                    // grow a tile above it downward.
                    stretchTilesHorizontally();
                    stretchTilesVertically();

                    // Queued again although already on the main thread, so the swap of children
                    // runs after the current callback has finished.
                    Device.BeginInvokeOnMainThread(() => {
                        Children.Clear();
                        foreach (TilesWithGridParameter tileWithGrid in TilesWithGridParameterList) {
                            // This overload takes left, right, top and bottom edges, matching the
                            // end edges stored in each entry.
                            Children.Add(tileWithGrid.Tile, tileWithGrid.Column, tileWithGrid.ColumnSpan, tileWithGrid.Row, tileWithGrid.RowSpan);
                        }
                    });
                }
                catch (Exception e) {
                    // A failure anywhere in placement is logged; if it happens before the queued
                    // swap, the previous children stay in the grid.
                    logger.Error("Exception when building Tiles: \n" + e.ToString());
                }
                isBuilding = false;
            });
        }

        /// <summary>
        /// Searches for Submenus or Parameters that are configured to show on the hoem page of the app (for Tiles).
        /// </summary>
        /// <param name="subMenuList">List of DeviceMenuItem to search through.</param>
        /// <param name="type"></param>
        /// <param name="accessLevel"></param>
        public void lookForParamtersInSubmenus(List<DeviceMenuItem> subMenuList, Type type, int accessLevel)
        {
            // Walks the menu tree depth first and appends matches to _itemSource; callers must
            // clear _itemSource first, as buildTiles does, or items are added twice.
            foreach (DeviceMenuItem submenu in subMenuList) {
                // Only the analysis and dashboard pages select items; for any other page type the
                // walk still recurses but adds nothing.
                if (type == typeof(AnalyzeTabPage)) {
                    // A flagged submenu becomes one carousel tile of its own, whichever of its
                    // parameters are flagged.
                    if (submenu.ShowOnAnalysisTabPage == true) {
                        _itemSource.Add(new DeviceParameterOrSubmenu {
                            Submenu = submenu,
                            PositionIndex = submenu.PositionIndex
                        });
                    }


                    foreach (DeviceParameterItem param in submenu.Parameters) {
                        if (param.ShowOnAnalysisTabPage == true) {
                            // A parameter passes when it is marked for lower access levels or when
                            // its AccessLevel does not exceed the current one: AccessLevel 2 shows
                            // at levels 2 and 3 but not at 1, unless ShowOnLowerAccessLevel is
                            // true.
                            if ((param.ShowOnLowerAccessLevel == true) || (param.AccessLevel <= accessLevel)) {
                                _itemSource.Add(new DeviceParameterOrSubmenu {
                                    Parameter = param,
                                    PositionIndex = param.PositionIndex
                                });
                            }
                        }
                    }
                }
                else if (type == typeof(DashboardTabPage)) {
                    if (submenu.ShowOnDashboardTabPage == true) {
                        _itemSource.Add(new DeviceParameterOrSubmenu {
                            Submenu = submenu,
                            PositionIndex = submenu.PositionIndex
                        });
                    }


                    foreach (DeviceParameterItem param in submenu.Parameters) {
                        if (param.ShowOnDashboardTabPage == true) {
                            if ((param.ShowOnLowerAccessLevel == true) || (param.AccessLevel <= accessLevel)) {
                                _itemSource.Add(new DeviceParameterOrSubmenu {
                                    Parameter = param,
                                    PositionIndex = param.PositionIndex
                                });
                            }
                        }
                    }
                        
                }

                // Children are visited after the parent's own items, so discovery order is parent
                // first; the later sort by PositionIndex decides the final order.
                if (submenu.SubMenus.Count > 0) {
                    lookForParamtersInSubmenus(submenu.SubMenus, type, accessLevel);
                }
            }
        }

        /// <summary>
        /// Called when a property of the datastore changes.
        /// </summary>
        /// <param name="propertyName"></param>
        private void dataStore_PropertyChanged(string propertyName)
        {
            // Every DataStore change re-evaluates every submenu tile; only tiles whose card list
            // changed are replaced.
            if (_itemSource != null) {
                for (int j = 0; j < _itemSource.Count; j++) {
                    // Parameter tiles update through their bindings, so only submenu entries,
                    // those without a Parameter, are rebuilt here.
                    if (_itemSource[j].Parameter == null) {
                        ObservableCollection<SpecialTileDetails> sTDForUpdate = new ObservableCollection<SpecialTileDetails>();
                        foreach (DeviceParameterItem submenuParam in _itemSource[j].Submenu.Parameters) {

                            // Uses the same threshold test as createSpecialTile, so a refreshed
                            // carousel lists the same cards a fresh build would; both limits must
                            // parse as int.
                            if (submenuParam.ThresholdMin != null && submenuParam.ThresholdMax != null) {
                                int threshMin = int.Parse(submenuParam.ThresholdMin);
                                int threshMax = int.Parse(submenuParam.ThresholdMax);


                                // A null value makes both comparisons false, so a parameter
                                // without a value never appears as a card.
                                int? shownVal = CurrentDevice.DataStore.GetValueForRegisterItem(submenuParam.ModbusRegisterItem);
                                // Example: with thresholds 10 and 80, a value of 85 or 5 yields a
                                // card, while 10 or 80 do not, since both limits count as inside.
                                if (shownVal < threshMin || shownVal > threshMax) {
                                    var label = new Label();
                                    var registerItemConverter = new RegisterItemConverter();
                                    // The fallback color is written into the parameter's design
                                    // object itself, so later reads of that design see it too.
                                    if (submenuParam.Design.TileColor == null) {
                                        submenuParam.Design.TileColor = "#87888a";
                                    }

                                    // The display text is converted from the register dictionary
                                    // that matches the register type, while RawValue keeps the
                                    // number used for change detection.
                                    if (submenuParam.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HoldingRegister) {
                                        sTDForUpdate.Add(new SpecialTileDetails {
                                            SubmenuTitle = (string)_guidConverter.Convert(_itemSource[j].Submenu.Name, typeof(Guid), null, null),
                                            ParameterTitle = (string)_guidConverter.Convert(submenuParam.Name, typeof(Guid), null, null),
                                            CarouselValue = (string)registerItemConverter.Convert(CurrentDevice.DataStore.HoldingRegisters[(ushort)submenuParam.ModbusRegisterItem.RegisterAddress], null, submenuParam, null),
                                            RawValue = shownVal.ToString(),
                                            Background = Color.FromHex(submenuParam.Design.TileColor)
                                        });
                                    }
                                    else {
                                        sTDForUpdate.Add(new SpecialTileDetails {
                                            SubmenuTitle = (string)_guidConverter.Convert(_itemSource[j].Submenu.Name, typeof(Guid), null, null),
                                            ParameterTitle = (string)_guidConverter.Convert(submenuParam.Name, typeof(Guid), null, null),
                                            CarouselValue = (string)registerItemConverter.Convert(CurrentDevice.DataStore.InputRegisters[(ushort)submenuParam.ModbusRegisterItem.RegisterAddress], null, submenuParam, null),
                                            RawValue = shownVal.ToString(),
                                            Background = Color.FromHex(submenuParam.Design.TileColor)
                                        });
                                    }

                                   
                                }
   
                            }
   
                        }

                        // With no parameter out of range, the carousel holds one placeholder card;
                        // the tile then shows that card instead of an empty carousel, and the
                        // count comparison below sees 1.
                        if (sTDForUpdate.Count == 0) {
                            sTDForUpdate.Add(new SpecialTileDetails {
                                SubmenuTitle = (string)_guidConverter.Convert(_itemSource[j].Submenu.Name, typeof(Guid), null, null),
                                ParameterTitle = AppResources.NoSubmenu + " " + (string)_guidConverter.Convert(_itemSource[j].Submenu.Name, typeof(Guid), null, null),
                                CarouselValue = AppResources.Active,
                                Background = Color.FromHex("#87888a")
                            });
                        }
                        
                        // Finds the placed tile built from _itemSource[j] through the Index stored
                        // at build time.
                        for (int i = 0; i < TilesWithGridParameterList.Count; i++) {
                            if (TilesWithGridParameterList[i].Index == j) {
                                // The tile at this index is the CarouselView made by
                                // createSpecialTile or by an earlier replacement here.
                                var cardsView = (TilesWithGridParameterList[i].Tile as CarouselView).ItemsSource as ObservableCollection<SpecialTileDetails>;

                                // A different number of cards means a new carousel; equal counts
                                // fall through to a value-by-value comparison.
                                if (sTDForUpdate.Count != cardsView.Count) {
                                    var specialTile = new CarouselView {
                                        ItemsSource = sTDForUpdate,
                                        ItemTemplate = _templateSpecialTile
                                    };
                                    // Each carousel carries an IndicatorsControl child, which
                                    // carouselSliding finds by type and keeps in step with
                                    // SelectedIndex.
                                    specialTile.Children.Add(new IndicatorsControl {
                                        SelectedIndex = 0
                                    });
                                    var oldCarousel = (CarouselView)TilesWithGridParameterList[i].Tile;
                                    // Called with false as argument, carouselSliding starts a
                                    // timer that does nothing and returns false on its first tick.
                                    carouselSliding((CarouselView)TilesWithGridParameterList[i].Tile, false);
                                    carouselSliding(specialTile, true);
                                    // The list entry is swapped before the queued UI work, so the
                                    // next DataStore event compares against the new carousel's
                                    // cards even if the swap has not run yet.
                                    TilesWithGridParameterList[i].Tile = specialTile;
                                    // The queued lambda reads i when it runs; the break below
                                    // leaves the loop at once, so i still points at this tile.
                                    Device.BeginInvokeOnMainThread(() => {
                                        // The old carousel leaves the grid; disabled, its slide
                                        // timer ends on its next tick.
                                        oldCarousel.IsEnabled = false;
                                        Children.Remove(oldCarousel);
                                        Children.Add(TilesWithGridParameterList[i].Tile, TilesWithGridParameterList[i].Column, TilesWithGridParameterList[i].ColumnSpan, TilesWithGridParameterList[i].Row, TilesWithGridParameterList[i].RowSpan);
                                    });
                                    break;

                                }
                                else {
                                    // Cards are compared in order by RawValue only; the first
                                    // difference rebuilds the whole carousel, and equal values
                                    // leave the current carousel and its position untouched.
                                    for (int k = 0; k < sTDForUpdate.Count; k++) {
                                        if (sTDForUpdate[k].RawValue != cardsView[k].RawValue) {
                                            var specialTile = new CarouselView {
                                                ItemsSource = sTDForUpdate,
                                                ItemTemplate = _templateSpecialTile
                                            };
                                            specialTile.Children.Add(new IndicatorsControl {
                                                SelectedIndex = 0
                                            });
                                            var oldCarousel = (CarouselView)TilesWithGridParameterList[i].Tile;
                                            carouselSliding(specialTile, true);
                                            TilesWithGridParameterList[i].Tile = specialTile;
                                            Device.BeginInvokeOnMainThread(() => {
                                                oldCarousel.IsEnabled = false;
                                                Children.Remove(oldCarousel);
                                                Children.Add(TilesWithGridParameterList[i].Tile, TilesWithGridParameterList[i].Column, TilesWithGridParameterList[i].ColumnSpan, TilesWithGridParameterList[i].Row, TilesWithGridParameterList[i].RowSpan);
                                            });
                                            break;
                                        }
                                    }
                                    // Only one tile can carry index j, so the search ends after it
                                    // whether or not a change was found.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Calculate the number of columns of the grid, depending on the screen width.
        /// </summary>
        /// <returns>the number of columns.</returns>
        private int calculateNumberOfColums()
        {
            // Moves the window up by 200 and adds two columns until the width fits: 200 gives 4
            // columns, 360 gives 6, and 800 gives 10 after windows (200, 450], (400, 650] and
            // (600, 850]. The loop ends only for a positive width, and the windows overlap, so the
            // first match wins.
            while (!(App.ScreenWidth > _min && App.ScreenWidth <= _max)) {
                _min += 200;
                _max += 200;
                _columnCount++;
                _columnCount++;
            }
            return _columnCount;
        }

        /// <summary>
        /// Strechtes the tiles in the grid horizontally. This is done when tiles are not placable in the freespots and columns or tiles with extra width remain.
        /// </summary>
        private void stretchTilesHorizontally()
        {
            // Widens tiles into free spots directly to their right, repeating until no free spot
            // borders a tile's right edge on every row that tile covers.
            if (_freeSpots.Count > 0) {
                for (int i = 0; i < _freeSpots.Count; i++) {
                    // A spot stores its column at [0,0] and its row at [0,1].
                    int[,] compareSpot = _freeSpots[i];
                    int row_compare = compareSpot[0, 1];
                    int column_compare = compareSpot[0, 0];

                    foreach (TilesWithGridParameter tile in TilesWithGridParameterList) {
                        // The spot must sit in the tile's top row at the column just past its
                        // right edge, which ColumnSpan holds as an end edge.
                        if (tile.ColumnSpan == column_compare && tile.Row == row_compare) {
                            // RowSpan is the bottom edge, so 1 here means a tile that covers row 0
                            // only; one spot is enough to widen it.
                            if (tile.RowSpan == 1) {
                                tile.ColumnSpan++;
                                _freeSpots.Remove(compareSpot);
                                // After a change the scan restarts from the first spot, because
                                // the list shrank and the widened tile may now border another
                                // spot.
                                i = -1;
                                break;
                            }
                            else {
                                // For taller tiles, or tiles below row 0, every covered row needs
                                // a free spot in the new column before the tile may widen.
                                List<int[,]> rightTiles = new List<int[,]> {
                                    compareSpot
                                };
                                // Covers the rows from the one below the top row up to, but not
                                // including, the bottom edge; each is searched for a spot in the
                                // column at the right edge.
                                for (int j = tile.Row + 1; j < tile.RowSpan; j++) {
                                    for (int k = 0; k < _freeSpots.Count; k++) {
                                        int[,] findRightSpot = _freeSpots[k];
                                        if (j == findRightSpot[0, 1] && tile.ColumnSpan == findRightSpot[0, 0]) {
                                            rightTiles.Add(findRightSpot);
                                            break;
                                        }
                                    }
                                }
                                // Example: a tile on rows 2 to 3 (Row 2, RowSpan 4) needs spots in
                                // rows 2 and 3, so finding both lets it widen and removes both
                                // from the list.
                                if (rightTiles.Count == tile.RowSpan - tile.Row) {
                                    tile.ColumnSpan++;
                                    for (int j = 0; j < rightTiles.Count; j++) {
                                        _freeSpots.Remove(rightTiles[j]);
                                        i = -1;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Strechtes the tiles in the grid vertically. This is done when tiles are not placable in the freespots and columns or tiles with extra height remain.
        /// </summary>
        private void stretchTilesVertically()
        {
            // Lengthens tiles downward into free spots directly below them, with the same restart
            // rule as the horizontal pass.
            if (_freeSpots.Count > 0) {
                for (int i = 0; i < _freeSpots.Count; i++) {
                    int[,] compareSpot = _freeSpots[i];
                    // Here row_compare takes the spot's column and column_compare its row: the
                    // test matches a spot in the tile's left column on the row at its bottom edge.
                    int row_compare = compareSpot[0, 0];
                    int column_compare = compareSpot[0, 1];

                    foreach (TilesWithGridParameter tile in TilesWithGridParameterList) {
                        if (tile.Column == row_compare && tile.RowSpan == column_compare) {
                            // ColumnSpan 1 is a right edge of 1, which means a tile in column 0
                            // only; one spot below it is enough.
                            if (tile.ColumnSpan == 1) {
                                tile.RowSpan++;
                                _freeSpots.Remove(compareSpot);
                                i = -1;
                                break;
                            }
                            else {
                                // Wider tiles need a free spot below every column they cover,
                                // found in the row at the bottom edge.
                                List<int[,]> underTiles = new List<int[,]> {
                                    compareSpot
                                };
                                for (int j = tile.Column + 1; j < tile.ColumnSpan; j++) {
                                    for (int k = 0; k < _freeSpots.Count; k++) {
                                        int[,] findDownSpot = _freeSpots[k];
                                        if (j == findDownSpot[0, 0] && tile.RowSpan == findDownSpot[0, 1]) {
                                            underTiles.Add(findDownSpot);
                                            break;
                                        }
                                    }
                                }
                                // Example: a tile on columns 1 to 2 (Column 1, ColumnSpan 3) needs
                                // spots below columns 1 and 2; when both exist, its bottom edge
                                // moves down one row.
                                if (underTiles.Count == tile.ColumnSpan - tile.Column) {
                                    tile.RowSpan++;
                                    for (int j = 0; j < underTiles.Count; j++) {
                                        _freeSpots.Remove(underTiles[j]);
                                        i = -1;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Creates the grid of a tile with its row and column definitions.
        /// </summary>
        /// <param name="parameterOrSubemnu"></param>
        /// <param name="design">DesignProperty of the tile.</param>
        /// <param name="tileSizeStandard">TileSize that is calculated by the grids width and the given height and width.</param>
        /// <returns>Returns a grid for the Tile.</returns>
        private Grid generateTile(DeviceParameterOrSubmenu parameterOrSubemnu, DesignProperty design, double tileSizeStandard)
        {
            // The height covers the cells plus the 6-unit gaps between them: a tile 2 cells high
            // with cell size 53 asks for 53 * 2 + 6 = 112.
            var tile = new Grid {
                HeightRequest = tileSizeStandard * (design.TileHeight) + ((design.TileHeight - 1) * 6),
                WidthRequest = tileSizeStandard * design.TileWidth + ((design.TileHeight - 1) * 6)
            };

            // Only parameter tiles get row definitions here; the layout they get has to match the
            // rows createParameterTile fills.
            if (parameterOrSubemnu.Parameter != null) {
                // Icon and slider tiles get three rows (title, content and value) when the screen
                // is wider than 400 or when the tile is both wider and taller than 2 cells; every
                // other parameter tile gets two rows.
                if (design.TileIcon != null || design.TileType == TILE_TYPE.TYPE_SLIDER || design.TileType == TILE_TYPE.TYPE_SLIDER_ANIMATED) {
                    if (design.TileWidth > 2 || App.ScreenWidth > 400) {
                        if (design.TileHeight > 2 || App.ScreenWidth > 400) {
                            // The middle row gets a 1.1 star share, slightly larger than the 0.9
                            // shares around it.
                            tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.9, GridUnitType.Star) });
                            tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.1, GridUnitType.Star) });
                            tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.9, GridUnitType.Star) });
                            tile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        }
                        else {
                            tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            tile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        }
                    }
                    else {
                        tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        tile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    }

                }
                else {
                    tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    tile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }                   
            }

            return tile;
        }

        /// <summary>
        /// Calculates a rows and columns a tile should have based on the tiles size it needs and if there are freespots free.
        /// </summary>
        /// <param name="design"></param>
        /// <returns></returns>
        private GridParameter calculateColumnsAndRows(DesignProperty design)
        {
            // The outputs start at 0 and are filled by whichever placement method succeeds.
            int column = 0, columnSpan = 0, row = 0, rowSpan = 0;

            GridParameter gp = null;
            // Free spots are tried first, so gaps left by earlier tiles get filled before the
            // cursor opens new cells.
            if (_freeSpots.Count > 0) {
                gp = columsAndRowsWithinFreeSpots(design, column, columnSpan, row, rowSpan);
            }

            // A null result means no group of free spots fits the tile, so the tile goes to the
            // cursor position instead.
            if (gp == null) {
                gp = columsAndRowsWithoutFreeSpots(design, column, columnSpan, row, rowSpan);
            }

            return gp;
        }

        /// <summary>
        /// Calculates a rows and columns a tile should have based on the tiles size it needs and if there are no freespots free.
        /// </summary>
        /// <param name="design"></param>
        /// <param name="column">Column it should be placed in.</param>
        /// <param name="columnSpan">How many columns it spans</param>
        /// <param name="row">Row it should be placed in.</param>
        /// <param name="rowSpan">How many rows it spans.</param>
        /// <returns></returns>
        private GridParameter columsAndRowsWithoutFreeSpots(DesignProperty design, int column, int columnSpan, int row, int rowSpan)
        {
            // Single-row tiles move the cursor along the current row and close the row only when
            // they do not fit.
            if ((int)design.TileHeight == 1) {
                // A closed row (cursor at _columnCount) opens the next row before placing.
                if (_columnFree >= _columnCount) {
                    _columnFree = 0;
                    this.RowDefinitions.Add(new RowDefinition { Height = _tileSizeStandard });
                    _rowFree++;
                }

                // The tile fits when its last column stays inside the grid: with 4 columns and the
                // cursor at 2, a 2-wide tile fits (2 + 2 - 1 = 3 < 4) and a 3-wide one does not.
                if (_columnFree + (int)design.TileWidth - 1 < _columnCount) {
                    column = _columnFree;
                    columnSpan = (int)design.TileWidth;
                    _columnFree += columnSpan;
                    row = _rowFree;
                    rowSpan = (int)design.TileHeight;
                }
                else {
                    // The rest of the row becomes free spots before the tile moves to column 0 of
                    // a new row; with 4 columns, the cursor at 3 and a 2-wide tile, spot {3, row}
                    // is recorded.
                    for (int k = _columnFree; k < _columnCount; k++) {
                        int[,] newFreeSpot = new int[,]
                        {
                                                {k,_rowFree}
                        };
                        _freeSpots.Add(newFreeSpot);
                    }
                    this.RowDefinitions.Add(new RowDefinition { Height = _tileSizeStandard });
                    _columnFree = 0;
                    _rowFree++;
                    column = _columnFree;
                    columnSpan = (int)design.TileWidth;
                    _columnFree += columnSpan;
                    row = _rowFree;
                    rowSpan = (int)design.TileHeight;
                }
            }
            else {
                // Multi-row tiles always leave the cursor at _columnCount, so the next tile starts
                // below them; cells beside them on the rows they cover become free spots.
                if (_columnFree >= _columnCount) {
                    _columnFree = 0;
                    this.RowDefinitions.Add(new RowDefinition { Height = _tileSizeStandard });
                    _rowFree++;
                }

                if (_columnFree + (int)design.TileWidth - 1 < _columnCount) {
                    // The tile starts at column 0 of the current row.
                    if (_columnFree == 0) {
                        int columnUse = _columnFree;
                        column = columnUse;
                        columnSpan = (int)design.TileWidth;
                        _columnFree = columnUse + columnSpan;
                        row = _rowFree;
                        rowSpan = (int)design.TileHeight;
                        _columnFree = (int)design.TileWidth;
                        // Cells to the right of the tile on its first row become free spots: with
                        // 4 columns, a 2x2 tile at row 0 leaves {2,0} and {3,0}.
                        for (int k = _columnFree; k < _columnCount; k++) {
                            int[,] newFreeSpot = new int[,]
                            {
                                                {k,_rowFree}
                            };
                            _freeSpots.Add(newFreeSpot);
                        }
                        // Each further row of the tile gets a RowDefinition and its own free spots
                        // to the right: the 2x2 example adds row 1 with {2,1} and {3,1}.
                        for (int i = 1; i < (int)design.TileHeight; i++) {
                            this.RowDefinitions.Add(new RowDefinition { Height = _tileSizeStandard });
                            _rowFree++;
                            if (i < (int)design.TileHeight) {
                                _columnFree = (int)design.TileWidth;
                                for (int k = _columnFree; k < _columnCount; k++) {
                                    int[,] newFreeSpot = new int[,]
                                    {
                                                            {k,_rowFree}
                                    };
                                    _freeSpots.Add(newFreeSpot);
                                }
                            }
                        }
                        // Closes the row so that the next tile starts under the tile's last row.
                        _columnFree = _columnCount;

                    }
                    else {
                        // The tile starts in the middle of the current row, where the cells before
                        // it are already taken by earlier tiles.
                        int columnUse = _columnFree;
                        column = columnUse;
                        columnSpan = (int)design.TileWidth;
                        _columnFree = columnUse + columnSpan;
                        row = _rowFree;
                        rowSpan = (int)design.TileHeight;
                        _columnFree = columnUse + (int)design.TileWidth;
                        // Free cells to the right of the tile on its first row.
                        for (int k = _columnFree; k < _columnCount; k++) {
                            int[,] newFreeSpot = new int[,]
                            {
                                                    {k,_rowFree}
                            };
                            _freeSpots.Add(newFreeSpot);
                        }
                        for (int i = 1; i < (int)design.TileHeight; i++) {
                            this.RowDefinitions.Add(new RowDefinition { Height = _tileSizeStandard });
                            _rowFree++;
                            _columnFree = 0;
                            // On each row below the first, cells on both sides are free: with 4
                            // columns, a 2x2 tile at column 1 of row 0 leaves {3,0}, then {0,1}
                            // and {3,1}.
                            for (int k = _columnFree; k < columnUse; k++) {
                                int[,] newFreeSpot = new int[,]
                                {
                                                        {k,_rowFree}
                                };
                                _freeSpots.Add(newFreeSpot);
                            }
                            _columnFree = columnUse + (int)design.TileWidth;
                            if (i < (int)design.TileHeight) {
                                for (int k = _columnFree; k < _columnCount; k++) {
                                    int[,] newFreeSpot = new int[,]
                                        {
                                                            {k,_rowFree}
                                        };
                                    _freeSpots.Add(newFreeSpot);
                                }
                                _columnFree = 0;
                            }
                        }
                        // Closes the row, as in the column-0 case.
                        _columnFree = _columnCount;
                    }
                }
                else {
                    // The tile does not fit in the current row, so the rest of that row is freed
                    // and the tile goes to column 0 of new rows.
                    for (int k = _columnFree; k < _columnCount; k++) {
                        int[,] newFreeSpot = new int[,]
                        {
                                                {k,_rowFree}
                        };
                        _freeSpots.Add(newFreeSpot);
                    }
                    // Adds one new row per tile row and frees the cells to the right of the tile
                    // on each.
                    for (int i = 0; i < (int)design.TileHeight; i++) {
                        this.RowDefinitions.Add(new RowDefinition { Height = _tileSizeStandard });
                        _rowFree++;
                        if (i < (int)design.TileHeight) {
                            _columnFree = (int)design.TileWidth;
                            for (int k = _columnFree; k < _columnCount; k++) {
                                int[,] newFreeSpot = new int[,]
                                {
                                                        {k,_rowFree}
                                };
                                _freeSpots.Add(newFreeSpot);
                            }
                        }
                    }
                    _columnFree = 0;
                    column = _columnFree;
                    columnSpan = (int)design.TileWidth;
                    // _rowFree now points at the tile's last row: with the cursor at 3 on row 0 in
                    // a 4-column grid, a 2x2 tile frees {3,0}, adds rows 1 and 2 with {2,1},
                    // {3,1}, {2,2} and {3,2}, and lands on row 2 - 2 + 1 = 1.
                    row = _rowFree - (int)design.TileHeight + 1;
                    rowSpan = (int)design.TileHeight;
                    _columnFree = _columnCount;
                }
            }
            return new GridParameter {
                Column = column,
                ColumnSpan = columnSpan,
                Row = row,
                RowSpan = rowSpan
            };
        }

        /// <summary>
        /// Calculates a rows and columns a tile should have based on the tiles size it needs and if there are free spots that match the tiles size.
        /// </summary>
        /// <param name="design"></param>
        /// <param name="column">Column it should be placed in.</param>
        /// <param name="columnSpan">How many columns it spans</param>
        /// <param name="row">Row it should be placed in.</param>
        /// <param name="rowSpan">How many rows it spans.</param>
        /// <returns></returns>
        private GridParameter columsAndRowsWithinFreeSpots(DesignProperty design, int column, int columnSpan, int row, int rowSpan)
        {
            GridParameter gp = null;
            int[,] newTileSize;
            // Both branches yield {{TileWidth, TileHeight}}; that shape is compared against a
            // single 1x1 cell.
            if ((int)design.TileHeight == 1) {
                newTileSize = new int[,]
                    {
                                {(int)design.TileWidth,1}
                    };
            }
            else {
                newTileSize = new int[,]
                    {
                                {(int)design.TileWidth,(int)design.TileHeight}
                    };
            }

            int[,] spotSize = new int[,]
                {
                                {1,1}
                };

            // A 1x1 tile takes the first free spot in list order, which is the order in which
            // spots were recorded, not necessarily the top-left one.
            if (spotSize.Rank == newTileSize.Rank && Enumerable.Range(0, spotSize.Rank).All(dimension => spotSize.GetLength(dimension) == newTileSize.GetLength(dimension)) && Enumerable.SequenceEqual(spotSize.Cast<int>(), newTileSize.Cast<int>())) {
                int[,] freeSpot = _freeSpots.First();
                column = freeSpot[0, 0];
                columnSpan = (int)design.TileWidth;
                row = freeSpot[0, 1];
                rowSpan = (int)design.TileHeight;
                _freeSpots.Remove(freeSpot);
                gp = new GridParameter {
                    Column = column,
                    ColumnSpan = columnSpan,
                    Row = row,
                    RowSpan = rowSpan
                };
            }
            else {
                //Fit to free spots

                if (_freeSpots.Count >= (int)design.TileWidth && (int)design.TileHeight == 1) {
                    // For a single-row tile, each spot is tried as the left end, and the following
                    // list entries must be the next columns of the same row: spots [{2,0},{3,0}]
                    // fit a 2-wide tile at column 2 of row 0. Runs whose cells are not stored next
                    // to each other in the list are not found.
                    for (int i = 0; i < _freeSpots.Count; i++) {
                        List<int[,]> fittingSpots = new List<int[,]>();
                        bool addFreeSpot = false;
                        int[,] compareSpot = _freeSpots[i];
                        int x = compareSpot[0, 0];
                        int y = compareSpot[0, 1];
                        fittingSpots.Add(compareSpot);


                        for (int j = 1; j < (int)design.TileWidth; j++) {
                            x++;
                            int[,] trySpot = new int[,]
                            {
                                        {x,y}
                            };
                            // Running past the end of the list counts as no fit.
                            if (i + j < _freeSpots.Count) {
                                addFreeSpot = trySpot.Rank == _freeSpots[i + j].Rank && Enumerable.Range(0, trySpot.Rank).All(dimension => trySpot.GetLength(dimension) == _freeSpots[i + j].GetLength(dimension)) && Enumerable.SequenceEqual(trySpot.Cast<int>(), _freeSpots[i + j].Cast<int>());
                                fittingSpots.Add(_freeSpots[i + j]);
                            }
                            else {
                                addFreeSpot = false;
                            }

                            if (addFreeSpot == false) {
                                fittingSpots.Clear();
                                break;
                            }
                        }
                        // On success, all cells of the run leave the list and the tile takes the
                        // run's left cell.
                        if (addFreeSpot == true) {
                            column = compareSpot[0, 0];
                            columnSpan = (int)design.TileWidth;
                            row = compareSpot[0, 1];
                            rowSpan = (int)design.TileHeight;
                            foreach (var spot in fittingSpots) {
                                _freeSpots.Remove(spot);
                            }
                            fittingSpots.Clear();
                            gp = new GridParameter {
                                Column = column,
                                ColumnSpan = columnSpan,
                                Row = row,
                                RowSpan = rowSpan
                            };
                            break;
                        }
                    }
                }
                else if (_freeSpots.Count >= (int)design.TileWidth * (int)design.TileHeight && (int)design.TileHeight > 1) {
                    // Multi-row tiles need a horizontal run on the top row plus a free spot for
                    // every cell below it, down to the tile's height.
                    for (int i = 0; i < _freeSpots.Count; i++) {
                        bool spotWidthFound = false;
                        bool spotToFindFound = false;
                        List<int[,]> fittingSpots = new List<int[,]>();
                        int[,] compareSpot = _freeSpots[i];
                        int x = compareSpot[0, 0];
                        int y = compareSpot[0, 1];
                        fittingSpots.Add(compareSpot);

                        // spotWidthFound only turns true inside this loop, so a tile one column
                        // wide is not placed through free spots and goes to the cursor instead.
                        for (int j = 1; j < (int)design.TileWidth; j++) {
                            x++;
                            int[,] trySpot = new int[,]
                            {
                                        {x,y}
                            };
                            if (i + j < _freeSpots.Count) {
                                spotWidthFound = trySpot.Rank == _freeSpots[i + j].Rank && Enumerable.Range(0, trySpot.Rank).All(dimension => trySpot.GetLength(dimension) == _freeSpots[i + j].GetLength(dimension)) && Enumerable.SequenceEqual(trySpot.Cast<int>(), _freeSpots[i + j].Cast<int>());
                                fittingSpots.Add(_freeSpots[i + j]);
                            }

                            if (spotWidthFound == false) {
                                fittingSpots.Clear();
                                break;
                            }
                        }

                        if (spotWidthFound == true) {
                            column = compareSpot[0, 0];
                            columnSpan = (int)design.TileWidth;
                            row = compareSpot[0, 1];
                            rowSpan = (int)design.TileHeight;

                            // Each column of the run is checked downward, and because the cells
                            // below may sit anywhere in the list, the whole list is searched for
                            // each cell. Example: a 2x2 tile at {2,0} also needs {2,1} and {3,1}.
                            for (int j = column; j < column + (int)design.TileWidth; j++) {
                                int[,] spotForWidthTest = new int[,]
                                {
                                                        {j,row}
                                };

                                for (int k = row + 1; k < row + (int)design.TileHeight; k++) {
                                    int[,] spotForHeightTest = new int[,]
                                        {
                                                                {j,k}
                                        };

                                    foreach (var compareEqualSpot in _freeSpots) {
                                        spotToFindFound = spotForHeightTest.Rank == compareEqualSpot.Rank && Enumerable.Range(0, spotForHeightTest.Rank).All(dimension => spotForHeightTest.GetLength(dimension) == compareEqualSpot.GetLength(dimension)) && Enumerable.SequenceEqual(spotForHeightTest.Cast<int>(), compareEqualSpot.Cast<int>());
                                        if (spotToFindFound == true) {
                                            fittingSpots.Add(compareEqualSpot);
                                            break;
                                        }
                                    }
                                    // One missing cell rejects this starting spot, and the outer
                                    // loop moves on to the next one.
                                    if (spotToFindFound == false) {
                                        fittingSpots.Clear();
                                        break;
                                    }
                                }
                                if (spotToFindFound == false) {
                                    fittingSpots.Clear();
                                    break;
                                }
                            }
                        }

                        // All cells of the rectangle leave the list together, so no later tile can
                        // claim one of them.
                        if (spotToFindFound == true) {
                            column = compareSpot[0, 0];
                            columnSpan = (int)design.TileWidth;
                            row = compareSpot[0, 1];
                            rowSpan = (int)design.TileHeight;

                            foreach (int[,] spot in fittingSpots) {
                                _freeSpots.Remove(spot);
                            }
                            fittingSpots.Clear();
                            gp = new GridParameter {
                                Column = column,
                                ColumnSpan = columnSpan,
                                Row = row,
                                RowSpan = rowSpan
                            };
                            break;
                        }
                    }
                }
            }
            // Null when no starting spot fits; calculateColumnsAndRows then falls back to the
            // cursor.
            return gp;
        }

        /// <summary>
        /// Creates the parameter tile with all the given data, that contains the value of the given parameter to the device.
        /// </summary>
        /// <param name="design"></param>
        /// <param name="tile"></param>
        /// <param name="parameterOrSubemnu">Holds the parameter to show.</param>
        /// <param name="index">The count of the tile to add to the grid as ClassId.</param>
        /// <returns></returns>
        private Grid createParameterTile(DesignProperty design, Grid tile, DeviceParameterOrSubmenu parameterOrSubemnu, int index)
        {
            // Locks on the current _itemSource instance, the one buildTiles created after sorting.
            lock (_itemSource) {
                // Tapping the tile sends its DeviceParameterItem to the grid's Command.
                var _tapGestureRecognizer = new TapGestureRecognizer {
                    Command = Command,
                    CommandParameter = parameterOrSubemnu.Parameter
                };
                tile.GestureRecognizers.Add(_tapGestureRecognizer);
                // The title is the parameter's Name passed through the GUID converter.
                var label = new Label {
                    Text = (string)_guidConverter.Convert(parameterOrSubemnu.Parameter.Name, typeof(Guid), null, null),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White
                };

                double labelFontSize;
                // Screens narrower than 450 get the medium title size; wider ones get the large
                // size.
                if (App.ScreenWidth < 450) {
                    labelFontSize = getMediumSize();
                }
                else {
                    labelFontSize = getLargeSize();
                }
                    
                label.VerticalTextAlignment = TextAlignment.Start;
                label.FontSize = labelFontSize;

                var relativeLayoutLabel = new RelativeLayout {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill
                };

                // A holding register that the device's access level covers is shown with an edit
                // image beside the title; the same test chooses between relativeLayoutLabel and
                // label in every layout below.
                if (parameterOrSubemnu.Parameter.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HoldingRegister && parameterOrSubemnu.Parameter.AccessLevel <= CurrentDevice.AccessLevel) {
                    var editImage = new Image {
                        Source = ImageSource.FromFile("edit_white.png"),
                        HorizontalOptions = LayoutOptions.End,
                        Margin = new Thickness(0, 0, 5, 0)
                    };
                    // Label and image both fill the whole layout; the image sits at the right
                    // through its End option and its 5-unit right margin.
                    relativeLayoutLabel.Children.Add(label,
                                                                                 Constraint.RelativeToParent((parent) => {
                                                                                     return parent.Width * 0.0;
                                                                                 }),
                                                                                 Constraint.RelativeToParent((parent) => {
                                                                                     return parent.Height * 0.0;
                                                                                 }),
                                                                                 Constraint.RelativeToParent((parent) => {
                                                                                     return parent.Width * 1.0;
                                                                                 }),
                                                                                 Constraint.RelativeToParent((parent) => {
                                                                                     return parent.Height * 1.0;
                                                                                 })
                                                                                );
                    relativeLayoutLabel.Children.Add(editImage,
                                                                                 Constraint.RelativeToParent((parent) => {
                                                                                     return parent.Width * 0.0;
                                                                                 }),
                                                                                 Constraint.RelativeToParent((parent) => {
                                                                                     return parent.Height * 0.0;
                                                                                 }),
                                                                                 Constraint.RelativeToParent((parent) => {
                                                                                     return parent.Width * 1;
                                                                                 }),
                                                                                 Constraint.RelativeToParent((parent) => {
                                                                                     return parent.Height * 1.0;
                                                                                 })
                                                                                );


                }
      
                var valueLabel = new Label {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White
                };


                // The converter gets the DeviceParameterItem as its parameter and turns the raw
                // register value into display text.
                var registerItemConverter = new RegisterItemConverter();
                if (parameterOrSubemnu.Parameter.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HoldingRegister) {
                    // Binds to the HoldingRegisters dictionary itself with an indexer path such as
                    // "[12]", so the label follows that register's entry.
                    valueLabel.SetBinding(Label.TextProperty, new Binding("[" + parameterOrSubemnu.Parameter.ModbusRegisterItem.RegisterAddress + "]",
                                                                                                 BindingMode.Default,
                                                                                                 converter: registerItemConverter,
                                                                                                 converterParameter: parameterOrSubemnu.Parameter,
                                                                                                 stringFormat: "{0}",
                                                                                                 source: CurrentDevice.DataStore.HoldingRegisters));
                }
                else {
                    // Input registers bind through DataStore with a path such as
                    // "InputRegisters[12]".
                    string bindingTextInputR = "InputRegisters" + "[" + parameterOrSubemnu.Parameter.ModbusRegisterItem.RegisterAddress + "]";
                    valueLabel.SetBinding(Label.TextProperty, new Binding(bindingTextInputR,
                                                                                                 BindingMode.Default,
                                                                                                 converter: registerItemConverter,
                                                                                                 converterParameter: parameterOrSubemnu.Parameter,
                                                                                                 source: CurrentDevice.DataStore));
                }

                // Icon tiles use the three-row layout from generateTile when the screen or the
                // tile is large enough; otherwise they fall back to title and value only.
                if (design.TileIcon != null) {
                    if (design.TileWidth > 2 || App.ScreenWidth > 400) {
                        if (design.TileHeight > 2 || App.ScreenWidth > 400) {
                            Image icon = new Image();
                            icon.HorizontalOptions = LayoutOptions.Center;
                            icon.VerticalOptions = LayoutOptions.Center;
                            icon.Source = ImageSource.FromFile(design.TileIcon + ".png");
                            icon.Aspect = Aspect.AspectFit;
                         
                            //Exception Feldschwächung
                            if (design.TileIcon == "feldschwaechung") {
                                // The image variant is picked from the register value at build
                                // time: 0 selects the _aus file, and any other value selects the
                                // _an file.
                                if (CurrentDevice.DataStore.GetValueForRegisterItem(parameterOrSubemnu.Parameter.ModbusRegisterItem).Value == 0) {
                                    icon.Source = ImageSource.FromFile(design.TileIcon + "_aus.png");
                                    icon.Margin = new Thickness(5);
                                }
                                    
                                else {
                                    icon.Source = ImageSource.FromFile(design.TileIcon + "_an.png");
                                    icon.Margin = new Thickness(5);
                                }
                            }

                            //Exception Motorstrom
                            if (design.TileIcon == "motorstrom" || design.TileIcon == "motorstrom") {
                                // This icon is shifted 3 units to the left.
                                icon.Margin = new Thickness(-3, 0, 0, 0);
                            }

                            valueLabel.VerticalTextAlignment = TextAlignment.Start;
                            valueLabel.FontSize = getLargeSize();

                            tile.BackgroundColor = Color.FromHex(design.TileColor);

                            if (parameterOrSubemnu.Parameter.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HoldingRegister && parameterOrSubemnu.Parameter.AccessLevel <= CurrentDevice.AccessLevel) {
                                tile.Children.Add(relativeLayoutLabel, 0, 0);
                            }
                            else {
                                tile.Children.Add(label, 0, 0);
                            }
                            tile.Children.Add(icon, 0, 1);

                            //Exception Feldschwächung
                            if (design.TileIcon != "feldschwaechung") {
                                // Every icon except feldschwaechung gets the value label in row 2
                                // and may get a gauge drawn over the icon.
                                tile.Children.Add(valueLabel, 0, 2);
                                // Only the first settings entry whose Name equals the icon adds a
                                // gauge.
                                foreach (ParameterTileWithIcon item in ParameterTileWithIconList) {
                                    if (design.TileIcon == item.Name) {
                                        var bgArc = new SKPaint {
                                            Style = SKPaintStyle.Stroke,
                                            Color = SKColor.Parse(item.BgArcColor),
                                            StrokeWidth = item.BgArcStroke
                                        };

                                        var animatedArc = new SKPaint {
                                            Style = SKPaintStyle.Stroke,
                                            Color = SKColor.Parse(item.AnimatedArcColor),
                                            StrokeWidth = item.AnimatedArcStroke
                                        };



                                        // The ClassId carries the tile's position in _itemSource
                                        // into the paint handler.
                                        var view = new SKCanvasView {
                                            ClassId = index.ToString()
                                        };

                                        view.PaintSurface += (sender, e) => {
                                            var canvas = e.Surface.Canvas;
                                            int width = e.Info.Width;
                                            int heigt = e.Info.Height;
                                            // The index is resolved at paint time, so the handler
                                            // reads whatever item sits at that position in the
                                            // current _itemSource.
                                            int i = int.Parse(view.ClassId);
                                            // Center and radius are fractions of the canvas given
                                            // by the settings entry: CenterX 2 puts the center at
                                            // half the width, and the radius is the smaller of
                                            // width / RadiusX and height / RadiusY, less 10
                                            // pixels.
                                            var center = new SKPoint(width / item.CenterX, heigt / item.CenterY);
                                            var radius = Math.Min(width / item.RadiusX, heigt / item.RadiusY) - 10;
                                            var rect = new SKRect(center.X - radius, center.Y - radius, center.X + radius, center.Y + radius);
                                            float startAngleAnimatedArc = item.StartAngleAnimatedArc;
                                            var parameterValueExtend = 0f;
                                            // The sweep is the value divided by RangeMax -
                                            // RangeMin, times BaseArc: a value of 50 with range 0
                                            // to 100 and BaseArc 270 gives 135 degrees. With an
                                            // empty _itemSource the sweep stays 0.
                                            if (_itemSource.Count != 0) {
                                                parameterValueExtend = CurrentDevice.DataStore.GetValueForRegisterItem(_itemSource[i].Parameter.ModbusRegisterItem).Value / (float)((int.Parse(_itemSource[i].Parameter.RangeMax) - (int.Parse(_itemSource[i].Parameter.RangeMin)))) * item.BaseArc;
                                               
                                            }       
                                            // The full BaseArc is drawn first with the background
                                            // paint, then the value arc on top, both from the same
                                            // start angle.
                                            canvas.Clear();
                                            using (var path = new SKPath()) {
                                                path.AddArc(rect, startAngleAnimatedArc, item.BaseArc);
                                                canvas.DrawPath(path, bgArc);
                                            }
                                            using (var path = new SKPath()) {
                                                path.AddArc(rect, startAngleAnimatedArc, parameterValueExtend);
                                                canvas.DrawPath(path, animatedArc);
                                            }
                                            canvas.Flush();
                                        };
                                        // The canvas shares row 1 with the icon and is added after
                                        // it, so the arcs draw over the icon.
                                        tile.Children.Add(view, 0, 1);
                                        break;
                                    }
                                }

                            }
                        }
                        else {
                            // Narrow icon tile: two rows with title and value only, using the
                            // fallback color when TileColor is null.
                            valueLabel.VerticalTextAlignment = TextAlignment.Start;
                            valueLabel.VerticalOptions = LayoutOptions.Start;
                            valueLabel.FontSize = getLargeSize();
                            if (design.TileColor != null) {
                                tile.BackgroundColor = Color.FromHex(design.TileColor);
                            }
                            else {
                                tile.BackgroundColor = Color.FromHex("#87888a");
                            }

                            if (parameterOrSubemnu.Parameter.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HoldingRegister && parameterOrSubemnu.Parameter.AccessLevel <= CurrentDevice.AccessLevel) {
                                tile.Children.Add(relativeLayoutLabel, 0, 0);
                            }
                            else {
                                tile.Children.Add(label, 0, 0);
                            }

                            tile.Children.Add(valueLabel, 0, 1);
                        }
                    }
                    else {
                        valueLabel.VerticalTextAlignment = TextAlignment.Start;
                        valueLabel.VerticalOptions = LayoutOptions.Start;
                        valueLabel.FontSize = getLargeSize();
                        if (design.TileColor != null) {
                            tile.BackgroundColor = Color.FromHex(design.TileColor);
                        }
                        else {
                            tile.BackgroundColor = Color.FromHex("#87888a");
                        }


                        if (parameterOrSubemnu.Parameter.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HoldingRegister && parameterOrSubemnu.Parameter.AccessLevel <= CurrentDevice.AccessLevel) {
                            tile.Children.Add(relativeLayoutLabel, 0, 0);
                        }
                        else {
                            tile.Children.Add(label, 0, 0);
                        }
                        tile.Children.Add(valueLabel, 0, 1);
                    }
                }
                else if (design.TileType == TILE_TYPE.TYPE_SLIDER || design.TileType == TILE_TYPE.TYPE_SLIDER_ANIMATED) {
                    // Slider tiles get the slider only in the large three-row layout; smaller ones
                    // show title and value like a plain tile.
                    if (design.TileWidth > 2 || App.ScreenWidth > 400) {
                        if (design.TileHeight > 2 || App.ScreenWidth > 400) {
                            // Busy overlay: a half-transparent layer with a spinner, hidden until
                            // a slider release sends a new value.
                            var activityIndicator = new ActivityIndicator();
                            activityIndicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
                            activityIndicator.VerticalOptions = LayoutOptions.CenterAndExpand;
                            var view = new StackLayout();
                            view.HorizontalOptions = LayoutOptions.FillAndExpand;
                            view.VerticalOptions = LayoutOptions.FillAndExpand;
                            view.Children.Add(activityIndicator);
                            view.BackgroundColor = Color.Black.MultiplyAlpha(0.5);
                            view.IsVisible = false;

                            if (parameterOrSubemnu.Parameter.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HoldingRegister && parameterOrSubemnu.Parameter.AccessLevel <= CurrentDevice.AccessLevel) {
                                tile.Children.Add(relativeLayoutLabel, 0, 0);
                            }
                            else {
                                tile.Children.Add(label, 0, 0);
                            }

                            // ExtendedSlider receives the device and the parameter; its value
                            // binding is removed on touch and restored through addValueBinding.
                            var slider = new ExtendedSlider(CurrentDevice, parameterOrSubemnu.Parameter) {
                                MaximumTrackColor = Color.White
                            };

                            if (CurrentDevice.DataStore.HoldingRegisters.ContainsKey(4)) {
                                // The speed control mode comes from the cached holding register 4
                                // when it is present. Otherwise it is read from the device, and
                                // Wait makes that read synchronous: the read runs off the main thread,
                                // so its await does not wait for the main thread that Wait blocks.
                                _speedControlMode = Tools.getBitRangeValue(CurrentDevice.DataStore.HoldingRegisters[4], 0, 3);
                            }
                            else {
                                var u = Task.Run(() => CurrentDevice.getDeviceService().GetSingleHoldingRegisterAsync(4));
                                u.Wait();
                                _speedControlMode = u.Result.Value;
                            }

                            // The label starts from the slider's rounded value: 47.6 in mode 3
                            // shows "48 %".
                            var sliderValue = (int)Math.Round(slider.Value);
                            string sliderUnit = "";
                            // Modes 1 and 2 show "1/min" when the product code starts with "01"
                            // and "Hz" otherwise; mode 3 shows "%"; any other mode shows no unit.
                            if (_speedControlMode == 1) {
                                sliderUnit = CurrentDevice.ProductCode.StartsWith("01") ? "1/min" : "Hz";
                            }
                            else if (_speedControlMode == 2) {
                                sliderUnit = CurrentDevice.ProductCode.StartsWith("01") ? "1/min" : "Hz";
                            }
                            else if (_speedControlMode == 3) {
                                sliderUnit = "%";
                            }

                            valueLabel.Text = sliderValue.ToString() + " " + sliderUnit;

                            // Updates the label on every change; once the rounded value equals
                            // holding register 2, the overlay and spinner are hidden, which ends
                            // the wait after a write.
                            slider.ValueChanged += (object sender, ValueChangedEventArgs args) => {
                                this.Log().Debug("Slider Value Changed: " + slider.Value.ToString());

                                int newSliderValue = (int)Math.Round(slider.Value);
                               
                                Device.BeginInvokeOnMainThread(() => {
                                    string newSliderUnit = "";
                                    if (_speedControlMode == 1) {
                                        newSliderUnit = CurrentDevice.ProductCode.StartsWith("01") ? "1/min" : "Hz";
                                    }
                                    else if (_speedControlMode == 2) {
                                        newSliderUnit = CurrentDevice.ProductCode.StartsWith("01") ? "1/min" : "Hz";
                                    }
                                    else if (_speedControlMode == 3) {
                                        newSliderUnit = "%";
                                    }
                                    valueLabel.Text = newSliderValue.ToString() + " " + newSliderUnit;
                                    if (newSliderValue == CurrentDevice.DataStore.HoldingRegisters[2]) {
                                        activityIndicator.IsRunning = false;
                                        view.IsVisible = false;
                                    }
                                });
                            };

                            // Dropping the value binding while the finger is down keeps incoming
                            // register updates from moving the thumb during a drag.
                            slider.TouchDown += (object sender, EventArgs args) => {
                                slider.RemoveBinding(Slider.ValueProperty);
                                this.Log().Debug("Slider Touch down: " + slider.Value.ToString());
                            };

                            // Releasing on the value already in holding register 2 only restores
                            // the binding; any other value shows the overlay and sends the value
                            // through the page's view model.
                            slider.TouchUpInside += (object sender, EventArgs args) => {
                                if(slider.Value == CurrentDevice.DataStore.HoldingRegisters[2]) {
                                    slider.addValueBinding();
                                }
                                else {
                                    Device.BeginInvokeOnMainThread(() => {
                                        view.IsVisible = true;
                                        activityIndicator.IsRunning = true;
                                    });

                                    this.Log().Debug("SliderTouchUpInside: " + slider.Value.ToString());
                                    // Runs off the main thread. The BindingContext type picks
                                    // DashboardViewModel or AnalyzeTabViewModel, and with neither
                                    // nothing is sent; overlay, spinner and binding are reset on
                                    // the main thread afterwards.
                                    Task.Run(async () => {
                                        if (BindingContext is DashboardViewModel) {
                                            await (BindingContext as DashboardViewModel).SliderValueChangedAsync(sender);
                                        }
                                        else if (BindingContext is AnalyzeTabViewModel) {
                                            await (BindingContext as AnalyzeTabViewModel).SliderValueChangedAsync(sender);
                                        }
                                        Device.BeginInvokeOnMainThread(() => {
                                            activityIndicator.IsRunning = false;
                                            view.IsVisible = false;
                                            slider.addValueBinding();
                                        });
                                    });
                                }               
                            };

                            // Same as a release inside the slider, except that the overlay is not
                            // shown first.
                            slider.TouchUpOutside += (object sender, EventArgs args) => {
                                if(slider.Value == CurrentDevice.DataStore.HoldingRegisters[2]) {
                                    slider.addValueBinding();
                                }
                                else {
                                    this.Log().Debug("SliderTouchUpOutside: " + slider.Value.ToString());
                                    Task.Run(async () => {
                                        if (BindingContext is DashboardViewModel) {
                                            await (BindingContext as DashboardViewModel).SliderValueChangedAsync(sender);
                                        }
                                        else if (BindingContext is AnalyzeTabViewModel) {
                                            await (BindingContext as AnalyzeTabViewModel).SliderValueChangedAsync(sender);
                                        }
                                        Device.BeginInvokeOnMainThread(() => {
                                            activityIndicator.IsRunning = false;
                                            view.IsVisible = false;
                                            slider.addValueBinding();
                                        });

                                        
                                    });
                                }
                            };

                            tile.Children.Add(slider, 0, 1);

                            // The value size comes from the LargeSize OnPlatform resource, which
                            // must exist in the application resources.
                            var t = (OnPlatform<double>)Application.Current.Resources["LargeSize"];
                            valueLabel.VerticalTextAlignment = TextAlignment.Start;
                            valueLabel.FontSize = Device.RuntimePlatform == Device.iOS ? t.iOS : t.Android;

                            tile.Children.Add(valueLabel, 0, 2);

                            tile.BackgroundColor = Color.FromHex(design.TileColor);

                            // The overlay spans all three rows, covering title, slider and value.
                            tile.Children.Add(view, 0, 1, 0, 3);
                        }
                        else {
                            valueLabel.VerticalTextAlignment = TextAlignment.Start;
                            valueLabel.VerticalOptions = LayoutOptions.Start;
                            valueLabel.FontSize = getLargeSize();
                            if (design.TileColor != null) {
                                tile.BackgroundColor = Color.FromHex(design.TileColor);
                            }
                            else {
                                tile.BackgroundColor = Color.FromHex("#87888a");
                            }
                            if (parameterOrSubemnu.Parameter.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HoldingRegister && parameterOrSubemnu.Parameter.AccessLevel <= CurrentDevice.AccessLevel) {
                                tile.Children.Add(relativeLayoutLabel, 0, 0);
                            }
                            else {
                                tile.Children.Add(label, 0, 0);
                            }
                            tile.Children.Add(valueLabel, 0, 1);
                        }
                    }
                    else {
                        valueLabel.VerticalTextAlignment = TextAlignment.Start;
                        valueLabel.VerticalOptions = LayoutOptions.Start;
                        valueLabel.FontSize = getLargeSize();
                        if (design.TileColor != null) {
                            tile.BackgroundColor = Color.FromHex(design.TileColor);
                        }
                        else {
                            tile.BackgroundColor = Color.FromHex("#87888a");
                        }
                        if (parameterOrSubemnu.Parameter.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HoldingRegister && parameterOrSubemnu.Parameter.AccessLevel <= CurrentDevice.AccessLevel) {
                            tile.Children.Add(relativeLayoutLabel, 0, 0);
                        }
                        else {
                            tile.Children.Add(label, 0, 0);
                        }
                        tile.Children.Add(valueLabel, 0, 1);
                    }
                }
                else {
                    // Plain parameter tile: title in row 0 and value in row 1, with the fallback
                    // color when TileColor is null.
                    valueLabel.VerticalTextAlignment = TextAlignment.Start;
                    valueLabel.VerticalOptions = LayoutOptions.Start;
                    valueLabel.FontSize = getLargeSize();
                    if (design.TileColor != null) {
                        tile.BackgroundColor = Color.FromHex(design.TileColor);
                    }
                    else {
                        tile.BackgroundColor = Color.FromHex("#87888a");
                    }
                    if (parameterOrSubemnu.Parameter.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HoldingRegister && parameterOrSubemnu.Parameter.AccessLevel <= CurrentDevice.AccessLevel) {
                        tile.Children.Add(relativeLayoutLabel, 0, 0);
                    }
                    else {
                        tile.Children.Add(label, 0, 0);
                    }
                    tile.Children.Add(valueLabel, 0, 1);
                }
                return tile;
            }
        }

        /// <summary>
        /// Creates a special tile. Carousel tile that rotates through the parameters of the submenu whose values are outside their thresholds.
        /// </summary>
        /// <param name="design">DesignProperty of the tile.</param>
        /// <param name="parameterOrSubemnu"></param>
        /// <returns></returns>
        private View createSpecialTile(DesignProperty design, DeviceParameterOrSubmenu parameterOrSubemnu)
        {
            // Collects one card per parameter of the submenu whose value lies outside its
            // thresholds, by the same rules as dataStore_PropertyChanged.
            ObservableCollection<SpecialTileDetails> sTD = new ObservableCollection<SpecialTileDetails>();
            foreach (DeviceParameterItem submenuParam in parameterOrSubemnu.Submenu.Parameters) {
                if (submenuParam.ThresholdMin != null && submenuParam.ThresholdMax != null) {
                    int threshMin = int.Parse(submenuParam.ThresholdMin);
                    int threshMax = int.Parse(submenuParam.ThresholdMax);


                    int? shownVal = CurrentDevice.DataStore.GetValueForRegisterItem(submenuParam.ModbusRegisterItem);
                    if (shownVal < threshMin || shownVal > threshMax) {
                        var label = new Label();
                        var registerItemConverter = new RegisterItemConverter();
                        if (submenuParam.Design.TileColor == null) {
                            submenuParam.Design.TileColor = "#87888a";
                        }

                        if (submenuParam.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HoldingRegister) {
                            sTD.Add(new SpecialTileDetails {
                                SubmenuTitle = (string)_guidConverter.Convert(parameterOrSubemnu.Submenu.Name, typeof(Guid), null, null),
                                ParameterTitle = (string)_guidConverter.Convert(submenuParam.Name, typeof(Guid), null, null),
                                CarouselValue = (string)registerItemConverter.Convert(CurrentDevice.DataStore.HoldingRegisters[(ushort)submenuParam.ModbusRegisterItem.RegisterAddress], null, submenuParam, null),
                                RawValue = shownVal.ToString(),
                                Background = Color.FromHex(submenuParam.Design.TileColor)
                            });
                        }
                        else {
                            sTD.Add(new SpecialTileDetails {
                                SubmenuTitle = (string)_guidConverter.Convert(parameterOrSubemnu.Submenu.Name, typeof(Guid), null, null),
                                ParameterTitle = (string)_guidConverter.Convert(submenuParam.Name, typeof(Guid), null, null),
                                CarouselValue = (string)registerItemConverter.Convert(CurrentDevice.DataStore.InputRegisters[(ushort)submenuParam.ModbusRegisterItem.RegisterAddress], null, submenuParam, null),
                                RawValue = shownVal.ToString(),
                                Background = Color.FromHex(submenuParam.Design.TileColor)
                            });
                        }
                    }
                }
            }

            // Transparent and filling its cell, so each card's bound Background gives the tile its
            // color.
            var specialTile = new CarouselView {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };




            // The template is stored in the field, replacing the one from the previous special
            // tile, so later replacement carousels use this call's design.
            _templateSpecialTile = new DataTemplate(() => {

                // Cards are sized like a parameter tile of the same design, from the cell size in
                // _tileSizeStandard at the time each card is created.
                var tile = new Grid {
                    HeightRequest = _tileSizeStandard * (design.TileHeight) + ((design.TileHeight - 1) * 6),
                    WidthRequest = _tileSizeStandard * design.TileWidth + ((design.TileHeight - 1) * 6)
                };
                // Four star rows; the fourth stays empty.
                tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });
                tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.75, GridUnitType.Star) });
                tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.6, GridUnitType.Star) });
                tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.65, GridUnitType.Star) });
                tile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Each card's background is bound to its SpecialTileDetails.Background.
                tile.SetBinding(Grid.BackgroundColorProperty, "Background");

                var labelTop = new Label {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold
                };
                labelTop.FontSize = getLargeSize();
                labelTop.SetBinding(Label.TextProperty, "SubmenuTitle");

                var labelBottom = new Label {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    Padding = new Thickness(2, 0, 2, 0)
                };

                labelBottom.FontSize = getMediumSize();
                labelBottom.SetBinding(Label.TextProperty, "ParameterTitle");

                var labelMid = new Label {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Start,
                    TextColor = Color.White
                };
                labelMid.FontSize = getMediumSize();
                labelMid.SetBinding(Label.TextProperty, "CarouselValue");

                // Submenu title in row 0, parameter title in row 1 and converted value in row 2.
                tile.Children.Add(labelTop, 0, 0);
                tile.Children.Add(labelBottom, 0, 1);
                tile.Children.Add(labelMid, 0, 2);

                return tile;

            });

            // Same placeholder as in dataStore_PropertyChanged, used when no parameter is out of
            // range.
            if (sTD.Count == 0) {
                sTD.Add(new SpecialTileDetails {
                    SubmenuTitle = (string)_guidConverter.Convert(parameterOrSubemnu.Submenu.Name, typeof(Guid), null, null),
                    ParameterTitle = AppResources.NoSubmenu + " " + (string)_guidConverter.Convert(parameterOrSubemnu.Submenu.Name, typeof(Guid), null, null),
                    CarouselValue = AppResources.Active,
                    Background = Color.FromHex("#87888a")
                });
            }


            specialTile.ItemsSource = sTD;
            specialTile.ItemTemplate = _templateSpecialTile;
            specialTile.Children.Add(new IndicatorsControl {
                SelectedIndex = 0
            });
            // Turns the shared flag back on, so timers that have not yet seen it false keep
            // sliding.
            _autoSlideEnabled = true;
            carouselSliding(specialTile, true);
            return specialTile;
        }


        /// <summary>
        /// Method to set the auto rotate function of a carousel view to enabaled or disabled.
        /// </summary>
        /// <param name="carousel"></param>
        /// <param name="enableSliding"></param>
        public void carouselSliding(CarouselView carousel , bool enableSliding)
        {
            try {
                // Ticks every 3.5 seconds; returning true keeps the timer running, and returning
                // false ends it for good.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(3.5), () => {
                    // The timer keeps running while the carousel is enabled, sliding was requested
                    // and the shared flag is set; a disabled carousel with items, a false argument
                    // or a cleared flag ends it on that tick.
                    if (carousel.ItemsCount == 0 || (carousel != null && carousel.IsEnabled == true)) {
                        if (enableSliding == true && _autoSlideEnabled == true) {
                            Device.BeginInvokeOnMainThread(() => {
                                int indicatorIndex = 0;
                                // Finds the IndicatorsControl among the children and falls back to
                                // index 0.
                                for (int i = 0; i < carousel.Children.Count; i++) {
                                    if (carousel.Children[i].GetType() == typeof(IndicatorsControl)){
                                        indicatorIndex = i;
                                        break;
                                    }
                                }
                                // Wraps from the last card to the first: with 3 cards, index 2
                                // goes to 0; otherwise the index steps by one, and the indicator
                                // follows.
                                if (carousel.SelectedIndex == carousel.ItemsCount - 1) {
                                    carousel.SelectedIndex = 0;
                                    ((IndicatorsControl)carousel.Children[indicatorIndex]).SelectedIndex = 0;
                                }
                                else {
                                    carousel.SelectedIndex = carousel.SelectedIndex + 1;
                                    ((IndicatorsControl)carousel.Children[indicatorIndex]).SelectedIndex = carousel.SelectedIndex;
                                }

                            });
                            return true;
                        }
                        else {
                            return false;
                        }
                    }
                    else {
                        return false;
                    }
                });
            }
            catch (Exception e) {
                // Only failures while starting the timer reach this handler; the tick callback
                // runs later, outside the try block.
                logger.Error("Error carouselSliding() " + e.ToString());
            }



        }

        /// <summary>
        /// Calculates the font size for larger label fonts for the tiles.
        /// </summary>
        /// <returns></returns>
        public double getLargeSize()
        {
            // 16 on iOS and 18 elsewhere.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) {
                return 16;
            }
            else {
                return 18;
            }
        }

        /// <summary>
        /// Calculates the font size for smaller label fonts for the tiles.
        /// </summary>
        /// <returns></returns>
        public double getMediumSize()
        {
            // 14 on iOS and 16 elsewhere; used for titles on screens narrower than 450 and for the
            // carousel's lower labels.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) {
                return 14;
            }
            else {
                return 16;
            }
        }

        /// <summary>
        /// Overrided method, called when a object is removed from the grid.
        /// </summary>
        /// <param name="view"></param>
        protected override void OnRemoved(View view)
        {
            // Adds nothing to the base behavior; carousels replaced in dataStore_PropertyChanged
            // stop sliding through IsEnabled instead.
            base.OnRemoved(view);

        }

        /// <summary>
        /// Disables automatic sliding of the special tiles.
        /// </summary>
        public void stopSpecialTileSlide ()
        {
            // Every carousel's timer ends on its next tick; the next createSpecialTile call turns
            // sliding back on.
            _autoSlideEnabled = false;
        }

    }
}
