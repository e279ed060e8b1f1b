/*
 * Inverts each 32-bit pixel by XOR with 0xFFFFFF, which flips the red, green and blue bytes and
 * keeps alpha, so 0xFF102030 becomes 0xFFEFDFCF.
 */
namespace CameraShow.Effects
{
    public class Invert : AbstractEffect<int>
    {
        private static Invert _instance;
        public static Invert Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Invert();
                }
                return _instance;
            }
        }

        public override void Apply(ref int[] dst, int[] src, int width, int height)
        {
            int wxh = width * height;
            for (int i = 0; i < wxh; i++)
            {
                dst[i] = src[i] ^ 0xFFFFFF;
            }
        }
    }
}
