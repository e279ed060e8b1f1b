/*
 * Shows a live camera preview with the chosen effect applied, and captures photos with that
 * effect. OnNavigatedTo picks an effect singleton and calls InstallCamera, which builds a
 * PhotoCamera in Global.Camera. Its Initialized event picks a resolution and starts a worker
 * thread. The worker reads preview buffers, runs the effect and hands each frame to the UI thread,
 * paced by the static _pauseFramesEvent. A capture stops the worker, decodes the JPEG, applies the
 * effect again on the UI thread and re-encodes it. It optionally saves the result to the camera
 * roll and keeps a copy in Global.LastPicture, then opens the preview page or restarts the
 * preview.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Devices;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using CameraShow.Effects;


namespace CameraShow
{
    public partial class CameraEffectPage : PhoneApplicationPage
    {
        /// <summary>
        /// Worker running GetIntFrames or GetByteFrames; StartThread replaces it with a new Thread
        /// each time the preview restarts.
        /// </summary>
        private Thread _getFramesThread;
        /// <summary>
        /// Loop condition polled by the frame worker on each pass; clearing it makes the worker
        /// leave its loop after the current frame.
        /// </summary>
        private bool _getFrames;
        /// <summary>
        /// Held as object because effects derive either from AbstractEffect&lt;int&gt; (ARGB input)
        /// or AbstractEffect&lt;byte&gt; (luma input), and the type checks on it choose both the
        /// frame loop and the capture path.
        /// </summary>
        private object _effectInstance;

        /// <summary>
        /// Created on the UI thread each time a frame loop starts; frames are copied into its
        /// Pixels, so it must hold at least as many pixels as the camera preview buffer.
        /// </summary>
        private WriteableBitmap _viewFinderBitmap;
        private Size _previewSize;
        /// <summary>
        /// Static handshake between the worker and the UI thread: reset just before a frame is
        /// queued for drawing, set once it has been drawn, so the worker never rewrites temp while
        /// the UI thread copies it. StopThread also sets it to free a waiting worker.
        /// </summary>
        private static ManualResetEvent _pauseFramesEvent = new ManualResetEvent(false);
        private MediaLibrary _library;

        private DateTime _captureDateTime;
        /// <summary>
        /// True from CaptureStarted until CaptureCompleted; StartThread refuses to start a preview
        /// loop while it is set.
        /// </summary>
        private bool _capturing;

        // Constructor
        public CameraEffectPage()
        {
            InitializeComponent();
            // Runs the orientation handler once so the viewfinder angle and the effect's Rotate
            // flag match the starting orientation before any frame is drawn.
            PhoneApplicationPage_OrientationChanged(this, new OrientationChangedEventArgs(Orientation));

            // Size of the viewfinder bitmap; each preview frame is copied into it whole.
            _previewSize = new Size(640, 480);
            _capturing = false;
        }

        // Event Handlers
        #region Event Handlers
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // The worker is stopped before Rotate changes so no frame is processed with a
            // half-applied setting; it is restarted at the end.
            StopThread();

            double angleValue = 0;

            switch (e.Orientation)
            {
                case PageOrientation.Portrait:
                case PageOrientation.PortraitUp:
                case PageOrientation.PortraitDown:
                    // Portrait turns the viewfinder 90 degrees, which also sets Rotate on rotated
                    // effects and makes captured photos rotate clockwise before encoding.
                    angleValue = 90;
                    break;

                case PageOrientation.Landscape:
                case PageOrientation.LandscapeLeft:
                case PageOrientation.LandscapeRight:
                default:
                    angleValue = 0;
                    break;
            }

            // ApplyEffectOnStreamAndEncode reads this angle later to decide whether to rotate the
            // captured photo.
            ViewFinderTransform.Angle = angleValue;

            if (_effectInstance != null)
            {
                // AbstractRotatedEffect<int> and AbstractRotatedEffect<byte> are unrelated closed
                // types, so each needs its own check; an effect with neither base ignores
                // orientation.
                if (_effectInstance is AbstractRotatedEffect<int>)
                    ((AbstractRotatedEffect<int>)_effectInstance).Rotate = (angleValue != 0);

                if (_effectInstance is AbstractRotatedEffect<byte>)
                    ((AbstractRotatedEffect<byte>)_effectInstance).Rotate = (angleValue != 0);
            }

            StartThread();
        }


        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Back is cancelled and replaced by a forward navigation to the main page, since
            // OnNavigatedTo removes the back entry.
            e.Cancel = true;
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                // Errors from removing the back entry are ignored so camera setup still runs.
                NavigationService.RemoveBackEntry();
            }
            catch { }

            // Effects are singletons, so settings such as Rotate persist across visits; an
            // unmapped option yields null, which starts no frame loop and leaves captured photos
            // unchanged.
            _effectInstance = GetEffectFromEffectOption(Global.CurrentEffect);
            _library = new MediaLibrary();
            
            // Added on every arrival and removed in OnNavigatingFrom, so the handlers don't pile
            // up across visits.
            Microsoft.Devices.CameraButtons.ShutterKeyPressed += new EventHandler(CameraButtons_ShutterKeyPressed);
            Microsoft.Devices.CameraButtons.ShutterKeyHalfPressed += new EventHandler(CameraButtons_ShutterKeyHalfPressed);
            Microsoft.Devices.CameraButtons.ShutterKeyReleased += new EventHandler(CameraButtons_ShutterKeyReleased);

            if (Camera.IsCameraTypeSupported(CameraType.Primary) == true || Camera.IsCameraTypeSupported(CameraType.FrontFacing) == true)
            {
                InstallCamera();
            }
            else
            {
                // The message box is queued on the dispatcher rather than shown inside
                // OnNavigatedTo.
                Dispatcher.BeginInvoke(delegate
                {
                    MessageBox.Show("你的 Windows 手机没有照片相机. 很抱歉, 这个软件将无法正常工作.                                                 ", "Camera Show", MessageBoxButton.OK);
                });
            }
        }

        #region Cleanup
        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // Removing with a freshly created delegate works because delegate equality compares
            // target and method.
            Microsoft.Devices.CameraButtons.ShutterKeyPressed -= new EventHandler(CameraButtons_ShutterKeyPressed);
            Microsoft.Devices.CameraButtons.ShutterKeyHalfPressed -= new EventHandler(CameraButtons_ShutterKeyHalfPressed);
            Microsoft.Devices.CameraButtons.ShutterKeyReleased -= new EventHandler(CameraButtons_ShutterKeyReleased);

            _getFrames = false;
            // The worker must be stopped before _viewFinderBitmap is dropped below, or a queued
            // render would copy into a null bitmap.
            StopThread();

            // Unhooking Initialized stops a camera that finishes initializing after leaving from
            // starting a frame loop on this page.
            if (Global.Camera != null)
                Global.Camera.Initialized -= new EventHandler<CameraOperationCompletedEventArgs>(Camera_Initialized);

            _viewFinderBitmap = null;

            // Forces collection right after releasing the viewfinder bitmap so its pixel memory is
            // freed before the next page loads.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        #endregion

        /// <summary>
        /// Maps the chosen option to its shared effect instance; the result is typed object because
        /// the effects have no common non-generic base.
        /// </summary>
        private object GetEffectFromEffectOption(EffectOption option)
        {
            switch (option)
            {
                case EffectOption.HighContrastBW:
                    return HighContrastBW.Instance;

                case EffectOption.Mirror:
                    return Mirror.Instance;

                case EffectOption.BathroomWindow:
                    return BathroomWindow.Instance;

                case EffectOption.Sepia:
                    return Sepia.Instance;

                case EffectOption.Auto3D:
                    return Auto3DGlasses.Instance;

                case EffectOption.Stamp:
                    return Stamp.Instance;

                case EffectOption.Posterize:
                    return Posterize.Instance;

                case EffectOption.Lomography:
                    return Lomography.Instance;

                case EffectOption.Velvia:
                    return Velvia.Instance;

                case EffectOption.Invert:
                    return Invert.Instance;

                case EffectOption.NightVision:
                    return NightVision.Instance;
            }

            return null;
        }


        private void CameraButtons_ShutterKeyReleased(object sender, EventArgs e)
        {
            // Cancel focusing when the hardware shutter button is released.
            try
            {
                // Global.Camera is assigned in InstallCamera before initialization finishes, so
                // both checks are needed; exceptions from the camera are swallowed.
                if (Global.Camera != null && Global.IsCameraInitialized)
                    Global.Camera.CancelFocus();
            }
            catch { }
        }

        private void CameraButtons_ShutterKeyHalfPressed(object sender, EventArgs e)
        {
            // Focus as soon as the hardware shutter button is half pressed.
            try
            {
                if (Global.Camera != null && Global.IsCameraInitialized)
                    Global.Camera.Focus();
            }
            catch { }
        }

        private void CameraButtons_ShutterKeyPressed(object sender, EventArgs e)
        {
            // Capture the image immediately.
            try
            {
                if (Global.Camera != null && Global.IsCameraInitialized)
                    Global.Camera.CaptureImage();
            }
            catch { }
        }

        private void Camera_Initialized(object sender, CameraOperationCompletedEventArgs e)
        {
            // On failure the camera is left uninitialized and no frame loop starts.
            if (e.Succeeded == true)
            {
                try
                {
                    // Picks the smallest exactly 4:3 resolution that is at least 640x480. With
                    // 640x480, 1280x720 and 1280x960 available, 640x480 qualifies first and
                    // 1280x960 is then not smaller than it, so 640x480 wins; 1280x720 fails the
                    // ratio test.
                    double ratio = 4.0 / 3.0;
                    Size resolution = new Size(640, 480);
                    Size target = new Size(Double.MaxValue, Double.MaxValue);

                    foreach (var size in Global.Camera.AvailableResolutions)
                    {
                        if (size.Width < target.Width && size.Height < target.Height &&
                            size.Width >= resolution.Width && size.Height >= resolution.Height)
                            if (size.Width / size.Height == ratio)
                                target = size;
                    }

                    // If nothing qualified, target is still MaxValue and the camera keeps its
                    // default resolution.
                    if (target.Width < Double.MaxValue)
                        Global.Camera.Resolution = target;

                    // Restores the flash mode the user last chose, kept in Global so it survives
                    // reinstalls.
                    Global.Camera.FlashMode = Global.LastFlashModeAccessed;
                }
                catch { }

                // Set even when resolution or flash setup threw, so the preview and the shutter
                // handlers still work.
                Global.IsCameraInitialized = true;
                StartThread();
            }
            else
            {
                if (e.Exception != null)
                    AnalyticsHelper.Instance.Track("Bug", "CameraEffectPage.Camera_Initialized", Utils.FormatExceptionMessage(e.Exception));
            }
        }


        private void Camera_CaptureStarted(object sender, EventArgs e)
        {
            // The flag is set before StopThread so an orientation change during capture cannot
            // restart the preview loop.
            _capturing = true;
            _captureDateTime = DateTime.Now;

            StopThread();
        }

        private void Camera_CaptureCompleted(object sender, CameraOperationCompletedEventArgs e)
        {
            // Cleared before StartThread is queued below, since StartThread refuses to run while
            // capturing.
            _capturing = false;

            // A failed capture has no new picture to show, so the preview restarts instead.
            Dispatcher.BeginInvoke(delegate
            {
                if (e.Succeeded)
                    NavigationService.Navigate(new Uri("/PreviewPage.xaml", UriKind.Relative));
                else
                    StartThread();
            });

            // Tracked whether or not the capture succeeded.
            AnalyticsHelper.Instance.Track("IO", "Capture");
        }

        private void Camera_CaptureThumbnailAvailable(object sender, ContentReadyEventArgs e)
        {
            // Nothing..
        }

        private void Camera_CaptureImageAvailable(object sender, ContentReadyEventArgs e)
        {
            // Create the file name we'll save the image as.
            string cameraRollFileName = String.Format("{0}.jpg", "CameraShow");
            // The name carries the capture time to the second in yyyy-MM-dd_HH-mm-ss form, so two
            // captures in the same second share a name.
            string effectFileName = String.Format("{0}{1:yyyy-MM-dd_HH-mm-ss}.jpg", "CameraShow", DateTime.Now);

            try
            {
                // Save High-Quality picture to camera roll
                using (var compressedPictureStream = ApplyEffectOnStreamAndEncode(e.ImageStream))
                {
                    // Saving needs auto-save enabled and a full licence; LastPictureSaved records
                    // whether this shot was saved.
                    if (Global.AutoSaveToCameraRoll == true && Global.IsTrial == false)
                    {
                        // Save the image to the camera roll.
                        _library.SavePictureToCameraRoll(effectFileName, compressedPictureStream);
                        // Rewinds so the copy loop below reads the JPEG from its first byte,
                        // whatever position saving left.
                        compressedPictureStream.Seek(0, SeekOrigin.Begin);

                        Global.LastPictureSaved = true;

                        AnalyticsHelper.Instance.Track("IO", "Save Photo");
                    }
                    else
                    {
                        Global.LastPictureSaved = false;
                    }

                    // Create a new stream.
                    MemoryStream newStream = new MemoryStream();

                    // Copy the stream
                    byte[] buffer = new byte[4096];
                    // The JPEG is copied into a separate stream because compressedPictureStream is
                    // disposed when the using block ends, while Global.LastPicture must outlive
                    // it.
                    int bytesRead = -1;
                    while ((bytesRead = compressedPictureStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        newStream.Write(buffer, 0, bytesRead);
                    }
                    // Rewound so the next reader of Global.LastPicture starts at the beginning.
                    newStream.Seek(0, SeekOrigin.Begin);

                    // The previous picture's stream is released before being replaced; errors
                    // while closing it are ignored.
                    if (Global.LastPicture != null)
                    {
                        // Clean-up
                        try
                        {
                            Global.LastPicture.Close();
                            Global.LastPicture.Dispose();
                        }
                        catch { }
                    }

                    // Save last pic stream, so that it can be accessed from other screens. 
                    Global.LastPicture = newStream;
                }
            }
            catch (Exception exception)
            {
                // Any failure in effect, save or copy is shown on the UI thread and tracked, and
                // the previous Global.LastPicture stays in place.
                Dispatcher.BeginInvoke(delegate
                {
                    MessageBox.Show(exception.Message);
                });

                AnalyticsHelper.Instance.Track("Bug", "Capture", Utils.FormatExceptionMessage(exception));
            }
            finally
            {
                // Close image stream
                e.ImageStream.Close();
            }
        }

        /// <summary>
        /// Decoding, effect and rotation run on the UI thread while the caller blocks on
        /// resetEvent, so this must be called off the UI thread or it never returns. The returned
        /// JPEG stream is positioned at 0 and owned by the caller.
        /// </summary>
        private Stream ApplyEffectOnStreamAndEncode(Stream inputStream)
        {
            inputStream.Seek(0, SeekOrigin.Begin);

            WriteableBitmap bitmap = null;
            ManualResetEvent resetEvent = new ManualResetEvent(false);
            Dispatcher.BeginInvoke(delegate
            {
                bitmap = PictureDecoder.DecodeJpeg(inputStream);
                inputStream.Seek(0, SeekOrigin.Begin); // We'll reuse the stream later when we save it.
                if (_effectInstance is AbstractEffect<int>)
                {
                    // src is the bitmap's own pixel array and copy is a snapshot of it, so the
                    // effect reads unchanged input while writing results straight into the bitmap.
                    var src = bitmap.Pixels;
                    var copy = (int[])src.Clone();

                    ((AbstractEffect<int>)_effectInstance).Apply(ref src, copy, bitmap.PixelWidth, bitmap.PixelHeight);

                    copy = null;
                }
                else if (_effectInstance is AbstractEffect<byte>)
                {
                    var src = bitmap.Pixels;
                    // Byte effects take the luma plane computed from the decoded pixels as input
                    // and write ARGB back into the bitmap's pixels.
                    var chY = Utils.GetYChannel(src);

                    ((AbstractEffect<byte>)_effectInstance).Apply(ref src, chY, bitmap.PixelWidth, bitmap.PixelHeight);

                    chY = null;
                }

                // Apply it.
                bitmap.Invalidate();
                // A portrait viewfinder (angle 90) gives a clockwise-rotated result that replaces
                // bitmap before the caller is released.
                if (ViewFinderTransform.Angle != 0)
                    bitmap = RotateBitmap90CW(bitmap);
                // Signalled only after bitmap holds its final reference, since the caller reads it
                // right after WaitOne returns.
                resetEvent.Set();
            });

            // wait until the dispatcher is done with the bitmap;
            resetEvent.WaitOne();

            // Save Picture
            var stream = new MemoryStream();
            // Encoded at the bitmap's own size with quality 100; after rotation the sides are
            // swapped, so a 640x480 capture becomes 480x640.
            bitmap.SaveJpeg(stream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100);

            // Reset streams
            stream.Seek(0, SeekOrigin.Begin);

            return stream;
        }

        /// <summary>
        /// The rotation centre (h/2, h/2) maps each source point (x, y) to (h - y, x), so a w-by-h
        /// image lands exactly inside the new h-by-w bitmap. With w=640 and h=480, the top-left
        /// corner (0,0) goes to (480,0), the top-right corner of the result.
        /// </summary>
        public static WriteableBitmap RotateBitmap90CW(WriteableBitmap bitmap)
        {
            // cache main bitmap values
            int w = bitmap.PixelWidth;
            int h = bitmap.PixelHeight;
            var image = new Image();
            image.Source = bitmap;

            var rotateTransform = new RotateTransform();
            rotateTransform.CenterX = h / 2.0;
            rotateTransform.CenterY = h / 2.0;
            rotateTransform.Angle = 90;

            var result = new WriteableBitmap(h, w);
            result.Render(image, rotateTransform);
            result.Invalidate();

            // The Image is detached from the source bitmap before it is released, so it no longer
            // holds that bitmap.
            image.Source = null;
            GCHelper.Collect(new object[] { image });

            return result;
        }

        /// <summary>
        /// The rotation centre (w/2, w/2) with angle -90 maps each point (x, y) to (y, w - x). With
        /// w=640 and h=480, the top-right corner (640,0) goes to (0,0) and the top-left corner
        /// (0,0) goes to (0,640), filling the h-by-w result.
        /// </summary>
        public static WriteableBitmap RotateBitmap90CCW(WriteableBitmap bitmap)
        {
            // cache main bitmap values
            int w = bitmap.PixelWidth;
            int h = bitmap.PixelHeight;
            var image = new Image();
            image.Source = bitmap;

            var rotateTransform = new RotateTransform();
            rotateTransform.CenterX = w / 2.0;
            rotateTransform.CenterY = w / 2.0;
            rotateTransform.Angle = -90;

            var result = new WriteableBitmap(h, w);
            result.Render(image, rotateTransform);
            result.Invalidate();

            image.Source = null;
            GCHelper.Collect(new object[] { image });

            return result;
        }
        #endregion

        private void StartThread()
        {
            // Called from the UI thread, camera events and the worker's retry path; thread
            // creation is queued on the dispatcher. The flags are checked at call time, and no
            // thread starts when the effect matches neither pixel type.
            if (Global.IsCameraInitialized == true && _capturing == false)
            {
                Dispatcher.BeginInvoke(delegate
                {
                    _getFramesThread = null;
                    _getFrames = true;

                    if (_effectInstance is AbstractEffect<int>)
                    {
                        _getFramesThread = new Thread(GetIntFrames);
                    }
                    else if (_effectInstance is AbstractEffect<byte>)
                    {
                        _getFramesThread = new Thread(GetByteFrames);
                    }

                    if (_getFramesThread != null)
                    {
                        _getFramesThread.Start();
                    }
                });
            }
        }

        /// <summary>
        /// Callable from any thread; when it returns, no other thread is still running a frame
        /// loop.
        /// </summary>
        private void StopThread()
        {
            _getFrames = false;
            _pauseFramesEvent.Set();
            // Busy-waits for the frame loop to exit; a thread blocked in WaitOne is released by
            // the Set above. The CurrentThread check keeps a worker that calls StopThread on
            // itself from spinning forever.
            while (_getFramesThread != null && _getFramesThread != Thread.CurrentThread && _getFramesThread.IsAlive)
                Thread.Sleep(10);
        }

        private void GetIntFrames()
        {
            // Reset here and set by the UI thread once the bitmap exists, so the first WaitOne
            // below cannot pass before _viewFinderBitmap is ready. It also clears the set state
            // left behind by StopThread.
            _pauseFramesEvent.Reset();
            Dispatcher.BeginInvoke(delegate
            {
                _viewFinderBitmap = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);
                ViewFinderImage.Source = _viewFinderBitmap;
                _pauseFramesEvent.Set();
            });

            try
            {
                // Buffers sized from the camera preview resolution are allocated once and reused
                // for every frame.
                var width = (int)Global.Camera.PreviewResolution.Width;
                var height = (int)Global.Camera.PreviewResolution.Height;
                var buffer = new int[width * height];
                var temp = new int[width * height];
                var camera = Global.Camera;

                while (_getFrames == true)
                {
                    _pauseFramesEvent.WaitOne(); // wait until the previous frame is rendered

                    // Get frame from buffer
                    camera.GetPreviewBufferArgb32(buffer);

                    // Apply effect
                    ((AbstractEffect<int>)_effectInstance).Apply(ref temp, buffer, width, height);

                    // Reset only after the effect has finished writing temp, so the next WaitOne
                    // blocks until the UI thread has copied this frame.
                    _pauseFramesEvent.Reset();

                    // Render in UI Thread
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        try
                        {
                            // Copy pixels to framebuffer
                            temp.CopyTo(_viewFinderBitmap.Pixels, 0);
                            _viewFinderBitmap.Invalidate();
                        }
                        catch { }
                        finally
                        {
                            // Tell frame-thread we're done
                            _pauseFramesEvent.Set();
                        }
                    });
                }
            }
            catch (COMException)
            {
                // A COMException from the camera leads to a full reinstall; the preview restarts
                // only when the new camera raises Initialized.
                InstallCamera();
            }
            catch (Exception)
            {
                // retry
                StopThread();
                StartThread();
            }
        }

        private void GetByteFrames()
        {
             // Same startup handshake as GetIntFrames: the loop waits until the UI thread has
             // created the viewfinder bitmap.
             _pauseFramesEvent.Reset();
            Dispatcher.BeginInvoke(delegate
            {
                _viewFinderBitmap = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);
                ViewFinderImage.Source = _viewFinderBitmap;
                _pauseFramesEvent.Set();
            });

            try
            {
                var width = (int)Global.Camera.PreviewResolution.Width;
                var height = (int)Global.Camera.PreviewResolution.Height;
                // Luma buffer with one byte per pixel; the effect expands it into ARGB ints in
                // temp.
                var buffer = new byte[width * height];
                var temp = new int[width * height];
                var camera = Global.Camera;

                while (_getFrames == true)
                {
                    _pauseFramesEvent.WaitOne(); // wait until the previous frame is rendered

                    // Get frame from buffer
                    camera.GetPreviewBufferY(buffer);

                    // Apply effect
                    ((AbstractEffect<byte>)_effectInstance).Apply(ref temp, buffer, width, height);

                    // Same pacing as the int loop: reset after temp is complete, set again by the
                    // render callback.
                    _pauseFramesEvent.Reset();

                    // Render in UI Thread
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        try
                        {
                            // Copy pixels to framebuffer
                            temp.CopyTo(_viewFinderBitmap.Pixels, 0);
                            _viewFinderBitmap.Invalidate();
                        }
                        catch { }
                        finally
                        {
                            // Tell frame-thread we're done
                            _pauseFramesEvent.Set();
                        }
                    });
                }
            }
            catch (COMException)
            {
                // Reinstalls the camera as in GetIntFrames; the preview restarts after
                // Initialized.
                InstallCamera();
            }
            catch (Exception)
            {
                // retry
                StopThread();
                StartThread();
            }
        }

        private void InstallCamera()
        {
            // The whole swap runs on the UI thread, which also lets StopThread wait on the worker
            // from there.
            Dispatcher.BeginInvoke(delegate
            {
                StopThread();

                // Cleared first so the shutter handlers, capture button and StartThread ignore the
                // camera until the new one reports Initialized.
                Global.IsCameraInitialized = false;

                if (Global.Camera != null)
                    Global.Camera.Dispose();

                // Cleared so a capture interrupted by the reinstall cannot keep StartThread
                // blocked.
                _capturing = false;

                // Install a new camera instance.
                Global.Camera = new Microsoft.Devices.PhotoCamera(Global.LastCameraTypeAccessed);
                // The new camera gets this page's handlers; the viewfinder brush is then pointed
                // at it.
                Global.Camera.Initialized += new EventHandler<CameraOperationCompletedEventArgs>(Camera_Initialized);
                Global.Camera.CaptureStarted += new EventHandler(Camera_CaptureStarted);
                Global.Camera.CaptureCompleted += new EventHandler<CameraOperationCompletedEventArgs>(Camera_CaptureCompleted);
                Global.Camera.CaptureThumbnailAvailable += new EventHandler<ContentReadyEventArgs>(Camera_CaptureThumbnailAvailable);
                Global.Camera.CaptureImageAvailable += new EventHandler<ContentReadyEventArgs>(Camera_CaptureImageAvailable);
                Global.ViewFinderBrush.SetSource(Global.Camera);
            });
        }

        private void ChangeCameraButton_Click(object sender, EventArgs e)
        {
            AnalyticsHelper.Instance.Track("General", "Change Camera");

            // Any type other than Primary switches back to Primary.
            if (Global.LastCameraTypeAccessed == CameraType.Primary)
                Global.LastCameraTypeAccessed = CameraType.FrontFacing;
            else
                Global.LastCameraTypeAccessed = CameraType.Primary;

            // Install a new camera instance.
            InstallCamera();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued on the dispatcher; the app bar button at index 2 is enabled only when a
            // front-facing camera exists, and the flash icon at index 1 is set from the saved
            // mode.
            Dispatcher.BeginInvoke(() =>
            {
                ((ApplicationBarIconButton)this.ApplicationBar.Buttons[2]).IsEnabled = Microsoft.Devices.Camera.IsCameraTypeSupported(CameraType.FrontFacing);

                ChangeFlashModeIcon(Global.LastFlashModeAccessed);
            });
        }

        private void FlashModeButton_Click(object sender, EventArgs e)
        {
            // Cycle through the FlashModes
            if (Global.LastFlashModeAccessed == FlashMode.Auto)
                Global.LastFlashModeAccessed = FlashMode.On;
            else if (Global.LastFlashModeAccessed == FlashMode.On)
                Global.LastFlashModeAccessed = FlashMode.Off;
            else if (Global.LastFlashModeAccessed == FlashMode.Off)
                Global.LastFlashModeAccessed = FlashMode.Auto;

            ChangeFlashModeIcon(Global.LastFlashModeAccessed);

            // Set the new FlashMode
            if (Global.IsCameraInitialized == true)
                Global.Camera.FlashMode = Global.LastFlashModeAccessed;
        }

        private void ChangeFlashModeIcon(FlashMode flashMode)
        {
            Uri uri = null;

            // Off is not listed, so it falls to the default and shares the no-flash icon with
            // RedEyeReduction.
            switch (flashMode)
            {
                case FlashMode.Auto:
                    uri = new Uri("/Assets/Images/AutoFlash.png", UriKind.Relative);
                    break;
                case FlashMode.On:
                    uri = new Uri("/Assets/Images/FillFlash.png", UriKind.Relative);
                    break;
                case FlashMode.RedEyeReduction:
                default:
                    uri = new Uri("/Assets/Images/NoFlash.png", UriKind.Relative);
                    break;
            }

            ((ApplicationBarIconButton)this.ApplicationBar.Buttons[1]).IconUri = uri;
        }


        private void CaptureButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Same guard as the hardware shutter; a press before initialization does nothing.
                if (Global.Camera != null && Global.IsCameraInitialized)
                    Global.Camera.CaptureImage();
            }
            catch { }
        }
    }
}
