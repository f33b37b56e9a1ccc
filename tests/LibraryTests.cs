/*
 * Tests of service calls that work on images, files and in-memory data: barcode reading and
 * drawing, picture upload and saving, Word-to-image conversion, the gzip helpers, the order update
 * comparer and the route JSON helpers. Pictures come from TestImages, whose Code draws a barcode
 * of a given ZXing format, whose Stack puts several on one page and whose Png writes them as a PNG
 * stream. Tests that read several codes compare them sorted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using WcfFrimsLibrary.order;
using WcfFrimsLibrary.samsara;
using Xunit;
using ZXing;

namespace WcfFrimsLibrary.Tests
{
    /// <summary>
    /// The calls that need no server.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void GetCodeKeepsTheCodesThatPassTheRule()
        {
            // 12345678-: nine characters whose last is the mod 43 check of the first eight.
            using (Bitmap page = TestImages.Stack(TestImages.Code(BarcodeFormat.CODE_128, "87654321"),
                TestImages.Code(BarcodeFormat.CODE_128, "12345678-"), TestImages.Code(BarcodeFormat.CODE_128, "1234567")))
            {
                // 1234567 is dropped, the nine-character code comes back without its check
                // character, and 87654321 is kept as it is.
                Result result = new Process().GetCode(TestImages.Png(page));
                Assert.Equal("OK", result.Title);
                Assert.Equal(new[] { "12345678", "87654321" }, Sorted(result.Detail));
            }
        }

        [Fact]
        public void GetCodeOnSomethingElseThanAPicture()
        {
            // Bytes that are no image give the not-found message rather than an exception.
            Result result = new Process().GetCode(new MemoryStream(Encoding.ASCII.GetBytes("not a picture")));
            Assert.Equal("Error", result.Title);
            Assert.Equal("Cannot found code from image.", result.Detail[0]);
        }

        [Fact]
        public void ZBarCodeReadsCode39()
        {
            // The EAN-8 on the same page is not reported; only the Code 39 value is.
            using (Bitmap page = TestImages.Stack(TestImages.Code(BarcodeFormat.CODE_39, "12345678"), TestImages.Code(BarcodeFormat.EAN_8, "96385074")))
            {
                Result result = new zbarcode().GetBarCode(TestImages.Png(page));
                Assert.Equal("OK", result.Title);
                Assert.Equal(new[] { "12345678" }, result.Detail);
            }
        }

        [Fact]
        public void GetBarCodeDrawsCode39WithItsCheckCharacter()
        {
            // GetBarCode answers the drawn image as a stream, and decoding it must give the value
            // followed by its check character.
            using (Stream stream = new Process().GetBarCode("12345678"))
            using (Bitmap image = new Bitmap(stream))
            {
                // The digits sum to 36, which is '-' in the Code 39 character set.
                Assert.Equal("12345678-", TestImages.Decode(image));
            }
        }

        [Fact]
        public void UploadImageTakesBase64Only()
        {
            string png = Convert.ToBase64String(TestImages.Png(TestImages.Code(BarcodeFormat.CODE_128, "12345678")).ToArray());
            // A valid base64 picture gives OK with a single empty detail.
            Result result = new Process().UploadImage(png);
            Assert.Equal("OK", result.Title);
            Assert.Equal(new[] { "" }, result.Detail);

            // %%% is not base64.
            result = new Process().UploadImage("%%%");
            Assert.Equal("Error", result.Title);
            Assert.Equal("image data error.", result.Detail[0]);
        }

        [Fact]
        public void SendFileSavesThePicture()
        {
            using (Bitmap code = TestImages.Code(BarcodeFormat.CODE_128, "12345678"))
            {
                // The picture is saved as a PNG, and its path comes back in Detail.
                Result result = new Process().SendFile(TestImages.Png(code));
                Assert.Equal("OK", result.Title);
                string path = result.Detail[0];
                Assert.EndsWith(".png", path);
                using (Bitmap saved = new Bitmap(path))
                    Assert.Equal(code.Size, saved.Size);

                // A second upload in the same second gets a file of its own.
                string second = new Process().SendFile(TestImages.Png(code)).Detail[0];
                Assert.NotEqual(path, second);
                // The first file is still there; both files are removed afterwards.
                Assert.True(File.Exists(path));
                File.Delete(path);
                File.Delete(second);
            }
        }

        [Fact]
        public void GetImageByteAnswersThePictureInBase64()
        {
            // A fixed path that GetImageByte reads. Its folder must already exist, because
            // WriteAllBytes creates no directories.
            string path = @"C:\work\2019\docs\images\playingcard\PNG\honor_diamond.png";
            byte[] bytes = TestImages.Png(TestImages.Code(BarcodeFormat.CODE_128, "12345678")).ToArray();
            File.WriteAllBytes(path, bytes);

            Result result = new Process().GetImageByte("user", "pswd");
            Assert.Equal("OK", result.Title);
            // The answer is the file's bytes in base64.
            Assert.Equal(Convert.ToBase64String(bytes), result.Detail[0]);
        }

        [Fact]
        public void ConvertDocImageWritesOneImagePerPage()
        {
            string folder = Path.Combine(Path.GetTempPath(), "docimg" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string docx = Path.Combine(folder, "test.docx");
            // A paragraph holding a page break; two of them split the body into three pages.
            string pageBreak = "<w:p><w:r><w:br w:type=\"page\"/></w:r></w:p>";
            // A minimal .docx: a zip archive holding only word/document.xml.
            using (ZipArchive zip = new ZipArchive(File.Create(docx), ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry("word/document.xml").Open()))
            {
                // The plain <w:br/> in the first paragraph is a line break, not a page break.
                writer.Write("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" +
                    "<w:p><w:r><w:t>one</w:t><w:br/></w:r></w:p>" + pageBreak + "<w:p/>" + pageBreak + "<w:p/></w:body></w:document>");
            }

            image.CovertToImage.ConvertDocImage(docx, folder);

            // Pages are written as img_1.Jpeg, img_2.Jpeg and so on, all of the same size.
            for (int page = 1; page <= 3; page++)
            {
                using (Bitmap img = new Bitmap(Path.Combine(folder, "img_" + page + ".Jpeg")))
                    Assert.Equal(new Size(612, 792), img.Size);
            }
            // No fourth page is written.
            Assert.False(File.Exists(Path.Combine(folder, "img_4.Jpeg")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ZipAndUnzipRoundTrip()
        {
            // The non-ASCII letters check that the text encoding survives the round trip.
            string text = "Pro# 12345678 \u00e9t\u00e9";
            byte[] zipped = Utilities.Zip(text);
            // Zip returns a gzip stream, which starts with the byte 0x1f.
            Assert.Equal(0x1f, zipped[0]);
            Assert.Equal(text, Utilities.Unzip(zipped));
        }

        [Fact]
        public void OrderUpdateComparerSortsByUpdateTime()
        {
            OrderUpdateObj late = new OrderUpdateObj { id = "2", updatetime = new DateTime(2024, 3, 3, 14, 5, 0) };
            OrderUpdateObj early = new OrderUpdateObj { id = "1", updatetime = new DateTime(2024, 3, 3, 9, 0, 0) };
            List<OrderUpdateObj> list = new List<OrderUpdateObj> { late, early };
            // Sorted ascending by updatetime, so the 09:00 entry comes before the 14:05 one.
            list.Sort(new OrderUpdateComparer());
            Assert.Equal(new[] { early, late }, list);
        }

        [Fact]
        public void RouteJsonReadersAndWriters()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "{", "  \"name\": \"Route 7\",", "  \"driver_id\": \"408214\",",
                "  \"dispatch_jobs\": [ { \"destination_name\": \"Dock 3\", \"scheduled_arrival_time_ms\": \"1700000000000\" } ]", "}" });
            CreateRoute route = new CreateRoute();
            string json = route.GetJsonString(file);
            // GetJsonString returns the multi-line file as one line.
            Assert.DoesNotContain("\n", json);

            Route_Apply apply = route.GetRouteApply(json);
            Assert.Equal("Route 7", apply.name);
            Assert.Equal("Dock 3", apply.dispatch_jobs[0].destination_name);
            // Written back with GetRouteApplyString and read again, driver_id survives.
            Assert.Equal("408214", route.GetRouteApply(route.GetRouteApplyString(apply)).driver_id);

            Route_Prove prove = route.GetRouteProve(json);
            // The id is set on the object that was read, and it must survive the write and the
            // second read next to the untouched arrival time.
            prove.dispatch_jobs[0].id = "99";
            Route_Prove back = route.GetRouteProve(route.GetRouteProveString(prove));
            Assert.Equal("99", back.dispatch_jobs[0].id);
            Assert.Equal("1700000000000", back.dispatch_jobs[0].scheduled_arrival_time_ms);
            // A file that does not exist gives null, not an exception.
            Assert.Null(route.GetJsonString(file + ".missing"));
            File.Delete(file);
        }

        private static string[] Sorted(List<string> list)
        {
            string[] array = list.ToArray();
            // An ordinal sort, so the comparison depends neither on culture nor on the order of
            // Detail.
            Array.Sort(array, StringComparer.Ordinal);
            return array;
        }
    }
}
