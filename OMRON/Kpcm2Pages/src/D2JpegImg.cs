using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace OMRON
{
    /// <summary>
    /// D2 の背景画像（640×480 の JPEG）の作成と、プレビュー用のビットマップデータへの展開
    /// </summary>
    public static class D2JpegImg
    {
        /// <summary>D2 の画面の幅</summary>
        public const int Width = 640;
        /// <summary>D2 の画面の高さ</summary>
        public const int Height = 480;

        /// <summary>
        /// 画像を D2 の画面の大きさに合わせた JPEG にする
        /// </summary>
        public static MemoryStream CreateImage(Image src)
        {
            MemoryStream stream = new MemoryStream();
            using (Bitmap bmp = new Bitmap(Width, Height, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(src, 0, 0, Width, Height);
                }
                bmp.Save(stream, ImageFormat.Jpeg);
            }
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// D2 の画像（JPEG）を 640×480、1 画素 4 バイト（1 行 2560 バイト）のデータに展開する。
        /// data には Marshal.AllocHGlobal で確保した領域を返す（解放は呼び出し側）。
        /// </summary>
        /// <returns>0:正常 -1:画像がない・読めない</returns>
        public static int GetBitmapData(Stream stream, ref IntPtr data)
        {
            data = IntPtr.Zero;
            if (stream == null)
            {
                return -1;
            }
            try
            {
                stream.Position = 0;
                using (Image img = Image.FromStream(stream))
                using (Bitmap bmp = new Bitmap(Width, Height, PixelFormat.Format32bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.DrawImage(img, 0, 0, Width, Height);
                    }
                    BitmapData bits = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
                    int size = Width * 4 * Height;
                    byte[] buf = new byte[size];
                    for (int y = 0; y < Height; y++)
                    {
                        Marshal.Copy(new IntPtr(bits.Scan0.ToInt64() + (long)y * bits.Stride), buf, y * Width * 4, Width * 4);
                    }
                    bmp.UnlockBits(bits);
                    data = Marshal.AllocHGlobal(size);
                    Marshal.Copy(buf, 0, data, size);
                }
                return 0;
            }
            catch (ArgumentException)
            {
                return -1;
            }
        }
    }
}
