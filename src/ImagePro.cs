/*
 * Two bitmap helpers built on System.Drawing: one scales an image to fit inside a box while
 * keeping its aspect ratio, the other rotates an image by any angle onto a canvas grown to hold
 * the rotated corners. Both return a new bitmap and leave the input bitmap for the caller to
 * dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace WcfFrimsLibrary
{
    class ImagePro
    {
        public static Bitmap Resize(Bitmap imgOrg, Size size)
        {
            int width = imgOrg.Width;
            int height = imgOrg.Height;
            float scale = 0;

            float tempsx = 0;
            float tempsy = 0;

            tempsx = (float)size.Width / width;
            tempsy = (float)size.Height / height;

            // The smaller ratio wins so both sides fit: a 1200x900 image into 600x400 gives ratios
            // 0.5 and 0.444, so scale 0.444 and a 533x400 result. Images smaller than the box are
            // enlarged.
            if ((tempsy < tempsx)) scale = tempsy; else scale = tempsx;

            int iNewWidth = (int)(width * scale);
            int iNewHeight = (int)(height * scale);

            Bitmap resizedBitmap = new Bitmap(iNewWidth, iNewHeight);

            Graphics g = Graphics.FromImage(resizedBitmap);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(imgOrg, new Rectangle(0, 0, iNewWidth, iNewHeight), 0, 0, width, height, GraphicsUnit.Pixel);

            g.Dispose();

            return resizedBitmap;
        }

        public static Bitmap RotateImg(Bitmap bmp, float angle, Color bkColor)
        {
            int w = bmp.Width;
            int h = bmp.Height;

            PixelFormat pf = PixelFormat.Undefined;
            // A transparent background needs an alpha channel, and Graphics cannot draw on an
            // indexed format, so in both cases the source pixel format is replaced with 32bpp ARGB.
            if (bkColor == Color.Transparent || (bmp.PixelFormat & PixelFormat.Indexed) != 0)
            {
                pf = PixelFormat.Format32bppArgb;
            }
            else
            {
                pf = bmp.PixelFormat;
            }

            Bitmap tempImg = new System.Drawing.Bitmap(w, h, pf);
            Graphics g = Graphics.FromImage(tempImg);
            g.Clear(bkColor);
            g.DrawImageUnscaled(bmp, 0, 0);
            g.Dispose();

            GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            path.AddRectangle(new RectangleF(0f, 0f, w, h));
            Matrix mtrx = new Matrix();
            mtrx.Rotate(angle);
            // GetBounds applies the rotation to the source rectangle and returns the box around
            // the result; at 90 degrees a 400x300 image gives X -300, Y 0, width 300 and height
            // 400.
            RectangleF rct = path.GetBounds(mtrx);

            Bitmap newImg = new System.Drawing.Bitmap(Convert.ToInt32(rct.Width), Convert.ToInt32(rct.Height), pf);
            g = Graphics.FromImage(newImg);
            g.Clear(bkColor);
            // Transforms prepend, so points are rotated first and then shifted by -X, -Y; in the
            // 90-degree case the shift of 300 moves the rotated image from its negative x range
            // back onto the canvas.
            g.TranslateTransform(-rct.X, -rct.Y);
            g.RotateTransform(angle);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            g.DrawImageUnscaled(tempImg, 0, 0);
            g.Dispose();

            tempImg.Dispose();

            return newImg;
        }
    }
}
