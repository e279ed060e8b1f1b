/*
 * Tints a one-byte-per-pixel image sepia through three 256-entry tables that map each input value
 * straight to red, green and blue. Initialize must run before Apply because it builds the tables.
 */
using System;

namespace CameraShow.Effects
{
    public class Sepia : AbstractEffect<byte>
    {
        private static Sepia _instance;
        public static Sepia Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Sepia();
                }
                return _instance;
            }
        }

        private byte[] _lutR;
        private byte[] _lutG;
        private byte[] _lutB;

        public override void Initialize()
        {
            _lutR = new byte[256];
            _lutG = new byte[256];
            _lutB = new byte[256];

            const double factor = 0.5;

            for (int i = 0; i < 256; i++)
            {
                // Contrast is first stretched by 1.5 around 127, then each channel gets its own
                // gamma and a 1.1 gain. Mid grey 127 becomes about 157, 140 and 117 before Clamp,
                // with red above blue, which gives the warm tone.
                double pxD = ((Clamp((i - 127) * (factor + 1) + 127)) / 255.0);

                _lutR[i] = Clamp(255.0 * Math.Pow(pxD, 0.833) * 1.1);//<<16
                _lutG[i] = Clamp(255.0 * Math.Pow(pxD, 1.0) * 1.1);//<<8
                _lutB[i] = Clamp(255.0 * Math.Pow(pxD, 1.25) * 1.1);
            }
        }

        public override void Apply(ref int[] dst, byte[] src, int width, int height)
        {
            int wxh = width * height;
            byte r, g, b, px;

            for (int i = 0; i < wxh; i++)
            {
                px = src[i];

                r = _lutR[px];
                g = _lutG[px];
                b = _lutB[px];

                dst[i] = unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
            }
        }
    }
}
