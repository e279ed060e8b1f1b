/*
 * Uploads the picture held in Global.LastPicture to Flickr through FlickrApi.Instance, using the
 * auth token passed in the "token" query string. Title, description, tags and the three sharing
 * flags live in Settings, so each edit is saved at once and restored on load. In trial mode, fixed
 * texts are shown, the text boxes are disabled and nothing typed is saved. During an upload the
 * button is disabled and a progress bar shows until the callback restores them on the UI thread;
 * on success the page records an analytics event and goes back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using WP7.Thumba.Utils;
using WP7.Thumba.Sharing;
using FlickrNet;
using System.Windows.Threading;

namespace CameraShow
{
    public partial class ShareOnFlickrPage : PhoneApplicationPage
    {
        public ShareOnFlickrPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set only in OnNavigatedTo from the query string, and copied to FlickrApi.Instance, which
        /// does the upload with it.
        /// </summary>
        private String AuthToken { get; set; }

        /// <summary>
        /// Read from and written to Settings on each access rather than cached, so earlier text is
        /// back after the page is left; it is empty when nothing was saved. Description and Tags
        /// below follow the same pattern.
        /// </summary>
        private String PictureTitle
        {
            get
            {
                return Settings.Current.GetValue("ShareOnFlickrPageTitle", String.Empty);
            }
            set
            {
                Settings.Current.SetValue("ShareOnFlickrPageTitle", value);
            }
        }

        private String Description
        {
            get
            {
                return Settings.Current.GetValue("ShareOnFlickrPageDescription", String.Empty);
            }
            set
            {
                Settings.Current.SetValue("ShareOnFlickrPageDescription", value);
            }
        }

        private String Tags
        {
            get
            {
                return Settings.Current.GetValue("ShareOnFlickrPageTags", String.Empty);
            }
            set
            {
                Settings.Current.SetValue("ShareOnFlickrPageTags", value);
            }
        }

        /// <summary>
        /// The three sharing flags default to true until a checkbox change saves a value.
        /// </summary>
        private bool IsPublic
        {
            get
            {
                return Settings.Current.GetValue("ShareOnFlickrPageIsPublic", true);
            }
            set
            {
                Settings.Current.SetValue("ShareOnFlickrPageIsPublic", value);
            }
        }

        private bool IsFamily
        {
            get
            {
                return Settings.Current.GetValue("ShareOnFlickrPageIsFamily", true);
            }
            set
            {
                Settings.Current.SetValue("ShareOnFlickrPageIsFamily", value);
            }
        }

        private bool IsFriend
        {
            get
            {
                return Settings.Current.GetValue("ShareOnFlickrPageIsFriend", true);
            }
            
            set
            {
                Settings.Current.SetValue("ShareOnFlickrPageIsFriend", value);
            }
        }

        /// <summary>
        /// Back is cancelled and always leads to SharePage. Together with RemoveBackEntry here and
        /// in OnNavigatedFrom, this keeps this page and SharePage out of the back stack.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            NavigationService.Navigate(new Uri("/SharePage.xaml", UriKind.Relative));
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                // Removes the most recent back-stack entry, the page that navigated here, so Back
                // does not return to it. Any exception from the call is swallowed so the token is
                // still read.
                NavigationService.RemoveBackEntry();
            }
            catch { }

            // The QueryString indexer throws KeyNotFoundException when the URI carries no token,
            // so every navigation here must include one.
            String authToken = NavigationContext.QueryString["token"];

            AuthToken = authToken;

            FlickrApi.Instance.AuthToken = AuthToken;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Going to SharePage by Back puts this page on the back stack; its entry is removed so
            // Back on SharePage goes on to the page before, not here again.
            if (e.Content is SharePage)
                NavigationService.RemoveBackEntry();
        }

        /// <summary>
        /// Setting Text here fires the TextChanged handlers, which skip saving in trial mode, so
        /// the fixed texts never overwrite the stored ones. Setting IsChecked likewise fires the
        /// checkbox handlers, which only save the value just read.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (Global.IsTrial)
            {
                TitleText.Text = "Camera Show for WP7";
                DescriptionText.Text = "Having a lot of fun with Camera Show for WP7! (http://bit.ly/nBqZTK)";
                TagsText.Text = "camera show, wp7";
            }
            else
            {
                TitleText.Text = PictureTitle;
                DescriptionText.Text = Description;
                TagsText.Text = Tags;
            }

            TitleText.IsEnabled = !Global.IsTrial;
            DescriptionText.IsEnabled = !Global.IsTrial;
            TagsText.IsEnabled = !Global.IsTrial;

            CheckIsPublic.IsChecked = IsPublic;
            CheckIsFamily.IsChecked = IsFamily;
            CheckIsFriend.IsChecked = IsFriend;
        }

        /// <summary>
        /// Enter moves focus from title to description to tags to the upload button. It does so
        /// only while no upload is running, because UploadButton is disabled during one.
        /// </summary>
        private void TitleText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (UploadButton.IsEnabled == true)
                {
                    DescriptionText.Focus();
                    e.Handled = true;
                }
            }
        }

        private void TitleText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!Global.IsTrial)
            {
                PictureTitle = TitleText.Text;
            }
        }

        private void DescriptionText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (UploadButton.IsEnabled == true)
                {
                    TagsText.Focus();
                    e.Handled = true;
                }
            }
        }

        private void DescriptionText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!Global.IsTrial)
            {
                Description = DescriptionText.Text;
            }
        }

        private void TagsText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (UploadButton.IsEnabled == true)
                {
                    UploadButton.Focus();
                    e.Handled = true;
                }
            }
        }

        private void TagsText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!Global.IsTrial)
            {
                Tags = TagsText.Text;
            }
        }

        /// <summary>
        /// Each toggle is written to Settings at once, and UploadButton_Click reads the flags back
        /// from there rather than from the checkboxes.
        /// </summary>
        private void CheckIsPublic_Checked(object sender, RoutedEventArgs e)
        {
            IsPublic = true;
        }

        private void CheckIsPublic_Unchecked(object sender, RoutedEventArgs e)
        {
            IsPublic = false;
        }

        private void CheckIsFamily_Checked(object sender, RoutedEventArgs e)
        {
            IsFamily = true;
        }

        private void CheckIsFamily_Unchecked(object sender, RoutedEventArgs e)
        {
            IsFamily = false;
        }

        private void CheckIsFriend_Checked(object sender, RoutedEventArgs e)
        {
            IsFriend = true;
        }

        private void CheckIsFriend_Unchecked(object sender, RoutedEventArgs e)
        {
            IsFriend = false;
        }

        /// <summary>
        /// The button stays disabled until the upload callback runs, so a second tap cannot start
        /// another upload in the meantime.
        /// </summary>
        private void UploadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UploadButton.IsEnabled = false;
                ProgressBar.IsEnabled = true;
                ProgressBar.Visibility = Visibility.Visible;

                // The work is queued to run after this handler returns. The catch below therefore
                // only covers the lines before this call, not exceptions raised inside the lambda.
                Dispatcher.BeginInvoke(() =>
                {
                    // Rewinds the shared stream so the upload sends the picture from its first
                    // byte, wherever earlier readers left the position.
                    Global.LastPicture.Seek(0, System.IO.SeekOrigin.Begin);

                    // The texts are read when the lambda runs; in trial mode they are the fixed
                    // ones set on load.
                    FlickrApi.Instance.UploadPictureAsync(Global.LastPicture, "CameraShow.jpg",
                        TitleText.Text,
                        DescriptionText.Text,
                        TagsText.Text,
                        IsPublic, IsFamily, IsFriend,
                        ContentType.Photo, SafetyLevel.None, HiddenFromSearch.Visible,
                        (result) =>
                        {
                            // Marshalled back through the dispatcher so the control updates and
                            // message boxes run on the UI thread, whichever thread the callback
                            // arrives on.
                            Dispatcher.BeginInvoke(() =>
                            {
                                Global.LastPicture.Seek(0, System.IO.SeekOrigin.Begin);

                                UploadButton.IsEnabled = true;
                                ProgressBar.IsEnabled = false;
                                ProgressBar.Visibility = Visibility.Collapsed;

                                // On success the share is tracked and GoBack leaves the page. On
                                // error the page stays with its fields intact so the upload can be
                                // retried.
                                if (result.HasError == false)
                                {
                                    MessageBox.Show("Y你的照片已上传成功!                               ", "CAMERA SHOW", MessageBoxButton.OK);
                                    AnalyticsHelper.Instance.Track("Share", "Flickr");

                                    NavigationService.GoBack();
                                }
                                else
                                {
                                    MessageBox.Show("照片上传时出现错误. 请重试!                                                  ", "CAMERA SHOW", MessageBoxButton.OK);
                                }
                            });
                        });
                });
            }
            catch (Exception)
            {
                // Returns the page to its idle state when starting the upload throws.
                UploadButton.IsEnabled = true;
                ProgressBar.IsEnabled = false;
                ProgressBar.Visibility = Visibility.Collapsed;
            }
        }
    }
}
