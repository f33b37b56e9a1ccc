/*
 * Reads barcodes from images sent as Base64 text or streams, stores uploaded images under fixed
 * folders, and draws Code 39 barcodes. The reading paths use ZXing's BarcodeReader for a single
 * code or the barcode.Barcode reader for several, and GetBarCodeQ then filters the codes through
 * IsMinovioCode, which applies the 8, 9 and 10 character rules with the mod 43 check from
 * GetMod43. Each Result-returning method catches every exception and turns it into an Error reply
 * with a fixed message, so callers never see the exception text. Temporary and saved files are
 * named by the second plus a Guid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ZXing;

namespace WcfFrimsLibrary
{
    class ScanCode
    {
        public Result GetBarCode(string type, string ImgIn)
        {
            Result result = new Result();

            try
            {
                string outStr = "";

                // The second and a Guid, so two calls in the same second get files of their own.
                string tStr = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N");
                string sDir = @"C:\work\2018\html5\barcode\";
                string sPath = sDir + tStr + "_temp." + type;
                // IsInFolder rejects a type that would move the path out of sDir; "png\..\..\x"
                // resolves to html5\x beside the barcode folder and throws, which the catch
                // reports as no barcode found.
                if (!IsInFolder(sDir, sPath))
                {
                    throw new ArgumentException("type");
                }
                if (System.IO.File.Exists(sPath))
                {
                    System.IO.File.Delete(sPath);
                }

                // CRLF pairs and spaces are stripped before decoding, so line-wrapped Base64 is
                // accepted.
                ImgIn = ImgIn.Replace("\r\n", string.Empty);
                ImgIn = ImgIn.Replace(" ", string.Empty);

                Byte[] bytes = Convert.FromBase64String(ImgIn);
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes))
                {
                    using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
                    {
                        // The copy on disk is always JPEG, whatever extension type gave the name;
                        // the barcode is read from the in-memory image, not the file.
                        image.Save(sPath, System.Drawing.Imaging.ImageFormat.Jpeg);

                        BarcodeReader reader = new BarcodeReader { AutoRotate = true, TryInverted = true };
                        ZXing.Result codeResult = reader.Decode((System.Drawing.Bitmap)image);

                        // Decode returns null when it finds no code, and calling ToString on null
                        // throws, so an image without a code ends in the catch's Error reply.
                        outStr = codeResult.ToString().Trim();
                    }
                }

                result.Title = "OK";
                result.Detail.Add(outStr);

                //如果有同名就刪除掉
                if (System.IO.File.Exists(sPath))
                {
                    System.IO.File.Delete(sPath);
                }
            }
            catch (Exception)
            {
                result.Title = "Error";
                result.Detail.Add("Cannot found barcode from image.");
            }

            return result;
        }

        public Result GetBarCode(Stream stream)
        {
            Result result = new Result();

            try
            {
                string outStr = "";

                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(stream))
                {
                    int resize = 0;
                    System.Drawing.Bitmap bmpResize;
                    // The longer side picks the box, landscape 600x400 or portrait 400x600, and
                    // only when that side exceeds 600: a 1200x900 photo becomes 533x400, an
                    // 800x500 one 600x375.
                    if (bmp.Width > bmp.Height)
                    {
                        if (bmp.Width > 600)
                        {
                            bmpResize = WcfFrimsLibrary.ImagePro.Resize(bmp, new System.Drawing.Size(600, 400));
                            resize = 1;
                        }
                        else
                        {
                            bmpResize = bmp;
                        }
                    }
                    else
                    {
                        if (bmp.Height > 600)
                        {
                            bmpResize = WcfFrimsLibrary.ImagePro.Resize(bmp, new System.Drawing.Size(400, 600));
                            resize = 1;
                        }
                        else
                        {
                            bmpResize = bmp;
                        }
                    }

                    BarcodeReader reader = new BarcodeReader { AutoRotate = true, TryInverted = true };
                    ZXing.Result codeResult = reader.Decode(bmpResize);

                    // Unlike the Base64 overload, finding no code here is still OK, with an empty
                    // string as the detail.
                    if (codeResult != null)
                        outStr = codeResult.ToString().Trim();

                    // Only a bitmap made by Resize is disposed here; when bmpResize is bmp itself,
                    // the using block disposes it.
                    if (resize == 1)
                    {
                        bmpResize.Dispose();
                        bmpResize = null;
                    }
                }

                result.Title = "OK";
                result.Detail.Add(outStr);
            }
            catch
            {
                result.Title = "Error";
                result.Detail.Add("Cannot found code from image.");
            }

            return result;
        }


        public Result UploadImage(string ImgIn)
        {
            Result result = new Result();

            try
            {
                ImgIn = ImgIn.Replace("\r\n", string.Empty);
                // Spaces are turned back into '+', since '+' is a Base64 character that form
                // encoding carries as a space; CRLF pairs are dropped.
                ImgIn = ImgIn.Replace(" ", "+");

                string tStr = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N");
                string sPath = @"C:\work\2018\html5\Signature\Signature2\" + tStr + "_temp.png";
                // When an E: drive exists the file goes under its signatures folder, otherwise
                // under the C: work folder.
                if (System.IO.Directory.Exists(@"E:\"))
                {
                    sPath = @"E:\brimswebservice\server\signatures\" + tStr + "_temp.png";
                }

                if (System.IO.File.Exists(sPath))
                {
                    System.IO.File.Delete(sPath);
                }

                using (System.IO.FileStream fs = new System.IO.FileStream(sPath, System.IO.FileMode.Create))
                {
                    using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs))
                    {
                        byte[] data = Convert.FromBase64String(ImgIn);
                        bw.Write(data);
                        bw.Close();
                    }
                }

                result.Title = "OK";
                result.Detail.Add("");

                //如果有同名就刪除掉
                if (System.IO.File.Exists(sPath))
                {
                    // The written file is removed again at the end, and the reply's only detail is
                    // an empty string.
                    System.IO.File.Delete(sPath);
                }
            }
            catch (Exception)
            {
                result.Title = "Error";
                result.Detail.Add("image data error.");
            }

            return result;
        }

        /// <summary>
        /// Saves the uploaded image as a PNG named by the second and a Guid and returns its path; a
        /// same-named file is replaced.
        /// </summary>
        public Result SendFile(Stream stream)
        {
            Result result = new Result();

            try
            {
                //產生檔名
                string tStr = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N");
                string sPath;
                if (!System.IO.Directory.Exists(@"E:\"))
                {
                    sPath = @"C:\work\2018\html5\Signature\Signature2\" + tStr + ".png";
                }
                else
                {
                    sPath = @"E:\brimswebservice\server\signatures\" + tStr + ".png";
                }

                if (System.IO.File.Exists(sPath))
                {
                    try
                    {
                        // A failed delete is swallowed; Save below then tries to overwrite the
                        // file, and if that fails the outer catch reports it.
                        System.IO.File.Delete(sPath);
                    }
                    catch
                    {
                        ;
                    }
                }

                // The log calls return error strings that are not checked, so a logging failure
                // does not stop the save.
                Log.WriteLog("File: " + sPath);
                using (System.Drawing.Bitmap bmpStream = new System.Drawing.Bitmap(stream))
                {
                    bmpStream.Save(sPath, System.Drawing.Imaging.ImageFormat.Png);
                }

                Log.WriteLog("Save Image File Process is OK.");

                result.Title = "OK";
                result.Detail.Add(sPath);
            }
            catch (Exception)
            {
                result.Title = "Error";
                result.Detail.Add("Cannot found code from image.");
            }

            return result;
        }

        public Image GetBarCode(string code) {

            // With GenerateChecksum the Code 39 symbol gets a mod 43 check character, ChecksumText
            // prints it under the bars, StartStopText prints the start and stop asterisks, and
            // Extended false keeps to the basic character set.
            iTextSharp.text.pdf.Barcode39 bc = new iTextSharp.text.pdf.Barcode39();
            bc.Code = code;
            // X is the narrow bar width and N the wide-to-narrow ratio, so wide bars are 2.4
            // units.
            bc.X = 0.8f;
             bc.InkSpreading = 0f;
            bc.N = 3;
            bc.Font = iTextSharp.text.pdf.BaseFont.CreateFont("Helvetica", "winansi", false);
            bc.Size = 10;
            bc.Baseline = 10;
            bc.BarHeight = 28;
            bc.GenerateChecksum = true;
            bc.ChecksumText = true;
            bc.StartStopText = true;
            bc.Extended = false;
            return bc.CreateDrawingImage(System.Drawing.Color.Black, System.Drawing.Color.White);
        }

        /// <summary>
        /// Reads every barcode in the image and keeps the first 8 characters of each that passes
        /// IsMinovioCode.
        /// </summary>
        public Result GetBarCodeQ(Stream stream)
        {
            Result result = new Result();

            try
            {
                List<string> codes;
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(stream))
                {
                    Log.WriteLog("ScanCode GetBarCode start.");
                    barcode.Barcode bcode = new barcode.Barcode();
                    // readBarcode hands its findings back through codes; the bitmap is disposed
                    // before the codes are checked.
                    bcode.readBarcode(bmp, out codes);
                }
                Log.WriteLog("ScanCode Result Count: " + codes.Count.ToString());
                //校驗碼 配獲三個條件：
                //1.八位數字。
                //2.九位數字可通過%43（取餘）的方式判斷是否為自編號,%10表示否
                //3.十位數，命令參數：1。刪除數字與虛線之間的所有字元 2。取數字

                result.Title = "OK";
                foreach (string codeStr in codes) {
                    Log.WriteLog("ScanCode Result: " + codeStr);

                    // Every accepted code is 8, 9 or 10 characters long, so taking the first eight
                    // cannot run past its end; a 10-character "12345678-9" yields "12345678".
                    if (IsMinovioCode(codeStr))
                        result.Detail.Add(codeStr.Substring(0, 8));
                }

                if (result.Detail.Count == 0)
                    result.Detail.Add("");
            }
            catch
            {
                result.Title = "Error";
                result.Detail.Add("Cannot found code from image.");
            }

            return result;
        }

        private bool IsMinovioCode(string mCode)
        {
            //校驗碼，目前配獲三個條件：八位數字、九位數字可通過%43（取餘）的方式判斷是否為自編號,%10表示否、十位數，命令參數：1。刪除數字與虛線之間的所有字元 2。取數字
            //8位數內外部條碼長度都是8位
            //9位數僅外部條碼是9位（校驗碼，目前配獲三個條件：八位數字、九位數字可通過%43（取餘）的方式判斷是否為自編號,%10為條碼號）
            //十位數為條碼附加碼（如有或則有，命令參數：1。刪除數字與虛線之間的所有字元 2。取數字）

            if (mCode.Length == 8)
            {
                // Any 8-character code is accepted as is, digits or not.
                ;
            }
            else if (mCode.Length == 9)
            {
                string mCode8 = mCode.Substring(0, 8);
                if (IsNumber(mCode8))
                {
                    // The ninth character must equal the mod 43 check over the first eight:
                    // "11111111" sums to 8, so "111111118" passes and "111111119" fails.
                    string mNewCode = GetMod43(mCode8);
                    if (mNewCode != mCode.Substring(8, 1))
                    {
                        return false;
                    }
                }
                else
                    return false;
            }
            else if (mCode.Length == 10)
            {
                // A 10-character code passes unless its part before the first dash is eight
                // characters long and not all digits; with no dash, or a first part of another
                // length, it passes.
                if (mCode.Contains("-"))
                {
                    string[] strArray = mCode.Split('-');
                    if (strArray[0].Length == 8)
                    {
                        if (!IsNumber(strArray[0]))
                            return false;
                    }    
                }
            }
            else
            {
                // Any other length, including empty, is rejected.
                return false;
            }

            return true;
        }

        private static bool IsInFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder);
            // The trailing separator keeps a sibling such as barcode2 from matching the barcode
            // folder by prefix.
            if (!root.EndsWith("\\") && !root.EndsWith("/"))
                root += Path.DirectorySeparatorChar;
            // Both paths are made absolute first, so ".." parts are resolved before the
            // comparison; case is ignored, as Windows paths are.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsNumber(string mCode)
        {
            bool isNum = false;
            try
            {
                // Accepts digits only, with no sign; values beyond Int64 range count as
                // non-numeric.
                Int64.Parse(mCode, System.Globalization.NumberStyles.None);
                isNum = true;
            }
            catch
            {
                isNum = false;
            }

            return isNum;
        }

        /// <summary>
        /// Sums the digit values and maps sum mod 43 onto the Code 39 character set; for example,
        /// "12345678" sums to 36, which maps to '-'.
        /// </summary>
        private string GetMod43(string data)
        {
            string structure = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
            int data_sum = 0;
            int mod43;
            string code;
            for (int i = 0; i < data.Length; i++)
            {
                // Each character is converted on its own and must be a digit, or Convert.ToInt32
                // throws; IsMinovioCode calls this only after IsNumber.
                data_sum = data_sum + Convert.ToInt32(data.Substring(i, 1));
            }
            mod43 = data_sum % 43;
            code = structure.Substring(mod43, 1);
            return code;
        }
    }
}
