// Replacement for TGASharpLib, which no registry here serves: a Bitmap becomes an uncompressed
// 32-bit TGA (BGRA, top-left origin, 8 alpha bits).
using System.Drawing;
using System.IO;

namespace TGASharpLib
{
    public class TGA
    {
        private readonly byte[] bytes;

        private TGA(byte[] bytes)
        {
            this.bytes = bytes;
        }

        /// <summary>
        /// Every bitmap becomes 32-bit BGRA in this stub, while TGASharpLib keeps a 24-bit source
        /// at 24 bits per pixel.
        /// </summary>
        public static explicit operator TGA(Bitmap bmp)
        {
            byte[] data = new byte[18 + bmp.Width * bmp.Height * 4];
            data[2] = 2;
            data[12] = (byte)bmp.Width;
            data[13] = (byte)(bmp.Width >> 8);
            data[14] = (byte)bmp.Height;
            data[15] = (byte)(bmp.Height >> 8);
            data[16] = 32;
            data[17] = 0x28;
            int i = 18;
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    Color c = bmp.GetPixel(x, y);
                    data[i++] = c.B;
                    data[i++] = c.G;
                    data[i++] = c.R;
                    data[i++] = c.A;
                }
            }
            return new TGA(data);
        }

        public void Save(string path)
        {
            File.WriteAllBytes(path, bytes);
        }
    }
}
