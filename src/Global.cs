using System.IO;
using System.Windows.Media;
using Microsoft.Devices;
using Microsoft.Phone.Marketplace;
using CameraShow.Effects;
using WP7.Thumba.Utils;

namespace CameraShow
{
    /// <summary>
    /// State shared by the pages for the lifetime of the app.
    /// </summary>
    public static class Global
    {
        public static PhotoCamera Camera { get; set; }

        public static bool IsCameraInitialized { get; set; }

        public static CameraType LastCameraTypeAccessed { get; set; } = CameraType.Primary;

        // Flash cycles Auto, On, Off on CameraEffectPage, starting at Auto.
        public static FlashMode LastFlashModeAccessed { get; set; } = FlashMode.Auto;

        public static VideoBrush ViewFinderBrush { get; set; } = new VideoBrush();

        public static int LastMainPageIndex { get; set; }

        public static EffectOption CurrentEffect { get; set; }

        /// <summary>
        /// Kept across starts, the way ShareOnFlickrPage keeps its values.
        /// </summary>
        public static bool AutoSaveToCameraRoll
        {
            get
            {
                return Settings.Current.GetValue("AutoSaveToCameraRoll", true);
            }
            set
            {
                Settings.Current.SetValue("AutoSaveToCameraRoll", value);
            }
        }

        public static bool IsTrial
        {
            get
            {
                return new LicenseInformation().IsTrial();
            }
        }

        /// <summary>
        /// The last captured picture, with the effect applied, as a JPEG stream.
        /// </summary>
        public static Stream LastPicture { get; set; }

        public static bool LastPictureSaved { get; set; }
    }
}
