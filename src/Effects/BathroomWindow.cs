/*
 * Gives a ribbed-glass look by splitting the image into strips a tenth of its width and stretching
 * each strip about twice across itself. Rotate moves the distortion to the other axis.
 */
namespace CameraShow.Effects
{
    public class BathroomWindow : AbstractRotatedEffect<int>
    {
        private static BathroomWindow _instance;
        public static BathroomWindow Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BathroomWindow();
                }
                return _instance;
            }
        }

        public override void Apply(ref int[] dst, int[] src, int width, int height)
        {
            // With width 200 the strips are 20 wide, and x + x%20 - 10 gives 10 for x=20 and 48
            // for x=39. Widths below 10 make blindWidth 0, and the modulo then throws
            // DivideByZeroException.
            int blindWidth = (int)(width * 0.1);

            int i = 0;
            int yx;
            int cy;
            int cx;
            bool rotate = Rotate;

            for (int y = 0; y < height; y++)
            {
                cx = rotate ? y + y % blindWidth - blindWidth / 2 : y;

                for (int x = 0; x < width; x++)
                {
                    cy = rotate ? x : x + x % blindWidth - blindWidth / 2;
                    yx = GetSafePixelPosition(width, height, cy, cx);

                    dst[i] = src[yx];

                    i++;
                }
            }
        }
    }
}
