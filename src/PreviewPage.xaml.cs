/*
 * Shows the picture last captured and whether it was saved to the camera roll, reading both from
 * Global each time the page is navigated to. The Share button moves on to SharePage.
 */
using System;
using System.IO;
using Microsoft.Phone;
using Microsoft.Phone.Controls;

namespace CameraShow
{
    public partial class PreviewPage : PhoneApplicationPage
    {
        public PreviewPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Shows the last captured picture; the stream is rewound for the pages that read it next.
            if (Global.LastPicture != null)
            {
                // Rewinding first lets the decoder read the whole JPEG even if an earlier reader
                // left the stream at its end.
                Global.LastPicture.Seek(0, SeekOrigin.Begin);
                PictureImage.Source = PictureDecoder.DecodeJpeg(Global.LastPicture);
                Global.LastPicture.Seek(0, SeekOrigin.Begin);
            }

            SavedText.Text = Global.LastPictureSaved ? "Saved to the camera roll" : "Not saved to the camera roll";
        }

        private void ShareButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/SharePage.xaml", UriKind.Relative));
        }
    }
}
