/*
 * Builds the About page and sets VersionText to "version " followed by what Client.GetVersion
 * returns.
 */
using Microsoft.Phone.Controls;

namespace CameraShow
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();

            VersionText.Text = "version " + WP7.Cydemex.Utils.Client.GetVersion();
        }
    }
}
