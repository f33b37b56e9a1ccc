/*
 * Renders each page of a Word document to its own JPEG file with Aspose.Words. Each file is
 * written to the output folder as img_N.Jpeg, where N counts from 1. Any failure, from loading or
 * from saving, is rethrown to the caller. GetSaveFormat maps a System.Drawing image format to the
 * matching Aspose save format.
 */
using System;
using System.IO;
using System.Web;
using System.Drawing.Imaging;

using Aspose.Words;
using Aspose.Words.Saving;

namespace WcfFrimsLibrary.image
{
    public class CovertToImage
    {
        public static void ConvertDocImage(string wordFileName, string imageOutputPath)
        {
            try
            {
                Document doc = new Document(wordFileName); 
                if (doc == null)
                {
                    throw new Exception("Word invalid or Encription Word!");
                }
                // Jpeg maps to SaveFormat.Jpeg. The same options object is reused for every page;
                // only PageIndex changes.
                SaveFormat imageSaveOption = GetSaveFormat(ImageFormat.Jpeg); 
                ImageSaveOptions imageOption = new ImageSaveOptions(imageSaveOption); 
                // Renders at 72 dots per inch.
                imageOption.Resolution = 72; 
                for (int page = 1; page <= doc.PageCount; page++)
                { 
                    // PageIndex counts from zero but the file number counts from one. Page 1 is
                    // rendered from index 0 into img_1.Jpeg.
                    imageOption.PageIndex = page - 1; 
                    String imageName = "img_" + page.ToString();
                    // ImageFormat.Jpeg.ToString() gives "Jpeg", so the extension is ".Jpeg". An
                    // existing file with the same name is overwritten.
                    string allPath = Path.Combine(imageOutputPath, imageName) + "." + ImageFormat.Jpeg.ToString(); 
                    doc.Save(allPath, imageOption); 
                } 
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Supports only Png, Jpeg, Tiff and Bmp. Any other format gives SaveFormat.Unknown.
        /// </summary>
        private static Aspose.Words.SaveFormat GetSaveFormat(ImageFormat imageFormat)
        {
            Aspose.Words.SaveFormat saveType = Aspose.Words.SaveFormat.Unknown;
            if (imageFormat.Equals(ImageFormat.Png))
                saveType = Aspose.Words.SaveFormat.Png;
            else if (imageFormat.Equals(ImageFormat.Jpeg))
                saveType = Aspose.Words.SaveFormat.Jpeg;
            else if (imageFormat.Equals(ImageFormat.Tiff))
                saveType = Aspose.Words.SaveFormat.Tiff;
            else if (imageFormat.Equals(ImageFormat.Bmp))
                saveType = Aspose.Words.SaveFormat.Bmp;
            else
                saveType = Aspose.Words.SaveFormat.Unknown;
            return saveType;
        }
    }
}
