namespace DranoDor.DeviceMenu.Models
{
    /// <summary>
    /// Display settings for a menu or parameter tile. It contributes no text ids.
    /// </summary>
    public class DesignProperty:Base
    {
        private System.String _TileIcon;

        public DesignProperty()
        {
        }

        public DesignProperty(System.String tileColor, System.Double tileHeight, System.Double tileWidth, System.String tileIcon)
        {
            TileColor = tileColor;
            TileHeight = tileHeight;
            TileWidth = tileWidth;
            TileIcon = tileIcon;
        }

        public DesignProperty(System.String tileColor, System.Double tileHeight, System.Double tileWidth, System.String tileIcon, TILE_TYPE tileType)
            : this(tileColor, tileHeight, tileWidth, tileIcon)
        {
            TileType = tileType;
        }

        public DesignProperty(System.String tileColor, System.Double tileHeight, System.Double tileWidth, System.String tileIcon, System.String tileType)
            : this(tileColor, tileHeight, tileWidth, tileIcon)
        {
            // Parsing ignores case. Text that is not a member name, null, or a number outside the
            // enum all fall back to DEFAULT. For example, "rotary_button" gives ROTARY_BUTTON and
            // "7" gives DEFAULT.
            TILE_TYPE t;
            System.Enum.TryParse<TILE_TYPE>(tileType, true, out t);
            if (!System.Enum.IsDefined(typeof(TILE_TYPE), t))
                t = TILE_TYPE.DEFAULT;

            TileType = t;
        }

        /// <summary>
        /// Holds the color of the tile as web color code
        /// </summary>
        public System.String TileColor { get; set; }

        /// <summary>
        /// Height of the tile in inch
        /// </summary>
        public System.Double TileHeight { get; set; }

        /// <summary>
        /// Width of the tile in inch
        /// </summary>
        public System.Double TileWidth { get; set; }

        /// <summary>
        /// <para>The icon for the tile. </para>
        /// <para>Only filename without extension!</para>
        /// </summary>
        public System.String TileIcon {
            get {
                return _TileIcon;
            }
            // An empty name is stored as null, so only null means no icon.
            set {
                if (value == null)
                    _TileIcon = null;
                else
                    if (value.Length == 0)
                        _TileIcon = null;
                    else
                        _TileIcon = value;
            }
        }

        /// <summary>
        /// Type of the tile
        /// </summary>
        public TILE_TYPE TileType { get; set; }

        public override System.Collections.Generic.List<System.Guid?> getTextIds(bool withDrescription)
        {
            return new System.Collections.Generic.List<System.Guid?>();
        }
    }
    
    public enum TILE_TYPE
    {
        DEFAULT,
        SLIDER_HORIZONTAL,
        SLIDER_VERTICAL,
        ROTARY_BUTTON,
        SPECIAL_TILE,
        // The app's slider tiles.
        TYPE_SLIDER,
        TYPE_SLIDER_ANIMATED
    }
}
