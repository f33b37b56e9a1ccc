using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZXing;
using ZXing.Common;

// Several calls name their files by the second, so the tests take turns.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WcfFrimsLibrary.Tests
{
    /// <summary>
    /// Pictures of barcodes for the tests, drawn with ZXing.Net.
    /// </summary>
    public static class TestImages
    {
        public static Bitmap Code(BarcodeFormat format, string text)
        {
            BarcodeWriter writer = new BarcodeWriter { Format = format, Options = new EncodingOptions { Width = 300, Height = 80, PureBarcode = true } };
            return writer.Write(text);
        }

        /// <summary>
        /// The codes one under another on a white page, with a gap between them.
        /// </summary>
        public static Bitmap Stack(params Bitmap[] codes)
        {
            Bitmap page = new Bitmap(400, 140 * codes.Length + 40);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                for (int i = 0; i < codes.Length; i++)
                    g.DrawImage(codes[i], 50, 40 + 140 * i, codes[i].Width, codes[i].Height);
            }
            return page;
        }

        public static MemoryStream Png(Image image)
        {
            MemoryStream ms = new MemoryStream();
            image.Save(ms, ImageFormat.Png);
            ms.Position = 0;
            return ms;
        }

        public static string Decode(Bitmap image)
        {
            BarcodeReader reader = new BarcodeReader();
            reader.Options.TryHarder = true;
            return reader.Decode(image).Text;
        }
    }
}
