/*
 * Ties the auto-save check box to Global.AutoSaveToCameraRoll: the constructor loads the stored
 * value, and the Checked and Unchecked handlers write each change back.
 */
using System.Windows;
using Microsoft.Phone.Controls;

namespace CameraShow
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        public SettingsPage()
        {
            InitializeComponent();

            CheckAutoSave.IsChecked = Global.AutoSaveToCameraRoll;
        }

        private void CheckAutoSave_Checked(object sender, RoutedEventArgs e)
        {
            Global.AutoSaveToCameraRoll = true;
        }

        private void CheckAutoSave_Unchecked(object sender, RoutedEventArgs e)
        {
            Global.AutoSaveToCameraRoll = false;
        }
    }
}
