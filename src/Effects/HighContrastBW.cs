/*
 * Turns each pixel into opaque gray from the mean of its red and green channels, ignoring blue.
 * The value then passes through a 256-entry contrast table built once in Initialize.
 */
namespace CameraShow.Effects
{
    public class HighContrastBW : AbstractEffect<int>
    {
        // Singleton
        private static HighContrastBW _instance;
        public new static HighContrastBW Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new HighContrastBW();
                return _instance;
            }
        }

        private byte[] _lut;

        public override void Initialize()
        {
            _lut = new byte[256];

            // (c - 0.5) * (cf + 1) + 0.5;
            double contrast = 0.75;

            // Stretches values around 127 by 1.75, e.g. 200 gives 254.75, stored as 254, while 50
            // gives -7.75, clamped to 0.
            for (int i = 0; i < 256; i++)
                _lut[i] = Clamp(((i - 127.0) * (contrast + 1.0)) + 127.0);
        }

        public override void Apply(ref int[] dst, int[] src, int width, int height)
        {
            int len = width * height;
            int px;
            byte r, g, avg;
            for (int i = 0; i < len; i++)
            {
                px = src[i];
                r = (byte)(px >> 16);
                g = (byte)(px >> 8);

                // Averaging by shift keeps the index within 0..255 for any two byte channels.
                avg = _lut[(r + g) >> 1];
                dst[i] = unchecked ((int)0xff000000) | (avg << 16) | (avg << 8) | avg;
            }
        }
    }
}
