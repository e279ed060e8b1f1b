// Stand-in for Silverlight's System.Windows.Media(.Imaging), the phone's SaveJpeg and PictureDecoder,
// and XNA's MediaLibrary; called members only. JPEG and PNG work hands on to SkiaSharp.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace System.Windows.Media
{
    public class Transform { }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public class Brush { }

    /// <summary>Shows a camera; Microsoft.Devices' SetSource points it at one.</summary>
    public class VideoBrush : Brush
    {
        internal object Source;
    }

    public abstract class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    /// <summary>Pixels are ARGB ints, row by row.</summary>
    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int[] Pixels { get; private set; }

        /// <summary>
        /// Invalidate does nothing here, since nothing is drawn; in Silverlight it redraws the
        /// bitmap from its changed Pixels.
        /// </summary>
        public void Invalidate() { }

        /// <summary>Draws an Image's bitmap through the transform (a RotateTransform about its centre),
        /// sampling the source pixel under each target pixel's centre.</summary>
        public void Render(UIElement element, Transform transform)
        {
            // Only an Image whose Source is a WriteableBitmap is drawn, and any transform other
            // than a RotateTransform counts as none, whereas Silverlight's Render draws any
            // element through any transform.
            var source = (element as Image)?.Source as WriteableBitmap;
            if (source == null) return;
            var rotate = transform as RotateTransform ?? new RotateTransform();
            double angle = -rotate.Angle * Math.PI / 180, cos = Math.Cos(angle), sin = Math.Sin(angle);
            for (int y = 0; y < PixelHeight; y++)
                for (int x = 0; x < PixelWidth; x++)
                {
                    double dx = x + 0.5 - rotate.CenterX, dy = y + 0.5 - rotate.CenterY;
                    int sx = (int)Math.Floor(rotate.CenterX + dx * cos - dy * sin + 1e-9);
                    int sy = (int)Math.Floor(rotate.CenterY + dx * sin + dy * cos + 1e-9);
                    if (sx >= 0 && sy >= 0 && sx < source.PixelWidth && sy < source.PixelHeight)
                        Pixels[y * PixelWidth + x] = source.Pixels[sy * source.PixelWidth + sx];
                }
        }

        internal SKBitmap ToSkia()
        {
            var bitmap = new SKBitmap(new SKImageInfo(PixelWidth, PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul));
            Marshal.Copy(Pixels, 0, bitmap.GetPixels(), Pixels.Length);
            return bitmap;
        }

        internal static WriteableBitmap FromSkia(SKBitmap bitmap, int width, int height)
        {
            using (var scaled = Skia.Scale(bitmap, width, height))
            {
                var result = new WriteableBitmap(width, height);
                Marshal.Copy(scaled.GetPixels(), result.Pixels, 0, result.Pixels.Length);
                return result;
            }
        }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var source = bitmap.ToSkia())
            using (var scaled = Skia.Scale(source, targetWidth, targetHeight))
                scaled.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
        }
    }

    internal static class Skia
    {
        /// <summary>A BGRA copy of the bitmap at the given size (the ARGB int layout in memory).</summary>
        public static SKBitmap Scale(SKBitmap bitmap, int width, int height)
        {
            var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            if (bitmap.Width == width && bitmap.Height == height)
                return bitmap.Copy(SKColorType.Bgra8888);
            return bitmap.Resize(info, new SKSamplingOptions(SKFilterMode.Linear));
        }

        public static void SavePng(WriteableBitmap bitmap, string path)
        {
            using (var skia = bitmap.ToSkia())
            using (var file = File.Create(path))
                skia.Encode(file, SKEncodedImageFormat.Png, 100);
        }
    }
}

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            var bytes = new MemoryStream();
            source.CopyTo(bytes);
            using (var bitmap = SKBitmap.Decode(bytes.ToArray()))
                return WriteableBitmap.FromSkia(bitmap, bitmap.Width, bitmap.Height);
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>The camera roll is the CameraRoll folder of the phone's storage.</summary>
    public class MediaLibrary
    {
        /// <summary>
        /// This returns nothing in this stub, unlike XNA's MediaLibrary, which returns the saved
        /// Picture.
        /// </summary>
        public void SavePictureToCameraRoll(string name, Stream source)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Microsoft.Phone.PhoneHost.StorageDirectory, "CameraRoll"));
            using (var file = File.Create(Path.Combine(folder.FullName, name)))
                source.CopyTo(file);
        }
    }
}
