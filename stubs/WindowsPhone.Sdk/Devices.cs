// Stand-in for the phone's camera (Microsoft.Devices): a camera serves a picture file given to the
// phone. Preview 640x480 (the picture scaled to it); captures are JPEGs of the picture at Resolution.
// Events come from other threads, as a device's do; after Dispose its calls throw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace Microsoft.Devices
{
    public enum CameraType { Primary = 0, FrontFacing = 1 }
    public enum FlashMode { On = 1, Off = 2, Auto = 3, RedEyeReduction = 4 }

    public class CameraOperationCompletedEventArgs : EventArgs
    {
        public CameraOperationCompletedEventArgs(bool succeeded, Exception exception) { Succeeded = succeeded; Exception = exception; }
        public bool Succeeded { get; private set; }
        public Exception Exception { get; private set; }
    }

    public sealed class ContentReadyEventArgs : EventArgs
    {
        internal ContentReadyEventArgs(Stream stream) { ImageStream = stream; }
        public Stream ImageStream { get; private set; }
    }

    /// <summary>The hardware shutter key; the phone raises these from its shutter gestures.</summary>
    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyHalfPressed;
        public static event EventHandler ShutterKeyPressed;
        public static event EventHandler ShutterKeyReleased;

        internal static void Raise(string how)
        {
            var handler = how == "half" ? ShutterKeyHalfPressed : how == "full" ? ShutterKeyPressed : ShutterKeyReleased;
            if (handler != null) handler(null, EventArgs.Empty);
        }
    }

    public static class CameraVideoBrushExtensions
    {
        public static void SetSource(this VideoBrush brush, Camera camera)
        {
            brush.Source = camera;
            camera.Start();
        }
    }

    public abstract class Camera : IDisposable
    {
        /// <summary>Picture files of the phone's cameras; null where it has none.</summary>
        internal static readonly Dictionary<CameraType, string> Pictures = new Dictionary<CameraType, string>();
        /// <summary>The camera last made, which the phone's screen shows.</summary>
        internal static PhotoCamera Latest;

        private Size _resolution = new Size(640, 480);
        protected SKBitmap Picture;
        internal bool Disposed;

        public static bool IsCameraTypeSupported(CameraType type)
        {
            string picture;
            return Pictures.TryGetValue(type, out picture) && picture != null;
        }

        protected Camera(CameraType type)
        {
            if (!IsCameraTypeSupported(type)) throw new InvalidOperationException("The phone has no " + type + " camera.");
            CameraType = type;
        }

        public event EventHandler<CameraOperationCompletedEventArgs> Initialized;

        public CameraType CameraType { get; private set; }
        /// <summary>
        /// Orientation is fixed at 0 in this stub; on a device it gives the rotation the viewfinder
        /// needs to line up with the camera sensor, which depends on the phone.
        /// </summary>
        public double Orientation { get { Check(); return 0; } }
        /// <summary>
        /// PreviewResolution and AvailableResolutions are fixed in this stub, whereas a device's
        /// PhotoCamera reports the sizes its hardware offers.
        /// </summary>
        public Size PreviewResolution { get { Check(); return new Size(640, 480); } }

        public IEnumerable<Size> AvailableResolutions
        {
            get { Check(); return new[] { new Size(640, 480), new Size(1280, 720), new Size(1280, 960), new Size(2048, 1536) }; }
        }

        public Size Resolution
        {
            get { Check(); return _resolution; }
            set { Check(); _resolution = value; }
        }

        /// <summary>
        /// Dispose here only marks the camera so that later calls throw; a device's PhotoCamera
        /// also releases the camera hardware.
        /// </summary>
        public void Dispose() { Disposed = true; }

        protected void Check()
        {
            if (Disposed) throw new ObjectDisposedException(GetType().Name);
        }

        /// <summary>Reads the picture on another thread and raises Initialized there.</summary>
        internal void Start()
        {
            new Thread(() =>
            {
                Exception error = null;
                try { Picture = SKBitmap.Decode(Pictures[CameraType]); }
                catch (Exception e) { error = e; }
                if (Picture == null && error == null) error = new IOException("The picture could not be read: " + Pictures[CameraType]);
                Thread.Sleep(50);
                if (!Disposed && Initialized != null) Initialized(this, new CameraOperationCompletedEventArgs(error == null, error));
            }) { IsBackground = true }.Start();
        }
    }

    public sealed class PhotoCamera : Camera
    {
        private int[] _preview;
        private int _capturing;

        public PhotoCamera() : this(CameraType.Primary) { }

        public PhotoCamera(CameraType type) : base(type)
        {
            FlashMode = FlashMode.Off;
            Latest = this;
        }

        public FlashMode FlashMode { get; set; }
        internal bool Focusing { get; private set; }

        public event EventHandler CaptureStarted;
        public event EventHandler<CameraOperationCompletedEventArgs> CaptureCompleted;
        public event EventHandler<ContentReadyEventArgs> CaptureThumbnailAvailable;
        public event EventHandler<ContentReadyEventArgs> CaptureImageAvailable;

        /// <summary>
        /// Focus only sets a flag here, and this stub has no AutoFocusCompleted event, unlike the
        /// device's PhotoCamera, which raises AutoFocusCompleted when focusing ends.
        /// </summary>
        public void Focus() { Check(); Focusing = true; }

        public void CancelFocus() { Check(); Focusing = false; }

        public void GetPreviewBufferArgb32(int[] pixelData)
        {
            Preview().CopyTo(pixelData, 0);
        }

        /// <summary>The luminance plane: Y = (77 R + 150 G + 29 B + 128) / 256.</summary>
        public void GetPreviewBufferY(byte[] pixelData)
        {
            var preview = Preview();
            for (int i = 0; i < preview.Length; i++)
            {
                int px = preview[i];
                pixelData[i] = (byte)((((px >> 16) & 0xFF) * 77 + ((px >> 8) & 0xFF) * 150 + (px & 0xFF) * 29 + 128) >> 8);
            }
        }

        /// <summary>Raises CaptureStarted, the thumbnail, the image and CaptureCompleted on another thread.</summary>
        public void CaptureImage()
        {
            Check();
            if (Picture == null) throw new InvalidOperationException("The camera is not initialized.");
            if (Interlocked.Exchange(ref _capturing, 1) == 1) throw new InvalidOperationException("A capture is already in progress.");
            new Thread(() =>
            {
                try
                {
                    if (CaptureStarted != null) CaptureStarted(this, EventArgs.Empty);
                    if (CaptureThumbnailAvailable != null) CaptureThumbnailAvailable(this, new ContentReadyEventArgs(Jpeg(160, 120)));
                    if (CaptureImageAvailable != null) CaptureImageAvailable(this, new ContentReadyEventArgs(Jpeg((int)Resolution.Width, (int)Resolution.Height)));
                    if (CaptureCompleted != null) CaptureCompleted(this, new CameraOperationCompletedEventArgs(true, null));
                }
                finally { _capturing = 0; }
            }) { IsBackground = true }.Start();
        }

        private Stream Jpeg(int width, int height)
        {
            var stream = new MemoryStream();
            using (var scaled = Skia.Scale(Picture, width, height))
                scaled.Encode(stream, SKEncodedImageFormat.Jpeg, 95);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        private int[] Preview()
        {
            Check();
            if (Picture == null) throw new InvalidOperationException("The camera is not initialized.");
            if (_preview == null) _preview = WriteableBitmap.FromSkia(Picture, 640, 480).Pixels;
            return _preview;
        }
    }
}
