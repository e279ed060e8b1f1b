/*
 * Base for pixel effects: Apply writes ARGB ints into dst from a T-typed source of width*height
 * pixels. The constructor calls the virtual Initialize, so a subclass override runs before that
 * subclass's own constructor body.
 */
namespace CameraShow.Effects
{
    public class AbstractEffect<T> where T : struct
    {
        private static AbstractEffect<T> _instance;
        /// <summary>
        /// Lazily created base instance whose Apply does nothing; subclasses hide this with their
        /// own Instance.
        /// </summary>
        public static AbstractEffect<T> Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AbstractEffect<T>();
                return _instance;
            }
        }

        protected AbstractEffect()
        {
            Initialize();
        }

        public virtual void Initialize()
        {
        }

        public virtual void Apply(ref int[] dst, T[] src, int width, int height)
        {
        }

        protected byte Clamp(int value)
        {
            // Limits to 0..255 before the cast, e.g. 300 gives 255 and -5 gives 0; the double
            // overload truncates fractions.
            return (byte)((value > 255) ? 255 : ((value < 0) ? 0 : value));
        }

        protected byte Clamp(double value)
        {
            return (byte)((value > 255) ? 255 : ((value < 0) ? 0 : value));
        }

        protected int GetPixelPosition(int width, int height, int x, int y)
        {
            return y * width + x;
        }

        /// <summary>
        /// Positions outside the image are clamped to the nearest edge, e.g. with width 640, x=-3
        /// reads column 0 and x=700 reads column 639.
        /// </summary>
        protected int GetSafePixelPosition(int width, int height, int x, int y)
        {
            // Clamp position to the image bounds
            x = (x < 0) ? 0 : ((x >= width) ? width - 1 : x);
            y = (y < 0) ? 0 : ((y >= height) ? height - 1 : y);

            return y * width + x;
        }
    }
}
