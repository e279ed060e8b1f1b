/*
 * Raises the colour saturation of 32-bit pixels with a 3x3 matrix in which each channel becomes
 * 1.5 times itself minus a quarter of each other channel, and alpha is set opaque. Each row sums
 * to 1, so greys stay unchanged.
 */
namespace CameraShow.Effects
{
    public class Velvia : AbstractEffect<int>
    {
        private static Velvia _instance;
        public static Velvia Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Velvia();
                }
                return _instance;
            }
        }

        public override void Apply(ref int[] dst, int[] src, int width, int height)
        {
            int wxh = width * height;
            int pixel;
            byte r, g, b;

            double aRR = 1.5, aRG = -0.25, aRB = -0.25;
            double aGR = -0.25, aGG = 1.5, aGB = -0.25;
            double aBR = -0.25, aBG = -0.25, aBB = 1.5;

            for (int i = 0; i < wxh; i++)
            {
                pixel = src[i];

                r = (byte)((pixel & 0x00FF0000) >> 16);
                g = (byte)((pixel & 0x0000FF00) >> 8);
                b = (byte)(pixel & 0x000000FF);

                // For (200, 100, 100) the rows give 250, 75, 75. vr and vg are kept separate
                // because r and g are still read by the later rows, while b is computed last and
                // may be overwritten.
                byte vr = Clamp(aRR * r + aRG * g + aRB * b);
                byte vg = Clamp(aGR * r + aGG * g + aGB * b);
                b = Clamp(aBR * r + aBG * g + aBB * b);

                dst[i] = unchecked((int)0xFF000000) | (vr << 16) | (vg << 8) | b;
            }
        }
    }
}
