// Stand-in for Aspose.Words (served only with a paid licence; a renderer, so not rebuilt): Document
// reads a .docx and counts its pages as its explicit page breaks plus one; Save writes a blank
// Letter-size page image at the options' Resolution in the asked format.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace Aspose.Words
{
    public enum SaveFormat
    {
        Unknown,
        Png,
        Jpeg,
        Tiff,
        Bmp
    }

    public class Document
    {
        private const string WORD_NS = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        public int PageCount { get; private set; }

        /// <summary>
        /// Reads only the main part of a .docx and takes explicit page breaks plus one as the page
        /// count; Aspose.Words lays the document out and counts the pages it fills.
        /// </summary>
        public Document(string fileName)
        {
            XmlDocument xml = new XmlDocument();
            using (ZipArchive zip = new ZipArchive(File.OpenRead(fileName), ZipArchiveMode.Read))
            using (Stream body = zip.GetEntry("word/document.xml").Open())
                xml.Load(body);

            int breaks = 0;
            foreach (XmlElement br in xml.GetElementsByTagName("br", WORD_NS))
            {
                if (br.GetAttribute("type", WORD_NS) == "page")
                    breaks++;
            }
            PageCount = breaks + 1;
        }

        public void Save(string fileName, Saving.ImageSaveOptions options)
        {
            if (options.PageIndex < 0 || options.PageIndex >= PageCount)
                throw new ArgumentOutOfRangeException("PageIndex");

            // Writes a blank white Letter-size page; Aspose.Words renders the page's content.
            using (Bitmap page = new Bitmap((int)Math.Round(8.5 * options.Resolution), (int)Math.Round(11 * options.Resolution)))
            {
                page.SetResolution(options.Resolution, options.Resolution);
                using (Graphics g = Graphics.FromImage(page))
                    g.Clear(Color.White);
                page.Save(fileName, GetImageFormat(options.SaveFormat));
            }
        }

        private static ImageFormat GetImageFormat(SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.Png: return ImageFormat.Png;
                case SaveFormat.Jpeg: return ImageFormat.Jpeg;
                case SaveFormat.Tiff: return ImageFormat.Tiff;
                case SaveFormat.Bmp: return ImageFormat.Bmp;
                default: throw new ArgumentException("Unknown save format.");
            }
        }
    }
}

namespace Aspose.Words.Saving
{
    public class ImageSaveOptions
    {
        public ImageSaveOptions(SaveFormat saveFormat)
        {
            SaveFormat = saveFormat;
        }

        public SaveFormat SaveFormat { get; private set; }
        public float Resolution { get; set; }
        public int PageIndex { get; set; }
    }
}
