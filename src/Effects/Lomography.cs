/*
 * Boosts contrast in the red and green channels of 32-bit pixels through lookup tables, while blue
 * passes through and alpha is set to opaque. Initialize must run before Apply, since the tables
 * are only created there.
 */
namespace CameraShow.Effects
{
    public class Lomography : AbstractEffect<int>
    {
        private static Lomography _instance;
        public static Lomography Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Lomography();
                }
                return _instance;
            }
        }

        private byte[] _lutR;
        private byte[] _lutG;

        /// <summary>
        /// Each entry stretches its value away from the midpoint 127 by a factor of 1.5 before
        /// Clamp, so 200 gives 236.5 and 50 gives 11.5. Red and green use the same factor, so both
        /// tables hold the same values.
        /// </summary>
        public override void Initialize()
        {
            _lutR = new byte[256];
            _lutG = new byte[256];

            const double factorR = 0.50;
            const double factorG = 0.50;

            for (int i = 0; i < 256; i++)
            {
                _lutR[i] = Clamp((i - 127) * (factorR + 1) + 127);
                _lutG[i] = Clamp((i - 127) * (factorG + 1) + 127);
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

                //Colortreatment
                r = _lutR[r];
                g = _lutG[g];

                //Write into map
                dst[i] = unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
            }
        }
    }
}
