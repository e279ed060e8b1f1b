/*
 * Copies the frame, then overwrites one half with a mirror image of the other. The Rotate flag
 * picks whether rows or columns are mirrored, to match the viewfinder orientation.
 */
using System;

namespace CameraShow.Effects
{
    public class Mirror : AbstractRotatedEffect<int>
    {
        // Singleton
        private static Mirror _instance;
        public new static Mirror Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Mirror();
                return _instance;
            }
        }

        public override void Apply(ref int[] dst, int[] src, int width, int height)
        {
            int cr, cl;
            bool rotated = this.Rotate;
            // Unrotated, each row's right half is rewritten from the left half, e.g. with width
            // 640, column 320 takes column 319 and 639 takes 0. Rotated, rows from height/2 down
            // take rows from the top.
            int startX = rotated ? 0 : width / 2;
            int startY = rotated ? height / 2 : 0;

            // Copy entire buffer first.
            src.CopyTo(dst, 0);

            for (int y = startY; y < height; y++)
            {
                // cr starts at the first rewritten pixel of the row and advances one pixel per
                // column.
                cr = GetPixelPosition(width, height, startX, y);

                for (int x = startX; x < width; x++)
                {
                    if (rotated)
                        cl = GetPixelPosition(width, height, x, height - y - 1);
                    else
                        cl = GetPixelPosition(width, height, width - x - 1, y);

                    dst[cr] = src[cl];
                    cr++;
                }
            }
        }
    }
}
