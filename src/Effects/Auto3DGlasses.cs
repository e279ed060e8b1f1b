/*
 * Gives a one-byte-per-pixel image a red-cyan 3D look. Red is read from a copy scaled up by 15/14
 * around the centre, while green and blue come from the pixel itself. Edges therefore split into
 * red and cyan fringes that widen toward the borders.
 */
namespace CameraShow.Effects
{
    public class Auto3DGlasses : AbstractRotatedEffect<byte>
    {
        private static Auto3DGlasses _instance;
        public static Auto3DGlasses Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Auto3DGlasses();
                }
                return _instance;
            }
        }

        public override void Apply(ref int[] dst, byte[] src, int width, int height)
        {
            int ic = 0;
            int cx;
            int cy;
            byte pxR, pxG, pxB;

            bool rotate = Rotate;

            const double factor = 0.06666666666666667;
            const double factorComp = 1 - factor;

            // Each axis maps x to x*(1-factor) + width/2*factor. For width 300 the offset is 10,
            // so x=0 reads column 10, x=150 reads column 150 and x=299 reads column 289. Rotate
            // moves this mapping from columns to rows.
            double imgWidthFactor = width / 2D * factor;
            double imgHeightFactor = height / 2D * factor;

            for (int y = 0; y < height; y++)
            {
                cy = rotate ? (int)(y * factorComp + imgHeightFactor) : y;

                for (int x = 0; x < width; x++)
                {
                    cx = rotate ? x : (int)(x * factorComp + imgWidthFactor);

                    pxR = src[GetSafePixelPosition(width, height, cx, cy)];
                    pxG = pxB = src[ic];

                    dst[ic] = unchecked((int)0xFF000000) | (pxR << 16) | (pxG << 8) | pxB;

                    ic++;
                }
            }
        }
    }
}
