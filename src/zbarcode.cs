/*
 * Reads eight-character codes from an uploaded image using the ZBar scanner. GetBarCode converts
 * the image to grayscale with MakeGrayscale, limits the scanner to Code 39 and Code 128, and keeps
 * the first eight characters of each symbol whose data passes IsMinovioCode. That check applies
 * different rules to codes of 8, 9 and 10 characters. It uses IsNumber for the digit checks and
 * GetMod43 for the check character of 9-character codes. ScanBarCode runs the same scan on an
 * image file and formats each symbol with its quality.
 */
using System;
using ZBar;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace WcfFrimsLibrary
{
	public class zbarcode
	{
		
		public Result GetBarCode(System.IO.Stream stream) 
        {
            Result retObj = new Result();
            try
            {
                using (Bitmap bitmap = new Bitmap(stream))
                {

                    // only greyscale currently supported          
                    Bitmap image = MakeGrayscale(bitmap);

                    using (image)
                    using (ImageScanner scanner = new ImageScanner())
                    {
                        // Turns every symbology off first, then enables only Code 39 and Code 128.
                        scanner.SetConfiguration(SymbolType.NONE, Config.ENABLE, 0);
                        scanner.SetConfiguration(SymbolType.CODE39, Config.ENABLE, 1);
                        scanner.SetConfiguration(SymbolType.CODE128, Config.ENABLE, 1);
                        List<Symbol> Symbols = scanner.Scan(image);
                        if (Symbols != null && Symbols.Count > 0)
                        {
                            Log.WriteLog("ScanCode Result Count: " + Symbols.Count.ToString());
                            foreach (Symbol symbol in Symbols)
                            {
                                if (IsMinovioCode(symbol.Data))
                                {
                                    // Only codes of 8 to 10 characters pass the check, so taking
                                    // the first eight characters is always in range.
                                    String proNo = symbol.Data.Substring(0, 8);
                                    Log.WriteLog("Barode: " + proNo);
                                    retObj.Detail.Add(proNo);
                                }
                            }
                        }
                        // When no code is accepted, one empty detail is still returned, so a
                        // successful call always yields at least one entry.
                        if (retObj.Detail.Count == 0)
                            retObj.Detail.Add("");
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.WriteLog("ScanCode Error: " + e.Message);

                // Any entries added before the exception stay in front of the error message.
                retObj.Title = "Error";
                retObj.Detail.Add("Cannot found code from image.");
            }

            return retObj;
        }


        /// <summary>
        /// Length 8 is accepted with no further check, and length 9 needs eight digits followed by
        /// their mod-43 character. A 10-character code fails only when it contains a hyphen, its
        /// first part is eight characters long, and those characters are not all digits; any other
        /// 10-character code passes. Every other length fails.
        /// </summary>
        private bool IsMinovioCode(String mCode)
        {
            if (mCode.Length == 8)
            { 
            
            }
            else if (mCode.Length == 9)
            {
                string cid = mCode.Substring(0, 8);
                // Example: 12345678 sums to 36, and the table's character at position 36 is a
                // hyphen, so only 12345678- passes.
                if (IsNumber(cid))
                {
                    String code = GetMod43(cid);
                    if (code != mCode.Substring(8, 1))
                    {
                        return false;
                    }
                }
                else
                    return false;
            }
            else if (mCode.Length == 10)
            {
                if (mCode.Contains("-"))
                {
                    string[] lst = mCode.Split('-');
                    if (lst[0].Length == 8)
                    {
                        if (!IsNumber(lst[0]))
                            return false;
                    }
                }
            }
            else
            {
                return false;
            }
            
            return true;
        }


        private bool IsNumber(String mCode)
        {
            bool blRet = false;
            try
            {
                // NumberStyles.None admits digits only, so signs, spaces and an empty string fail;
                // eight digits cannot overflow Int64.
                Int64.Parse(mCode, System.Globalization.NumberStyles.None);
                blRet = true;
            }
            catch
            {
                blRet = false;
            }
            return blRet;
        }


        /// <summary>
        /// Sums the digit values of data and picks the character at sum mod 43 from the
        /// 43-character table. Every character must be a digit, or Convert.ToInt32 throws, which is
        /// why the caller checks IsNumber first.
        /// </summary>
        private String GetMod43(String data)
        {
            String code = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
            int temp = 0;
            for (int i = 0; i < data.Length; i++)
            {
                temp += Convert.ToInt32(data.Substring(i, 1));
            }

            int cnt = temp % 43;
            String mod = code.Substring(cnt, 1);
            return mod;

        }


        /// <summary>
        /// Same scanner setup as GetBarCode, but it loads the image from a file and builds one line
        /// per symbol with its data and quality.
        /// </summary>
        private void ScanBarCode(string fileName)
        {
            DateTime startTime = DateTime.Now; 

            Image img = Image.FromFile(fileName);
            Bitmap image = MakeGrayscale((Bitmap)img);
            


            using (ImageScanner scanner = new ImageScanner())
            {
                scanner.SetConfiguration(SymbolType.NONE, Config.ENABLE, 0);
                scanner.SetConfiguration(SymbolType.CODE39, Config.ENABLE, 1);
                scanner.SetConfiguration(SymbolType.CODE128, Config.ENABLE, 1);

                List<Symbol> Symbols = scanner.Scan(image);

                if (Symbols != null && Symbols.Count > 0)
                {
                    string result = string.Empty;
                    Symbols.ForEach(s => result += "Barcode:" + s.Data + " Quality:" + s.Quality.ToString() + Environment.NewLine);
                }
            }
        }


        /// <summary>
        /// The caller owns the returned bitmap; GetBarCode disposes it through its using block.
        /// </summary>
        public Bitmap MakeGrayscale(Bitmap original)
        {
            //create a blank bitmap the same size as original
            Bitmap newBitmap = new Bitmap(original.Width, original.Height);

            //get a graphics object from the new image
            Graphics g = Graphics.FromImage(newBitmap);

            // Each output channel gets 0.3 R + 0.59 G + 0.11 B and alpha is kept; pure red 255,0,0
            // becomes about 76 in all three channels.
            ColorMatrix colorMatrix = new ColorMatrix(
               new float[][] 
              {
                 new float[] {.3f, .3f, .3f, 0, 0},
                 new float[] {.59f, .59f, .59f, 0, 0},
                 new float[] {.11f, .11f, .11f, 0, 0},
                 new float[] {0, 0, 0, 1, 0},
                 new float[] {0, 0, 0, 0, 1}
              });

            //create some image attributes
            ImageAttributes attributes = new ImageAttributes();

            //set the color matrix attribute
            attributes.SetColorMatrix(colorMatrix);

            //draw the original image on the new image
            //using the grayscale color matrix
            g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
               0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);

            //dispose the Graphics object
            g.Dispose();
            attributes.Dispose();
            return newBitmap;
        }




    }
}
