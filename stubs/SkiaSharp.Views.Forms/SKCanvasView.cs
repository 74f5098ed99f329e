// Stand-in for SkiaSharp.Views.Forms' SKCanvasView: with no native view to draw on, InvalidateSurface paints into
// an SkiaSharp raster surface of the view's size (in pixels), which nothing shows.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) { Surface = surface; Info = info; }
        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            double scale = Device.Info?.ScalingFactor ?? 1;
            var info = new SKImageInfo(Math.Max(1, (int)(Width * scale)), Math.Max(1, (int)(Height * scale)));
            using var surface = SKSurface.Create(info);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
