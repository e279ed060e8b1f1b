/*
 * Drives a pivot of live camera effect tiles. One worker thread at a time, chosen by the selected
 * pivot page, pulls preview frames from the shared camera, scales them into fixed-size pixel
 * arrays and runs that page's effects. It then hands the results to the UI thread, which copies
 * them into WriteableBitmaps. The worker and the UI thread take turns through a static
 * ManualResetEvent: the worker waits on it before each capture and resets it before posting the
 * copy, and the posted copy sets it again, so only one frame is in flight and the reused arrays
 * are not overwritten mid-copy. StartThread launches a worker only once the camera reports
 * initialization, and StopThread clears the run flag, releases the event and waits for the worker
 * to end. Orientation changes, pivot item loads, camera switches and navigation all pass through
 * these two methods or through InstallCamera, which recreates the camera on the UI thread and
 * restarts frames from its Initialized callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Devices;
using System.Threading;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using CameraShow.Effects;
using System.Windows.Navigation;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CameraShow
{
    public partial class MainPage : PhoneApplicationPage
    {
        #region Members

        /// <summary>
        /// Landscape size in pixels of every tile and of the frame arrays. Portrait swaps them only
        /// for the displayed element size, so the arrays are always 280 by 210, or 58800 pixels.
        /// </summary>
        const int PREVIEW_WIDTH = 280;
        const int PREVIEW_HEIGHT = 210;

        /// <summary>
        /// Static, so shared by every MainPage instance. Signalled means the worker may capture the
        /// next frame; it is reset while bitmaps are being created and while a finished frame waits
        /// for the UI thread to copy it.
        /// </summary>
        private static ManualResetEvent _pauseFramesEvent = new ManualResetEvent(false);

        /// <summary>
        /// Current worker running one of the GetFramesPage methods; replaced on each StartThread
        /// and polled by StopThread until it exits.
        /// </summary>
        Thread _getFramesThread;
        /// <summary>
        /// Loop condition for the worker; cleared by StopThread and navigation, set again on the UI
        /// thread just before a new worker starts.
        /// </summary>
        bool _getFrames;
        /// <summary>
        /// Stays false until the pivot has loaded, so selection changes made while the page is
        /// being built are neither recorded nor styled.
        /// </summary>
        bool _pivotLoaded;

        /// <summary>
        /// Bitmaps are created on the UI thread by the worker for the active pivot page: the
        /// original and 1 to 3 for the first page, 4 to 7 for the second, 8 to 11 for the third.
        /// </summary>
        WriteableBitmap _originalBitmap1;

        WriteableBitmap _bitmap1;
        WriteableBitmap _bitmap2;
        WriteableBitmap _bitmap3;

        WriteableBitmap _bitmap4;
        WriteableBitmap _bitmap5;
        WriteableBitmap _bitmap6;
        WriteableBitmap _bitmap7;

        WriteableBitmap _bitmap8;
        WriteableBitmap _bitmap9;
        WriteableBitmap _bitmap10;
        WriteableBitmap _bitmap11;

        /// <summary>
        /// Frame size used for both bitmaps and arrays; set to the landscape size on every
        /// orientation change.
        /// </summary>
        Size _previewSize;

        #endregion

        #region Ctor

        // Constructor
        public MainPage()
        {
            // Required to initialize variables
            InitializeComponent();

            // Initialize size and ratio to portrait
            PhoneApplicationPage_OrientationChanged(this, new OrientationChangedEventArgs(this.Orientation));

            // Enable tilt effect
            TiltEffect.TiltableItems.Add(typeof(TilePreview));

            _pivotLoaded = false;
        }

        #endregion

        #region Resolution

        /// <summary>
        /// Called by the constructor with the current orientation as well as by the orientation
        /// event. It stops the worker before touching sizes and restarts it afterwards; the restart
        /// creates a worker only if the camera is already initialized. Portrait gives angle 90 and
        /// a display size of 210 wide by 280 high; landscape gives angle 0 and 280 by 210.
        /// </summary>
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // Stop camera preview and frames rendering
            StopThread();

            double angle = 0.0;
            Size size = new Size();

            // Portrait
            if (e.Orientation == PageOrientation.Portrait ||
                e.Orientation == PageOrientation.PortraitUp ||
                e.Orientation == PageOrientation.PortraitDown)
            {
                angle = 90.0;

                size = new Size(PREVIEW_HEIGHT, PREVIEW_WIDTH);
            }
            // Landscape
            else
            {
                angle = 0.0;

                size = new Size(PREVIEW_WIDTH, PREVIEW_HEIGHT);
            }

            // Change the size accordingly
            _previewSize = new Size(PREVIEW_WIDTH, PREVIEW_HEIGHT);
            // _previewSize stays 280 by 210 in both cases; only the tile elements get the swapped
            // size and the rotation angle, so the pixel data keeps its landscape layout.
            ChangePreviewSize(size, angle);

            // Start camera preview and frames rendering
            StartThread();
        }

        private void ChangePreviewSize(Size size, double angle)
        {
            // Only these three effects receive the rotation flag; it is true for any non-zero
            // angle, which here means portrait.
            Effects.Mirror.Instance.Rotate = angle != 0.0;
            Effects.BathroomWindow.Instance.Rotate = angle != 0.0;
            Effects.Auto3DGlasses.Instance.Rotate = angle != 0.0;

            // Every tile gets the same size and angle, including tiles on pivot pages whose worker
            // is not running.
            OriginalPreviewImage1.Width = size.Width;
            OriginalPreviewImage1.Height = size.Height;
            OriginalPreviewImage1.Angle = angle;

            PreviewImage1.Width = size.Width;
            PreviewImage1.Height = size.Height;
            PreviewImage1.Angle = angle;

            PreviewImage2.Width = size.Width;
            PreviewImage2.Height = size.Height;
            PreviewImage2.Angle = angle;

            PreviewImage3.Width = size.Width;
            PreviewImage3.Height = size.Height;
            PreviewImage3.Angle = angle;

            PreviewImage4.Width = size.Width;
            PreviewImage4.Height = size.Height;
            PreviewImage4.Angle = angle;

            PreviewImage5.Width = size.Width;
            PreviewImage5.Height = size.Height;
            PreviewImage5.Angle = angle;

            PreviewImage6.Width = size.Width;
            PreviewImage6.Height = size.Height;
            PreviewImage6.Angle = angle;

            PreviewImage7.Width = size.Width;
            PreviewImage7.Height = size.Height;
            PreviewImage7.Angle = angle;

            PreviewImage8.Width = size.Width;
            PreviewImage8.Height = size.Height;
            PreviewImage8.Angle = angle;

            PreviewImage9.Width = size.Width;
            PreviewImage9.Height = size.Height;
            PreviewImage9.Angle = angle;

            PreviewImage10.Width = size.Width;
            PreviewImage10.Height = size.Height;
            PreviewImage10.Angle = angle;

            PreviewImage11.Width = size.Width;
            PreviewImage11.Height = size.Height;
            PreviewImage11.Angle = angle;
        }

        #endregion

        #region Navigation

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Removes the most recent back stack entry, so Back does not return to the page
            // navigated from; any exception from the call is ignored.
            try
            {
                this.NavigationService.RemoveBackEntry();
            }
            catch
            { }

            // Either camera type is enough. InstallCamera creates whichever type
            // Global.LastCameraTypeAccessed names, and frames start only after its Initialized
            // event reports success.
            if (Camera.IsCameraTypeSupported(CameraType.Primary) == true ||
                Camera.IsCameraTypeSupported(CameraType.FrontFacing) == true)
            {
                InstallCamera();
            }
            else
            {
                // Otherwise no camera is created, so no worker ever starts and only this message
                // is shown.
                this.Dispatcher.BeginInvoke(delegate()
                {
                    // Camera is not supported
                    MessageBox.Show("你的 Windows 手机没有照片相机. 很抱歉, 这个软件将无法正常工作.                                                 ", "Camera Show", MessageBoxButton.OK);
                });
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // Clearing the flag and waiting for the worker comes before the bitmaps are released,
            // so the loop has ended first. A copy already posted to the UI thread may still run;
            // its catch absorbs any error from the null bitmaps.
            _getFrames = false;
            StopThread();

            if (Global.Camera != null)
            {
                // Unhooks this page's handler from the shared camera, so a later initialization
                // does not start frames for this page; the camera itself stays in Global.
                Global.Camera.Initialized -= Camera_Initialized;
            }

            // Dropping the bitmap references and then forcing a collection releases their pixel
            // buffers as the page is left.
            _originalBitmap1 = null;
            _bitmap1 = _bitmap2 = _bitmap3 = null;
            _bitmap4 = _bitmap5 = _bitmap6 = _bitmap7 = null;
            _bitmap8 = _bitmap9 = _bitmap10 = _bitmap11 = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion

        #region Camera

        /// <summary>
        /// Raised by the camera created in InstallCamera. Success marks the shared camera ready and
        /// starts the worker for the selected pivot page. Failure only records the exception, if
        /// there is one, through analytics and leaves frames stopped.
        /// </summary>
        private void Camera_Initialized(object sender, CameraOperationCompletedEventArgs e)
        {
            if (e.Succeeded == true)
            {
                // Start camera
                Global.IsCameraInitialized = true;

                StartThread();
            }
            else
            {
                if (e.Exception != null)
                {
                    AnalyticsHelper.Instance.Track("Bug", "MainPage.Camera_Initialized", Utils.FormatExceptionMessage(e.Exception));
                }
            }
        }

        #endregion

        #region Thread

        /// <summary>
        /// Does nothing until the camera is initialized. The worker is created on the UI thread
        /// because it reads EffectsPivot.SelectedIndex: indexes 0, 1 and 2 pick GetFramesPage1, 2
        /// and 3, and any other index leaves no worker. _getFrames is set here, just before the
        /// thread starts, so the new loop runs even though StopThread cleared the flag earlier.
        /// </summary>
        private void StartThread()
        {
            if (Global.IsCameraInitialized == true)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    _getFramesThread = null;
                    _getFrames = true;

                    switch (EffectsPivot.SelectedIndex)
                    {
                        case 0:
                            {
                                _getFramesThread = new Thread(GetFramesPage1);
                                break;
                            }
                        case 1:
                            {
                                _getFramesThread = new Thread(GetFramesPage2);
                                break;
                            }
                        case 2:
                            {
                                _getFramesThread = new Thread(GetFramesPage3);
                                break;
                            }
                    }

                    if (_getFramesThread != null)
                    {
                        _getFramesThread.Start();
                    }
                });
            }
        }

        private void StopThread()
        {
            _getFrames = false;
            _pauseFramesEvent.Set();

            // Waits until the worker has ended; a worker blocked in _pauseFramesEvent.WaitOne is
            // released by the Set above and leaves on its next loop check. The CurrentThread
            // check keeps a worker that calls StopThread on itself from spinning forever.
            while (_getFramesThread != null && _getFramesThread != Thread.CurrentThread && _getFramesThread.IsAlive)
            {
                // Polls every 10 ms until IsAlive is false. A worker still finishing its current
                // frame posts one more copy to the UI thread; when the caller is the UI thread,
                // that copy runs only after the caller returns.
                Thread.Sleep(10);
            }
        }

        #endregion

        #region Frames

        // Get the photo preview in frames
        void GetFramesPage1()
        {
            // Reset first so the loop below cannot capture until the UI thread has created and
            // assigned the bitmaps; the posted callback sets the event once they exist.
            _pauseFramesEvent.Reset();

            this.Dispatcher.BeginInvoke(delegate()
            {
                // Bitmaps match _previewSize, the same size as the frame arrays, so the
                // whole-array CopyTo calls below fill each Pixels array exactly.
                _originalBitmap1 = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);

                _bitmap1 = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);
                _bitmap2 = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);
                _bitmap3 = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);

                OriginalPreviewImage1.Source = _originalBitmap1;
                PreviewImage1.Source = _bitmap1;
                PreviewImage2.Source = _bitmap2;
                PreviewImage3.Source = _bitmap3;

                _pauseFramesEvent.Set();
            });

            try
            {
                bool isTransposed;
                int previewWidth, previewHeight;
                int[] arrayPreviewRBG;
                int cameraX, cameraY;
                int[] temp;
                int[] temp1;
                int[] temp2;
                int[] temp3;

                PhotoCamera camera = Global.Camera;

                // Any non-zero camera orientation counts as transposed. The flag is read once per
                // worker, so a change of camera takes effect only in a new worker.
                if (Global.Camera.Orientation == 0.0)
                {
                    isTransposed = false;
                }
                else
                {
                    isTransposed = true;
                }

                previewWidth = (int)(Global.Camera.PreviewResolution.Width);
                previewHeight = (int)(Global.Camera.PreviewResolution.Height);
                // Holds one full preview frame, one int per pixel; a 640 by 480 preview would need
                // 307200 entries. All buffers here are allocated once per worker and reused for
                // every frame.
                arrayPreviewRBG = new int[previewWidth * previewHeight];

                cameraX = (int)_previewSize.Width;
                cameraY = (int)_previewSize.Height;

                // temp receives the scaled frame; temp1 to temp3 receive the three effect outputs,
                // each 280 by 210 = 58800 pixels.
                temp = new int[cameraX * cameraY];
                temp1 = new int[cameraX * cameraY];
                temp2 = new int[cameraX * cameraY];
                temp3 = new int[cameraX * cameraY];

                while (_getFrames == true)
                {
                    // Waits until the previous frame has been copied to the bitmaps, or until
                    // StopThread releases it.
                    _pauseFramesEvent.WaitOne();

                    // Fills arrayPreviewRBG with the current ARGB preview from the shared camera.
                    camera.GetPreviewBufferArgb32(arrayPreviewRBG);

                    // Utils.Transfer writes the preview into temp at the tile size, given both
                    // sizes and the transposed flag.
                    Utils.Transfer(ref temp, cameraX, cameraY, arrayPreviewRBG, previewWidth, previewHeight, isTransposed);
                    
                    // Each effect reads temp and writes into its own output array, passed by ref.
                    Effects.HighContrastBW.Instance.Apply(ref temp1, temp, cameraX, cameraY);
                    Effects.Mirror.Instance.Apply(ref temp2, temp, cameraX, cameraY);
                    Effects.BathroomWindow.Instance.Apply(ref temp3, temp, cameraX, cameraY);
                    
                    // Reset must come before BeginInvoke. If the callback ran and set the event
                    // first, a later Reset would cancel that Set and the next WaitOne would never
                    // return.
                    _pauseFramesEvent.Reset();

                    // The UI thread copies the four arrays into the bitmaps and redraws them.
                    // Errors, such as bitmaps nulled during navigation, are swallowed, and finally
                    // always sets the event so the worker can take the next frame.
                    Dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            temp.CopyTo(_originalBitmap1.Pixels, 0);
                            _originalBitmap1.Invalidate();

                            temp1.CopyTo(_bitmap1.Pixels, 0);
                            _bitmap1.Invalidate();

                            temp2.CopyTo(_bitmap2.Pixels, 0);
                            _bitmap2.Invalidate();

                            temp3.CopyTo(_bitmap3.Pixels, 0);
                            _bitmap3.Invalidate();
                        }
                        catch
                        { }
                        finally
                        {
                            _pauseFramesEvent.Set();
                        }
                    });
                }
            }
            catch (COMException e)
            {
                // A COMException leads to a fresh camera through InstallCamera, which stops this
                // worker on the UI thread; the new camera's Initialized event starts another
                // worker.
                InstallCamera();
            }
            catch (Exception e)
            {
                // Any other failure restarts frames. StopThread skips waiting because it runs on
                // this worker, and StartThread posts the creation of a new worker for the current
                // pivot page.
                StopThread();
                StartThread();
            }
        }

        void GetFramesPage2()
        {
            // Same handshake as GetFramesPage1, for the second pivot page's four tiles; this page
            // has no original tile.
            _pauseFramesEvent.Reset();

            this.Dispatcher.BeginInvoke(delegate()
            {
                _bitmap4 = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);
                _bitmap5 = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);
                _bitmap6 = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);
                _bitmap7 = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);

                PreviewImage4.Source = _bitmap4;
                PreviewImage5.Source = _bitmap5;
                PreviewImage6.Source = _bitmap6;
                PreviewImage7.Source = _bitmap7;

                _pauseFramesEvent.Set();
            });

            try
            {
                bool isTransposed;
                int previewWidth, previewHeight;
                // This page works from the luminance plane only, one byte per pixel instead of one
                // int.
                byte[] arrayPreviewY;
                int cameraX, cameraY;
                byte[] temp1;
                int[] temp2;
                int[] temp3;
                int[] temp4;
                int[] temp5;

                PhotoCamera camera = Global.Camera;

                if (Global.Camera.Orientation == 0.0)
                {
                    isTransposed = false;
                }
                else
                {
                    isTransposed = true;
                }

                previewWidth = (int)(Global.Camera.PreviewResolution.Width);
                previewHeight = (int)(Global.Camera.PreviewResolution.Height);
                arrayPreviewY = new byte[previewWidth * previewHeight];

                cameraX = (int)_previewSize.Width;
                cameraY = (int)_previewSize.Height;

                // temp1 holds the scaled luminance frame; temp2 to temp5 receive the four effect
                // outputs as int pixels for the bitmaps.
                temp1 = new byte[cameraX * cameraY];
                temp2 = new int[cameraX * cameraY];
                temp3 = new int[cameraX * cameraY];
                temp4 = new int[cameraX * cameraY];
                temp5 = new int[cameraX * cameraY];

                while (_getFrames == true)
                {
                    _pauseFramesEvent.WaitOne();

                    // Fills arrayPreviewY with the Y buffer of the current preview.
                    camera.GetPreviewBufferY(arrayPreviewY);

                    Utils.Transfer(ref temp1, cameraX, cameraY, arrayPreviewY, previewWidth, previewHeight, isTransposed);

                    // Sepia, Auto3DGlasses, Stamp and Posterize each read the byte frame and write
                    // int pixels into their own array.
                    Effects.Sepia.Instance.Apply(ref temp2, temp1, cameraX, cameraY);
                    Effects.Auto3DGlasses.Instance.Apply(ref temp3, temp1, cameraX, cameraY);
                    Effects.Stamp.Instance.Apply(ref temp4, temp1, cameraX, cameraY);
                    Effects.Posterize.Instance.Apply(ref temp5, temp1, cameraX, cameraY);

                    // Reset before posting, as in GetFramesPage1, so the callback's Set is never
                    // lost.
                    _pauseFramesEvent.Reset();

                    Dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            temp2.CopyTo(_bitmap4.Pixels, 0);
                            _bitmap4.Invalidate();

                            temp3.CopyTo(_bitmap5.Pixels, 0);
                            _bitmap5.Invalidate();

                            temp4.CopyTo(_bitmap6.Pixels, 0);
                            _bitmap6.Invalidate();

                            temp5.CopyTo(_bitmap7.Pixels, 0);
                            _bitmap7.Invalidate();
                        }
                        catch
                        { }
                        finally
                        {
                            _pauseFramesEvent.Set();
                        }
                    });
                }
            }
            catch (COMException e)
            {
                // Handled as in GetFramesPage1: a COMException recreates the camera, and any other
                // exception restarts the worker.
                InstallCamera();
            }
            catch (Exception e)
            {
                StopThread();
                StartThread();
            }
        }

        /// <summary>
        /// Third pivot page: ARGB frames as on the first page, feeding Lomography, Velvia, Invert
        /// and NightVision; the scaled source frame is not shown in any tile.
        /// </summary>
        void GetFramesPage3()
        {
            _pauseFramesEvent.Reset();

            this.Dispatcher.BeginInvoke(delegate()
            {
                _bitmap8 = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);
                _bitmap9 = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);
                _bitmap10 = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);
                _bitmap11 = new WriteableBitmap((int)_previewSize.Width, (int)_previewSize.Height);

                PreviewImage8.Source = _bitmap8;
                PreviewImage9.Source = _bitmap9;
                PreviewImage10.Source = _bitmap10;
                PreviewImage11.Source = _bitmap11;

                _pauseFramesEvent.Set();
            });

            try
            {
                bool isTransposed;
                int previewWidth, previewHeight;
                int[] arrayPreviewRBG;
                int cameraX, cameraY;
                int[] temp;
                int[] temp2;
                int[] temp3;
                int[] temp4;
                int[] temp5;

                PhotoCamera camera = Global.Camera;

                if (Global.Camera.Orientation == 0.0)
                {
                    isTransposed = false;
                }
                else
                {
                    isTransposed = true;
                }

                previewWidth = (int)(Global.Camera.PreviewResolution.Width);
                previewHeight = (int)(Global.Camera.PreviewResolution.Height);
                arrayPreviewRBG = new int[previewWidth * previewHeight];

                cameraX = (int)_previewSize.Width;
                cameraY = (int)_previewSize.Height;

                temp = new int[cameraX * cameraY];
                temp2 = new int[cameraX * cameraY];
                temp3 = new int[cameraX * cameraY];
                temp4 = new int[cameraX * cameraY];
                temp5 = new int[cameraX * cameraY];

                while (_getFrames == true)
                {
                    _pauseFramesEvent.WaitOne();

                    camera.GetPreviewBufferArgb32(arrayPreviewRBG);

                    Utils.Transfer(ref temp, cameraX, cameraY, arrayPreviewRBG, previewWidth, previewHeight, isTransposed);

                    Effects.Lomography.Instance.Apply(ref temp2, temp, cameraX, cameraY);
                    Effects.Velvia.Instance.Apply(ref temp3, temp, cameraX, cameraY);
                    Effects.Invert.Instance.Apply(ref temp4, temp, cameraX, cameraY);
                    Effects.NightVision.Instance.Apply(ref temp5, temp, cameraX, cameraY);

                    // Same ordering rule as the other pages: reset before posting the copy.
                    _pauseFramesEvent.Reset();

                    Dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            temp2.CopyTo(_bitmap8.Pixels, 0);
                            _bitmap8.Invalidate();

                            temp3.CopyTo(_bitmap9.Pixels, 0);
                            _bitmap9.Invalidate();

                            temp4.CopyTo(_bitmap10.Pixels, 0);
                            _bitmap10.Invalidate();

                            temp5.CopyTo(_bitmap11.Pixels, 0);
                            _bitmap11.Invalidate();
                        }
                        catch
                        { }
                        finally
                        {
                            _pauseFramesEvent.Set();
                        }
                    });
                }
            }
            catch (COMException e)
            {
                // Handled as in GetFramesPage1: recreate the camera on a COMException, otherwise
                // restart the worker.
                InstallCamera();
            }
            catch (Exception e)
            {
                StopThread();
                StartThread();
            }
        }

        #endregion

        #region Pivot

        /// <summary>
        /// Ignored until EffectsPivot_Loaded sets _pivotLoaded. After that each change is saved in
        /// Global.LastMainPageIndex, which the next load restores, and the page indicator is
        /// restyled. The worker itself is switched by the pivot item load and unload handlers, not
        /// here.
        /// </summary>
        private void EffectsPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_pivotLoaded == true)
            {
                Global.LastMainPageIndex = EffectsPivot.SelectedIndex;

                ChangePageSelecion(EffectsPivot.SelectedIndex);
            }
        }

        /// <summary>
        /// Children of PageSelectionStack are matched to pivot indexes by position. With index 1
        /// and three children, the middle TextBlock gets PhoneTextNormalStyle and the outer two get
        /// PhoneTextSubtleStyle.
        /// </summary>
        private void ChangePageSelecion(int pageIndex)
        {
            for (int i = 0; i < PageSelectionStack.Children.Count; ++i)
            {
                TextBlock tb = PageSelectionStack.Children[i] as TextBlock;

                if (i == pageIndex)
                {
                    tb.Style = Application.Current.Resources["PhoneTextNormalStyle"] as Style;
                }
                else
                {
                    tb.Style = Application.Current.Resources["PhoneTextSubtleStyle"] as Style;
                }
            }
        }

        /// <summary>
        /// The worker is stopped when a pivot item starts to leave and started again when the new
        /// item has loaded, so StartThread reads the new SelectedIndex.
        /// </summary>
        private void EffectsPivot_UnloadingPivotItem(object sender, PivotItemEventArgs e)
        {
            StopThread();
        }

        private void EffectsPivot_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            StartThread();
        }

        #endregion

        #region Events

        /// <summary>
        /// Posts the whole swap to the UI thread, so workers can call it too. Marking the camera
        /// uninitialized first keeps StartThread from launching a worker until Camera_Initialized
        /// fires for the new camera.
        /// </summary>
        private void InstallCamera()
        {
            this.Dispatcher.BeginInvoke(delegate()
            {
                StopThread();

                Global.IsCameraInitialized = false;

                if (Global.Camera != null)
                {
                    Global.Camera.Dispose();
                }

                // The camera type comes from Global.LastCameraTypeAccessed, which
                // ChangeCameraButton_Click toggles.
                Global.Camera = new PhotoCamera(Global.LastCameraTypeAccessed);
                Global.Camera.Initialized += new EventHandler<CameraOperationCompletedEventArgs>(Camera_Initialized);
                // Points the shared viewfinder brush at the new camera.
                Global.ViewFinderBrush.SetSource(Global.Camera);
            });
        }

        /// <summary>
        /// Maps each tile's Tag string to its effect option. The tag "Auto3DGlasses" gives
        /// EffectOption.Auto3D, and any unknown tag gives None.
        /// </summary>
        private CameraShow.Effects.EffectOption GetEffectOptionFromTag(string tag)
        {
            switch (tag)
            {
                case "HighContrastBW":
                    {
                        return CameraShow.Effects.EffectOption.HighContrastBW;
                    }
                case "Mirror":
                    {
                        return CameraShow.Effects.EffectOption.Mirror;
                    }
                case "BathroomWindow":
                    {
                        return CameraShow.Effects.EffectOption.BathroomWindow;
                    }
                case "Sepia":
                    {
                        return CameraShow.Effects.EffectOption.Sepia;
                    }
                case "Auto3DGlasses":
                    {
                        return CameraShow.Effects.EffectOption.Auto3D;
                    }
                case "Stamp":
                    {
                        return CameraShow.Effects.EffectOption.Stamp;
                    }
                case "Posterize":
                    {
                        return CameraShow.Effects.EffectOption.Posterize;
                    }
                case "Lomography":
                    {
                        return CameraShow.Effects.EffectOption.Lomography;
                    }
                case "Velvia":
                    {
                        return CameraShow.Effects.EffectOption.Velvia;
                    }
                case "Invert":
                    {
                        return CameraShow.Effects.EffectOption.Invert;
                    }
                case "NightVision":
                    {
                        return CameraShow.Effects.EffectOption.NightVision;
                    }
                default:
                    {
                        return CameraShow.Effects.EffectOption.None;
                    }
            }
        }

        /// <summary>
        /// Stops frames before leaving. It then records the tapped tile's Tag through analytics,
        /// stores the matching effect in Global.CurrentEffect and navigates to CameraEffectPage.
        /// </summary>
        private void PreviewImage_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            StopThread();

            var filter = ((sender as TilePreview).Tag).ToString();

            AnalyticsHelper.Instance.Track("Effect", filter);

            Global.CurrentEffect = GetEffectOptionFromTag(filter);

            this.NavigationService.Navigate(new Uri("/CameraEffectPage.xaml", UriKind.Relative));
        }

        private void SettingsButton_Click(object sender, System.EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Toggles between the primary and the front-facing camera; any stored type other than
        /// Primary switches to Primary. InstallCamera then replaces the camera and restarts frames
        /// once it is initialized.
        /// </summary>
        private void ChangeCameraButton_Click(object sender, EventArgs e)
        {
            AnalyticsHelper.Instance.Track("General", "Change Camera");

            if (Global.LastCameraTypeAccessed == CameraType.Primary)
            {
                Global.LastCameraTypeAccessed = CameraType.FrontFacing;
            }
            else
            {
                Global.LastCameraTypeAccessed = CameraType.Primary;
            }

            InstallCamera();
        }

        private void AboutMenu_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/AboutPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Records the launch with the client version. On a later dispatcher pass it enables the
        /// first application bar button only if a front-facing camera is supported.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            AnalyticsHelper.Instance.Track("Launch", WP7.Cydemex.Utils.Client.GetVersion());

            this.Dispatcher.BeginInvoke(delegate()
            {
                (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = Camera.IsCameraTypeSupported(CameraType.FrontFacing);
            });
        }

        /// <summary>
        /// Sets _pivotLoaded before changing SelectedIndex, so the resulting SelectionChanged is
        /// handled and the indicator updated. A saved index of 0 needs no change because a pivot
        /// starts there, and any exception from the assignment is ignored.
        /// </summary>
        private void EffectsPivot_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _pivotLoaded = true;

                if (Global.LastMainPageIndex != 0)
                {
                    EffectsPivot.SelectedIndex = Global.LastMainPageIndex;
                }
            }
            catch
            { }
        }

        #endregion
    }
}
