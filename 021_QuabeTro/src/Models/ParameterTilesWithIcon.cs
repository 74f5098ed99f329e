/*
 * Describes parameter tiles drawn as arcs. A container holds a list of tiles, and each tile has a
 * name, background and animated arc colors with stroke widths, center, radii, start angle and base
 * arc.
 */
using System.Collections.Generic;

namespace QuabeTro.Models
{
    public class ParameterTilesWithIcon
    {
        public List<ParameterTileWithIcon> TileIcon { get; set; }

        /// <summary>
        /// Starts with an empty list so tiles can be added without a null check.
        /// </summary>
        public ParameterTilesWithIcon()
        {
            TileIcon = new List<ParameterTileWithIcon>();
        }
    }

    public class ParameterTileWithIcon
    {
        public string Name { get; set; }
        public string BgArcColor { get; set; }
        public float BgArcStroke { get; set; }

        public string AnimatedArcColor { get; set; }
        public float AnimatedArcStroke { get; set; }
        public float CenterX { get; set; }
        public float CenterY { get; set; }
        public float RadiusX { get; set; }
        public float RadiusY { get; set; }
        public float StartAngleAnimatedArc { get; set; }
        public float BaseArc { get; set; }

    }
}
