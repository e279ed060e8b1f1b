using System;
using System.Windows;

namespace CameraShow
{
    public static class Utils
    {
        /// <summary>
        /// Scales src into dst using nearest-neighbour sampling.
        /// </summary>
        public static void Transfer<T>(ref T[] dst, int dstWidth, int dstHeight, T[] src, int srcWidth, int srcHeight, bool rotate)
        {
            // Source step per destination pixel; scaling 640 to 320 gives a step of 2.0, so every
            // second source pixel is taken.
            double wr = (double)srcWidth / (double)dstWidth;
            double hr = (double)srcHeight / (double)dstHeight;

            double ix, iy;
            iy = 0;
            int dstPos, srcPos;
            dstPos = 0;

            for (int y = 0; y < dstHeight; y++)
            {
                ix = 0;

                for (int x = 0; x < dstWidth; x++)
                {
                    dst[dstPos] = src[(int)iy * srcWidth + (int)ix];
                    ix += wr;

                    dstPos++;
                }

                iy += hr;
            }
        }

        public static byte[] GetYChannel(int[] pixels)
        {
            int length = pixels.Length;
            byte[] gray = new byte[length];

            for (int i = 0; i < length; i++)
            {
                // credits to http://msdn.microsoft.com/en-us/library/hh829858(v=vs.92).aspx
                // Y: 0.299 * R + 0.587 * G + 0.114 * B
                // 76.89843203 — (0.299 * 256.0)
                // 149.7416064 — (0.587 * 256.0)
                //  29.1983616 — (0.114 * 256.0)
                // (76.89843203 * R) + (149.7416064 * G) + (29.1983616 * B) = 256.0 * Y
                // Since this algorithm works exclusively with 256 sized integer arithmetic, a further optimization can be made to account for the multiplication and division by 256.0,
                // yielding the following computation in which color component values are all represented as integers ranging from 0 to 255:
                //  (R * 77 + G * 150 + B * 29 + 128) / 256 = (0.299 * R + 0.587 * G + 0.114 * B)

                int px = pixels[i];

                // The casts keep only the low 8 bits, which picks out each channel and drops
                // alpha.
                byte r = (byte)(px >> 16);
                byte g = (byte)(px >> 8);
                byte b = (byte)(px);

                // If color convert
                if (r != g || g != b)
                    gray[i] = (byte)((19 * r + 38 * g + 7 * b + 32) >> 6);
                else
                    gray[i] = (byte)(r);
            }

            return gray;
        }

        public static void Swap<T>(ref T v1, ref T v2)
        {
            var copy = v1;
            v1 = v2;
            v2 = copy;
        }

        public static string FormatExceptionMessage(Exception exception)
        {
            string encodedVersion = string.Empty;
            encodedVersion = string.Format("[v{0}]", WP7.Cydemex.Utils.Client.GetVersion());

            string message = string.Format("{0} {1}", encodedVersion, exception.Message);

            return message;
        }
    }
}
