/*
 * Adds a Rotate flag, false by default, that the page sets whenever the viewfinder turns to
 * portrait.
 */
using CameraShow.Effects;

namespace CameraShow.Effects
{
    public abstract class AbstractRotatedEffect<T> : AbstractEffect<T> where T : struct
    {
        protected AbstractRotatedEffect() : base()
        {
            this.Rotate = false;
        }

        public bool Rotate { get; set; }
    }
}
