/*
 * Reduces a one-byte-per-pixel image to three opaque levels, black, grey and white, by indexing a
 * 256-entry table of finished 32-bit pixels. Initialize must run before Apply because it builds
 * that table.
 */
namespace CameraShow.Effects
{
    public class Posterize : AbstractEffect<byte>
    {
        private static Posterize _instance;
        public static Posterize Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Posterize();
                }
                return _instance;
            }
        }

        private int[] _lut;

        public override void Initialize()
        {
            _lut = new int[256];

            for (int i = 0; i < 256; i++)
            {
                // The bands split the byte range roughly into thirds: 0 to 84 is black, 85 to 170
                // is grey 0x80, and 171 to 255 is white.
                if (i < 85)
                {
                    _lut[i] = unchecked((int)0xFF000000);//Black
                }
                else if (i < 171)
                {
                    _lut[i] = unchecked((int)0xFF808080);//Gray
                }
                else
                {
                    _lut[i] = unchecked((int)0xFFFFFFFF);//White
                }
            }
        }

        public override void Apply(ref int[] dst, byte[] src, int width, int height)
        {
            int wxh = width * height;
            for (int i = 0; i < wxh; i++)
            {
                dst[i] = _lut[src[i]];
            }
        }
    }
}
