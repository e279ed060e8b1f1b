using System.Windows.Controls;
using System.Windows.Media;

namespace CameraShow
{
    /// <summary>
    /// One live effect tile of MainPage: Source is the bitmap shown and Angle turns it.
    /// </summary>
    public partial class TilePreview : UserControl
    {
        public TilePreview()
        {
            InitializeComponent();
        }

        public ImageSource Source
        {
            get { return PreviewImage.Source; }
            set { PreviewImage.Source = value; }
        }

        public double Angle
        {
            get { return PreviewTransform.Angle; }
            set { PreviewTransform.Angle = value; }
        }
    }
}
