using System.Windows;
using Microsoft.Phone.Controls;

namespace CameraShow
{
    public partial class App : Application
    {
        /// <summary>
        /// The root frame of the app; the phone navigates it to the start page of the manifest.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        // Constructor
        public App()
        {
            // Loads App.xaml, whose lifetime objects include AnalyticsService.
            InitializeComponent();

            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
        }
    }
}
