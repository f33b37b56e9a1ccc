// Stand-in for iTextSharp's Barcode39 and BaseFont (iTextSharp is not served): draws a real Code 39
// image of Code, with the mod 43 check character when GenerateChecksum is set, through ZXing.Net.
using System.Drawing;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace iTextSharp.text.pdf
{
    public class BaseFont
    {
        /// <summary>
        /// Ignores the name, encoding and embedding flag and returns an empty font, unlike
        /// iTextSharp, which loads the named font.
        /// </summary>
        public static BaseFont CreateFont(string name, string encoding, bool embedded)
        {
            return new BaseFont();
        }
    }

    public class Barcode39
    {
        private const string CHARS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";

        public string Code { get; set; }
        public float X { get; set; }
        public float InkSpreading { get; set; }
        public float N { get; set; }
        public BaseFont Font { get; set; }
        public float Size { get; set; }
        public float Baseline { get; set; }
        public float BarHeight { get; set; }
        public bool GenerateChecksum { get; set; }
        public bool ChecksumText { get; set; }
        public bool StartStopText { get; set; }
        public bool Extended { get; set; }

        public Image CreateDrawingImage(Color foreground, Color background)
        {
            string text = Code;
            if (GenerateChecksum)
                text += GetChecksum(Code);

            BarcodeWriter writer = new BarcodeWriter();
            writer.Format = BarcodeFormat.CODE_39;
            writer.Options = new EncodingOptions { Height = (int)BarHeight, PureBarcode = true };
            writer.Renderer = new BitmapRenderer { Foreground = foreground, Background = background };
            return writer.Write(text);
        }

        private static char GetChecksum(string code)
        {
            int sum = 0;
            foreach (char c in code)
                sum += CHARS.IndexOf(c);
            return CHARS[sum % 43];
        }
    }
}
