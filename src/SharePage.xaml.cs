/*
 * Starts Flickr sign-in from the Flickr button. On success it opens ShareOnFlickrPage with the
 * escaped token in the query string; on error it shows the error message in a message box.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using WP7.Thumba.Sharing;

namespace CameraShow
{
    public partial class SharePage : PhoneApplicationPage
    {
        public SharePage()
        {
            InitializeComponent();
        }

        private void FlickrButton_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until the sign-in reply arrives, so a second tap cannot
            // start another sign-in.
            FlickrButton.IsEnabled = false;

            // Signs in, then hands the token to ShareOnFlickrPage in the query string.
            FlickrApi.Instance.SignInAsync((result) =>
            {
                // Page controls and navigation are touched only on the dispatcher's thread, since
                // the callback is not assumed to run there.
                Dispatcher.BeginInvoke(() =>
                {
                    FlickrButton.IsEnabled = true;

                    if (result.HasError == false)
                        NavigationService.Navigate(new Uri("/ShareOnFlickrPage.xaml?token=" + Uri.EscapeDataString(result.Result), UriKind.Relative));
                    else
                        MessageBox.Show(result.Error.Message, "CAMERA SHOW", MessageBoxButton.OK);
                });
            });
        }
    }
}
