// Stand-in for WPF's imaging (PresentationCore's System.Windows.Media.Imaging), which Mono lacks: only the members
// that JavaScript.extractIcon calls. Icon frames are decoded and PNG files encoded by System.Drawing (libgdiplus).
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace System.Windows.Media
{
    public struct PixelFormat
    {
        public PixelFormat(int bitsPerPixel)
        {
            BitsPerPixel = bitsPerPixel;
        }
        public int BitsPerPixel { get; }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None = 0, PreservePixelFormat = 1 }
    public enum BitmapCacheOption { Default = 0, OnDemand = 0, OnLoad = 1, None = 2 }

    public class BitmapSource
    {
        internal readonly Bitmap Bitmap;
        internal BitmapSource(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }
        public int PixelHeight => Bitmap.Height;
        public Media.PixelFormat Format => new Media.PixelFormat(Image.GetPixelFormatSize(Bitmap.PixelFormat));
    }

    public class BitmapFrame : BitmapSource
    {
        internal BitmapFrame(Bitmap bitmap) : base(bitmap) { }
        public BitmapSource Thumbnail => this;
    }

    public class IconBitmapDecoder
    {
        public readonly List<BitmapFrame> Frames = new List<BitmapFrame>();
        public IconBitmapDecoder(Stream bitmapStream, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption)
        {
            MemoryStream ico = new MemoryStream();
            bitmapStream.CopyTo(ico);
            byte[] bytes = ico.ToArray();
            for (int i = 0; i < BitConverter.ToUInt16(bytes, 4); ++i)
            {
                int size = bytes[6 + 16 * i] == 0 ? 256 : bytes[6 + 16 * i];
                Frames.Add(new BitmapFrame(new Icon(new MemoryStream(bytes), new System.Drawing.Size(size, size)).ToBitmap()));
            }
        }
    }

    public class PngBitmapEncoder
    {
        public readonly List<BitmapFrame> Frames = new List<BitmapFrame>();
        public void Save(Stream stream)
        {
            Frames[0].Bitmap.Save(stream, ImageFormat.Png);
        }
    }
}
