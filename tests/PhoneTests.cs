/*
 * Runs the whole app on PhoneHost and drives it with gesture strings such as tap, swipe, appbar
 * and rotate. Each test then checks the screen text a step returns, the pixels in named images,
 * the files written under the phone folder and the analytics log. The constructor saves a 640x480
 * four-quadrant picture as the back camera and a flat yellow one as the front camera. It also
 * resets Global and the license flag, so no test sees another test's camera, picture or purchase.
 * Start may run again within a test: it closes the running host, and settings carry over because
 * the phone folder is kept. Expected pixels come from running the same effect singletons on
 * Utils.Transfer copies of the picture. The effects' Rotate flags, Global and FlickrApi.Instance
 * are shared statics.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using CameraShow.Effects;
using Microsoft.Devices;
using Microsoft.Phone;
using Microsoft.Phone.Marketplace;
using WP7.Thumba.Sharing;
using Xunit;

namespace CameraShow.Tests
{
    /// <summary>Each test starts the app on the phone stand-in, as stubs/Phone does, with pictures it makes.</summary>
    public class PhoneTests : IDisposable
    {
        private const int Width = 640, Height = 480;
        private static readonly int Red = Argb(200, 40, 40), Green = Argb(40, 200, 40), Blue = Argb(40, 40, 200), Grey = Argb(120, 120, 120);
        /// <summary>
        /// Each test instance gets its own temp folder, holding the two camera pictures, the host's
        /// phone folder and its out folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("camerashow").FullName;
        private readonly int[] _picture = new int[Width * Height];
        private PhoneHost _phone;

        public PhoneTests()
        {
            // Top half is red then green and bottom half blue then grey, split at x 320 and y 240,
            // so each quadrant's colour can still be found after turning or shrinking.
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    _picture[y * Width + x] = y < Height / 2 ? (x < Width / 2 ? Red : Green) : (x < Width / 2 ? Blue : Grey);
            Save(_picture, Width, Height, "back.png");
            Save(Enumerable.Repeat(Argb(230, 200, 30), Width * Height).ToArray(), Width, Height, "front.png");
            // Global keeps its values between tests in the same process, so camera and picture
            // state are cleared before each start.
            Global.Camera = null;
            Global.IsCameraInitialized = false;
            Global.LastCameraTypeAccessed = CameraType.Primary;
            Global.LastFlashModeAccessed = FlashMode.Auto;
            Global.LastMainPageIndex = 0;
            Global.LastPicture = null;
            // Tests that buy the app set Paid after this, and Dispose sets it back.
            LicenseInformation.Paid = false;
        }

        public void Dispose()
        {
            _phone.Close();
            LicenseInformation.Paid = false;
        }

        private static int Argb(int r, int g, int b) { return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b; }

        private void Save(int[] pixels, int width, int height, string name)
        {
            // Pixels are copied into a WriteableBitmap and written as PNG through Skia; the
            // resulting paths are what Start hands to PhoneHost as cameras.
            var bitmap = new WriteableBitmap(width, height);
            pixels.CopyTo(bitmap.Pixels, 0);
            Skia.SavePng(bitmap, Path.Combine(_folder, name));
        }

        private string Start(bool camera = true, bool front = true)
        {
            // Closing first lets a test restart the app, and files in the phone folder, such as
            // saved settings, survive the restart.
            if (_phone != null) _phone.Close();
            // A null path leaves that camera out: camera false drops the back camera and front
            // false drops the front one.
            _phone = new PhoneHost(camera ? Path.Combine(_folder, "back.png") : null, front ? Path.Combine(_folder, "front.png") : null,
                Path.Combine(_folder, "phone"), Path.Combine(_folder, "out")) { StepMilliseconds = 100 };
            return _phone.Start(() => new App());
        }

        private string Do(string gesture) { return _phone.Do(gesture); }

        /// <summary>
        /// Fails the test unless the host reaches the condition within 8000; it is used wherever
        /// rendering or navigation finishes in the background.
        /// </summary>
        private void Until(Func<bool> condition) { Assert.True(_phone.RunUntil(condition, 8000)); }

        /// <summary>
        /// Entries are tab-separated, such as Launch followed by the version.
        /// </summary>
        private string Log { get { return File.ReadAllText(Path.Combine(_folder, "phone", "analytics.log")); } }

        private string[] Folder(string name)
        {
            var path = Path.Combine(_folder, "phone", name);
            // Sorting gives a fixed file order, and a missing folder counts as empty so
            // Assert.Empty works before anything is saved.
            return Directory.Exists(path) ? Directory.GetFiles(path).OrderBy(f => f).ToArray() : new string[0];
        }

        private WriteableBitmap Bitmap(string name)
        {
            var element = _phone.Page.FindName(name);
            // Tiles are TilePreview elements while the viewfinder and picture are Image elements;
            // any source that is not a WriteableBitmap yields null.
            return (element is TilePreview ? ((TilePreview)element).Source : ((System.Windows.Controls.Image)element).Source) as WriteableBitmap;
        }

        private int[] Shown(string name)
        {
            var bitmap = Bitmap(name);
            // An all-zero bitmap counts as not shown, so a tile that is cleared or not yet
            // rendered reads as null.
            return bitmap == null || bitmap.Pixels.All(p => p == 0) ? null : bitmap.Pixels;
        }

        private static int[] Frame(int[] source, int width, int height)
        {
            var frame = new int[width * height];
            Utils.Transfer(ref frame, width, height, source, Width, Height, false);
            return frame;
        }

        private static int[] Applied(AbstractEffect<int> effect, int[] src)
        {
            var dst = new int[src.Length];
            // Tiles are 280x210, so expected tile pixels are computed at that size.
            effect.Apply(ref dst, src, 280, 210);
            return dst;
        }

        private static int[] Applied(AbstractEffect<byte> effect, byte[] src)
        {
            var dst = new int[src.Length];
            effect.Apply(ref dst, src, 280, 210);
            return dst;
        }

        private void OpenEffect(string tile)
        {
            // Waits for the tile to have content before tapping it, then for the effect page's
            // viewfinder to show a frame.
            Until(() => Shown(tile) != null);
            Assert.Contains("== CameraEffectPage", Do("tap " + tile));
            Until(() => Shown("ViewFinderImage") != null);
        }

        private void Capture(string gesture)
        {
            Do(gesture);
            // PreviewPage opens once the picture is taken, which can happen after the gesture
            // returns.
            Until(() => _phone.Page is PreviewPage);
        }

        /// <summary>Captures on the effect page, then shares from PreviewPage through SharePage to Flickr.</summary>
        private void OpenFlickr()
        {
            OpenEffect("PreviewImage1");
            Capture("appbar 0");
            Assert.Contains("== SharePage", Do("appbar 0"));
            Do("tap FlickrButton");
            Until(() => _phone.Page is ShareOnFlickrPage);
        }

        private static void Near(int expected, int actual)
        {
            // Compares the blue, green and red bytes (shifts 0, 8 and 16) to within 16 of each
            // other and ignores alpha, since the saved photo is a lossy JPEG.
            for (int shift = 0; shift < 24; shift += 8)
                Assert.InRange(((actual >> shift) & 0xFF) - ((expected >> shift) & 0xFF), -16, 16);
        }

        [Fact]
        public void StartWithoutCameraTracksLaunchAndShowsTheNoCameraMessage()
        {
            var screen = Start(camera: false, front: false);

            Assert.Contains("== MainPage (portrait)", screen);
            Assert.Contains("message [Camera Show] 你的 Windows 手机没有照片相机", screen);
            // With no camera at all, the switch button is disabled and the launch is logged with
            // the app version.
            Assert.Contains("appbar 0: camera (disabled)", screen);
            Assert.Contains("Launch\t1.0.0.0", Log);
        }

        [Fact]
        public void SettingsKeepAutoSaveAcrossStartsAndAboutShowsTheVersion()
        {
            Start(camera: false);
            var screen = Do("appbar 1");
            Assert.Contains("== SettingsPage", screen);
            // AutoSave starts checked, and the uncheck below is still shown after the restart.
            Assert.Contains("check CheckAutoSave [x]", screen);
            Do("uncheck CheckAutoSave");

            Start(camera: false);
            Assert.Contains("check CheckAutoSave [ ]", Do("appbar 1"));
            Assert.Contains("== MainPage", Do("back"));
            // Menu item 0 opens the about text with the version.
            Assert.Contains("text VersionText \"version 1.0.0.0\"", Do("menu 0"));
        }

        [Fact]
        public void TilesShowTheirEffectsOnlyOnTheVisiblePivotPage()
        {
            Start();
            Until(() => Shown("PreviewImage3") != null);
            // Page 1 shows the shrunken original and three ARGB effects on it, while page 2's
            // first tile stays blank because only the visible pivot page renders.
            var frame = Frame(_picture, 280, 210);
            Assert.Equal(frame, Shown("OriginalPreviewImage1"));
            Assert.Equal(Applied(HighContrastBW.Instance, frame), Shown("PreviewImage1"));
            Assert.Equal(Applied(Mirror.Instance, frame), Shown("PreviewImage2"));
            Assert.Equal(Applied(BathroomWindow.Instance, frame), Shown("PreviewImage3"));
            Assert.Null(Shown("PreviewImage4"));

            // Swiping while page 1's worker waits for its copy ends that worker: page 1's tiles stay as cleared.
            Thread.Sleep(100);
            var screen = Do("swipe 2");
            // Clearing by hand makes the later null check prove that nothing painted this tile
            // again after the swipe.
            Array.Clear(Bitmap("OriginalPreviewImage1").Pixels);
            // The current page number uses the normal style and the other pages the subtle style.
            Assert.Contains("text Page2Text \"2\" PhoneTextNormalStyle", screen);
            Assert.Contains("text Page1Text \"1\" PhoneTextSubtleStyle", screen);
            Until(() => Shown("PreviewImage7") != null);
            // Page 2's byte effects are checked against this luminance: weights 77, 150 and 29
            // plus 128, shifted by 8, so red (200,40,40) gives 22688 >> 8 = 88.
            var luminance = Frame(_picture, 280, 210).Select(p => (byte)((((p >> 16) & 0xFF) * 77 + ((p >> 8) & 0xFF) * 150 + (p & 0xFF) * 29 + 128) >> 8)).ToArray();
            Assert.Equal(Applied(Sepia.Instance, luminance), Shown("PreviewImage4"));
            Assert.Equal(Applied(Auto3DGlasses.Instance, luminance), Shown("PreviewImage5"));
            Assert.Equal(Applied(Stamp.Instance, luminance), Shown("PreviewImage6"));
            Assert.Equal(Applied(Posterize.Instance, luminance), Shown("PreviewImage7"));
            Assert.Null(Shown("PreviewImage8"));
            Do("wait 300");
            Assert.Null(Shown("OriginalPreviewImage1"));

            // Page 3 effects take the colour frame, not luminance.
            Do("swipe 3");
            Until(() => Shown("PreviewImage11") != null);
            Assert.Equal(Applied(Lomography.Instance, frame), Shown("PreviewImage8"));
            Assert.Equal(Applied(Velvia.Instance, frame), Shown("PreviewImage9"));
            Assert.Equal(Applied(Invert.Instance, frame), Shown("PreviewImage10"));
            Assert.Equal(Applied(NightVision.Instance, frame), Shown("PreviewImage11"));
        }

        [Fact]
        public void LandscapeShowsTilesUnturnedAndPortraitTurnsThem()
        {
            // The app starts in portrait, so images are reported turned 90 and the three
            // direction-aware effects get Rotate set.
            Assert.Contains("image OriginalPreviewImage1 280x210 turned 90", Start());
            Assert.True(Mirror.Instance.Rotate && BathroomWindow.Instance.Rotate && Auto3DGlasses.Instance.Rotate);

            var screen = Do("rotate landscape");
            Assert.Contains("== MainPage (landscape)", screen);
            // Stripping carriage returns lets the newline check that the line ends with no turned
            // suffix.
            Assert.Contains("image PreviewImage2 280x210\n", screen.Replace("\r", ""));
            Assert.False(Mirror.Instance.Rotate || BathroomWindow.Instance.Rotate || Auto3DGlasses.Instance.Rotate);
            var frame = Frame(_picture, 280, 210);
            // The tile is rendered again in the background after turning, so this polls; the empty
            // array replaces a null result so SequenceEqual gets an argument.
            Until(() => Applied(Mirror.Instance, frame).SequenceEqual(Shown("PreviewImage2") ?? new int[0]));

            Assert.Contains("image PreviewImage2 280x210 turned 90", Do("rotate portrait"));
            Assert.True(Mirror.Instance.Rotate);
        }

        [Fact]
        public void SwitchCameraShowsTheFrontPictureOnBothPages()
        {
            Start();
            Until(() => Shown("OriginalPreviewImage1") != null);
            // On MainPage appbar 0 switches cameras, after which the original tile shows the front
            // picture's colour.
            Assert.Contains("camera: FrontFacing", Do("appbar 0"));
            Until(() => Shown("OriginalPreviewImage1")?[0] == Argb(230, 200, 30));

            OpenEffect("PreviewImage1");
            // The effect page keeps the front camera chosen on MainPage; HighContrastBW turns its
            // yellow into white (-1) and the back picture's red corner into (114,114,114).
            Assert.Equal(-1, Shown("ViewFinderImage")[0]);
            Assert.Contains("camera: Primary", Do("appbar 2"));
            Until(() => Shown("ViewFinderImage")?[0] == Argb(114, 114, 114));
            Assert.Contains("camera: FrontFacing", Do("appbar 2"));
            Until(() => Shown("ViewFinderImage")?[0] == -1);
        }

        [Fact]
        public void SwitchCameraIsDisabledWithoutAFrontCamera()
        {
            Start(front: false);
            // Without a front camera the switch button is disabled on both pages.
            Assert.Contains("appbar 0: camera (disabled)", Do("wait 100"));
            OpenEffect("PreviewImage1");
            Assert.Contains("appbar 2: camera (disabled)", Do("wait 100"));
        }

        [Fact]
        public void TappingATileShowsItsEffectFullSizeAndBackReturnsToMainPage()
        {
            Start();
            Do("swipe 3");
            OpenEffect("PreviewImage10");
            var expected = new int[_picture.Length];
            // The full-size viewfinder equals Invert applied to the whole 640x480 picture, not to
            // a tile.
            Invert.Instance.Apply(ref expected, _picture, Width, Height);
            Assert.Equal(expected, Shown("ViewFinderImage"));
            Assert.Contains("image ViewFinderImage 640x480 turned 90", Do("wait 100"));
            // Turning while the worker waits for its render leaves one worker, not two.
            var threads = Process.GetCurrentProcess().Threads.Count;
            Thread.Sleep(100);
            Assert.Contains("image ViewFinderImage 640x480\n", Do("rotate landscape").Replace("\r", ""));
            Do("wait 300");
            Assert.InRange(Process.GetCurrentProcess().Threads.Count, 0, threads);
            // Opening an effect logs Effect with the effect's name.
            Assert.Contains("Effect\tInvert", Log);

            Assert.Contains("== MainPage", Do("back"));
            // Back returns to the pivot page that was open, page 3.
            Assert.Contains("pivot EffectsPivot page 3 of 3", Do("wait 100"));
        }

        [Fact]
        public void PaidCaptureSavesTheTurnedEffectPhotoToTheCameraRoll()
        {
            LicenseInformation.Paid = true;
            Start();
            Do("swipe 3");
            OpenEffect("PreviewImage10");
            Capture("appbar 0");

            // With a paid license and AutoSave on, the capture writes exactly one file to
            // CameraRoll.
            var saved = Folder("CameraRoll").Single();
            using (var file = File.OpenRead(saved))
            {
                var photo = PictureDecoder.DecodeJpeg(file);
                // Captured in portrait, the 640x480 frame is saved 480 wide and 640 high.
                Assert.Equal(480, photo.PixelWidth);
                Assert.Equal(640, photo.PixelHeight);
                // Turned clockwise: the picture's top left (red, inverted) is now the top right.
                Near(Argb(55, 215, 215), photo.Pixels[100 * 480 + 380]);
                // At column 100, the top left now holds the picture's bottom-left blue
                // (40,40,200), inverted to (215,215,55).
                Near(Argb(215, 215, 55), photo.Pixels[100 * 480 + 100]);
            }
            Assert.True(Global.LastPictureSaved);
            // LastPicture holds as many bytes as the saved file.
            Assert.Equal(new FileInfo(saved).Length, Global.LastPicture.Length);
            Assert.Contains("text SavedText \"Saved to the camera roll\"", Do("wait 100"));
            Assert.Contains("IO\tCapture", Log);
            Assert.Contains("IO\tSave Photo", Log);
        }

        [Fact]
        public void ShutterFocusesAndCapturesButSavesNothingWithAutoSaveOff()
        {
            LicenseInformation.Paid = true;
            Start();
            // AutoSave is unchecked and then the app restarts before the capture.
            Do("appbar 1");
            Do("uncheck CheckAutoSave");
            Start();
            // A landscape capture keeps the picture unturned at 640x480.
            Do("rotate landscape");
            OpenEffect("PreviewImage1");

            // A half press starts focusing and the release ends it, while a full press captures.
            Assert.Contains("focusing", Do("shutter half"));
            Assert.DoesNotContain("focusing", Do("shutter release"));
            Capture("shutter full");

            // With AutoSave off nothing is written and LastPictureSaved is false, even though the
            // license is paid.
            Assert.Empty(Folder("CameraRoll"));
            Assert.False(Global.LastPictureSaved);
            Assert.Contains("image PictureImage 640x480", Do("wait 100"));
            Assert.Contains("Not saved to the camera roll", Do("wait 100"));
        }

        [Fact]
        public void FlashCyclesAutoOnOffWithItsIconAndReachesTheCamera()
        {
            Start();
            OpenEffect("PreviewImage1");
            var screen = Do("wait 100");
            // Flash starts at Auto; each appbar 1 tap moves it from Auto to On to Off and back to
            // Auto, changing the icon and the camera's flash mode together.
            Assert.Contains("appbar 1: flash /Assets/Images/AutoFlash.png", screen);
            Assert.Contains("flash Auto", screen);
            screen = Do("appbar 1");
            Assert.Contains("appbar 1: flash /Assets/Images/FillFlash.png", screen);
            Assert.Contains("flash On", screen);
            screen = Do("appbar 1");
            Assert.Contains("appbar 1: flash /Assets/Images/NoFlash.png", screen);
            Assert.Contains("flash Off", screen);
            Assert.Contains("flash Auto", Do("appbar 1"));
        }

        [Fact]
        public void TrialShareSignsInToFlickrAndShowsTheFixedLockedTexts()
        {
            Start();
            OpenFlickr();
            // An unpaid capture is not saved to the camera roll.
            Assert.Empty(Folder("CameraRoll"));

            Assert.False(string.IsNullOrEmpty(FlickrApi.Instance.AuthToken));
            // Signing in gives FlickrApi a token, which ShareOnFlickrPage receives in its query
            // string.
            Assert.Equal(FlickrApi.Instance.AuthToken, _phone.Page.NavigationContext.QueryString["token"]);
            var screen = Do("type TitleText mine");
            // Typed text is ignored in the trial: title and tags keep fixed texts and their boxes
            // stay disabled.
            Assert.Contains("box TitleText \"Camera Show for WP7\" (disabled)", screen);
            Assert.Contains("box TagsText \"camera show, wp7\" (disabled)", screen);

            // Back leads to SharePage, and back from there on to the picture and the effect page.
            Assert.Contains("== SharePage", Do("back"));
            Assert.Contains("== PreviewPage", Do("back"));
            Assert.Contains("== CameraEffectPage", Do("back"));
        }

        [Fact]
        public void PaidUploadKeepsTheTextsAndStoresThePictureWithThem()
        {
            LicenseInformation.Paid = true;
            Start();
            OpenFlickr();
            Do("type TitleText Harbour");
            Do("type DescriptionText Boats at dawn");
            Do("type TagsText sea, boats");
            Do("uncheck CheckIsFamily");
            // Enter moves focus from title to description, then to tags, then to the Upload
            // button.
            Assert.Contains("box DescriptionText \"Boats at dawn\" (focused)", Do("key TitleText Enter"));
            Assert.Contains("box TagsText \"sea, boats\" (focused)", Do("key DescriptionText Enter"));
            Assert.Contains("button UploadButton \"Upload\" (focused)", Do("key TagsText Enter"));

            Do("tap UploadButton");
            Until(() => _phone.Page is PreviewPage);
            // Upload writes two files in sorted order: the picture, whose length matches
            // LastPicture, and a text file of the fields.
            var files = Folder("Flickr");
            Assert.Equal(Global.LastPicture.Length, new FileInfo(files[0]).Length);
            var text = File.ReadAllText(files[1]);
            Assert.Contains("title: Harbour\n", text);
            Assert.Contains("tags: sea, boats\n", text);
            // Only family was unchecked, so public and friend stay True.
            Assert.Contains("public: True\nfamily: False\nfriend: True", text);
            Assert.Contains("Share\tFlickr", Log);

            Start();
            // After a restart the page is opened directly with a token, showing that the texts and
            // the family choice were kept.
            _phone.Page.NavigationService.Navigate(new Uri("/ShareOnFlickrPage.xaml?token=t", UriKind.Relative));
            var screen = Do("wait 100");
            Assert.Contains("box TitleText \"Harbour\"", screen);
            Assert.Contains("box DescriptionText \"Boats at dawn\"", screen);
            Assert.Contains("check CheckIsFamily [ ] Family", screen);
        }

        [Fact]
        public void UploadWithoutATokenShowsTheErrorAndEnablesUploadAgain()
        {
            Start(camera: false);
            // With no camera, a three-byte picture is set directly, and the empty token leads to
            // the error below.
            Global.LastPicture = new MemoryStream(new byte[] { 1, 2, 3 });
            _phone.Page.NavigationService.Navigate(new Uri("/ShareOnFlickrPage.xaml?token=", UriKind.Relative));
            _phone.Run(100);
            var screen = Do("tap UploadButton");
            // Screens from each step are appended, since the error may appear in any step before
            // the condition holds.
            Until(() => (screen += _phone.Screen()).Contains("照片上传时出现错误"));

            screen = Do("wait 100");
            Assert.Contains("== ShareOnFlickrPage", screen);
            // The newline check makes sure the button line has no disabled suffix once the error
            // has been shown.
            Assert.Contains("button UploadButton \"Upload\"\n", screen.Replace("\r", ""));
            Assert.Empty(Folder("Flickr"));
        }
    }
}
