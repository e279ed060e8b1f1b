/*
 * Turns 32-bit pixels into a green-only image whose brightness is the inverse of a weighted grey,
 * with red and blue zeroed and alpha opaque.
 */
namespace CameraShow.Effects
{
    public class NightVision : AbstractEffect<int>
    {
        private static NightVision _instance;
        public static NightVision Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NightVision();
                }
                return _instance;
            }
        }

        public override void Apply(ref int[] dst, int[] src, int width, int height)
        {
            int wxh = width * height;
            int pixel;
            byte r, g, b;

            for (int i = 0; i < wxh; i++)
            {
                pixel = src[i];

                r = (byte)((pixel & 0x00FF0000) >> 16);
                g = (byte)((pixel & 0x0000FF00) >> 8);
                b = (byte)(pixel & 0x000000FF);
                // The weights 20, 60 and 10 sum to 90, so white averages only 229. Subtracting
                // from 0xFF then maps white to green 26 and black to 255.
                g = (byte)(0xFF - Clamp(((r * 20) + (g * 60) + (b * 10)) / 100));

                dst[i] = unchecked((int)0xFF000000) | (g << 8);
            }
        }
    }
}
