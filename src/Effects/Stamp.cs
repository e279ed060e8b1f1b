/*
 * Thresholds a one-byte-per-pixel image at 128: values 0 to 127 become opaque black, and 128 to
 * 255 become opaque white, which is -1 as an int (0xFFFFFFFF).
 */
namespace CameraShow.Effects
{
    public class Stamp : AbstractEffect<byte>
    {
        private static Stamp _instance;
        public static Stamp Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Stamp();
                }
                return _instance;
            }
        }


        public override void Apply(ref int[] dst, byte[] src, int width, int height)
        {
            int wxh = width * height;
            int black = unchecked((int)0xFF000000);
            int white = -1;

            for (int i = 0; i < wxh; i++)
            {
                dst[i] = (src[i] < 128) ? black : white;
            }
        }
    }
}
