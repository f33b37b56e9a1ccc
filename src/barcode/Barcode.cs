/*
 * Finds every barcode ZXing can read in one bitmap, trying rotations and inverted colours, and
 * hands back their texts.
 */
using System.Collections.Generic;
using System.Drawing;
using ZXing;

namespace WcfFrimsLibrary.barcode
{
    /// <summary>
    /// Reads every barcode in a picture.
    /// </summary>
    public class Barcode
    {
        public void readBarcode(Bitmap bmp, out List<string> codes)
        {
            codes = new List<string>();
            BarcodeReader reader = new BarcodeReader { AutoRotate = true };
            reader.Options.TryHarder = true;
            reader.Options.TryInverted = true;
            ZXing.Result[] results = reader.DecodeMultiple(bmp);
            // DecodeMultiple gives null when nothing is found, so the caller then gets an empty
            // list, never null.
            if (results == null)
                return;
            foreach (ZXing.Result result in results)
                codes.Add(result.Text);
        }
    }
}
