// Stand-in for the SkiaSharp.Views.Forms package: a Forms view that, on InvalidateSurface, raises PaintSurface with a raster SKSurface of its size.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        /// <summary>
        /// Pixel size used while the view has not been laid out yet.
        /// </summary>
        const int UnlaidWidth = 400;
        const int UnlaidHeight = 300;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// Pixel size of the surface last painted; one pixel per unit of Width and Height.
        /// </summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>
        /// Paints at once: a new surface, the handlers draw on it, then it is released.
        /// </summary>
        public void InvalidateSurface()
        {
            var info = Width > 0 && Height > 0
                ? new SKImageInfo((int)Math.Ceiling(Width), (int)Math.Ceiling(Height))
                : new SKImageInfo(UnlaidWidth, UnlaidHeight);
            CanvasSize = new SKSize(info.Width, info.Height);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
