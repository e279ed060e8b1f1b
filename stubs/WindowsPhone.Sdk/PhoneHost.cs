// Stand-in for the phone itself (the host): starts the app and its lifetime services, opens the start
// page named in WMAppManifest.xml, runs the UI dispatcher on the calling thread, turns typed gestures
// into the events a phone raises and prints the screen as text. stubs/Phone and the tests drive it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Devices;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone
{
    public class PhoneHost
    {
        private readonly string _outDirectory;
        private readonly List<string> _notes = new List<string>();
        private PhoneApplicationFrame _frame;
        private PageOrientation _orientation = PageOrientation.PortraitUp;

        /// <summary>The phone's storage folder: CameraRoll/, Flickr/, settings and the analytics log.</summary>
        public static string StorageDirectory { get; private set; }

        /// <summary>A camera or front camera of null means the phone has none.</summary>
        public PhoneHost(string camera, string frontCamera, string storage, string outDirectory)
        {
            Camera.Pictures[CameraType.Primary] = camera;
            Camera.Pictures[CameraType.FrontFacing] = frontCamera;
            StorageDirectory = Directory.CreateDirectory(storage ?? "phone").FullName;
            _outDirectory = outDirectory ?? ".";
            Deployment.Instance = new Deployment { Dispatcher = new Dispatcher { Unhandled = e => Note("unhandled: " + e.Message) } };
            CompositionHost.Container = null;
            Control.Focused = null;
            string message;
            while (MessageBox.Shown.TryDequeue(out message)) { }
        }

        /// <summary>How long the dispatcher runs after each gesture.</summary>
        public int StepMilliseconds { get; set; } = 300;
        public bool IsClosed { get; private set; }
        public Application Application { get; private set; }
        public PhoneApplicationPage Page { get { return _frame == null ? null : _frame.Content as PhoneApplicationPage; } }

        public string Start(Func<Application> createApplication)
        {
            Application = createApplication();
            var theme = Application.Resources;
            // Only these few theme keys are given, while a real phone supplies many more theme
            // resources. Any other Phone* resource that the XAML names reads as null, so SetMember
            // leaves that property unset.
            theme.Add("PhoneTextNormalStyle", new Style());
            theme.Add("PhoneTextSubtleStyle", new Style());
            theme.Add("PhoneTextTitle1Style", new Style());
            theme.Add("PhoneFontFamilyNormal", "Segoe WP");
            theme.Add("PhoneFontSizeNormal", 20.0);
            theme.Add("PhoneForegroundBrush", new Brush());
            foreach (var service in Application.ApplicationLifetimeObjects.OfType<IApplicationService>())
                service.StartService(new ApplicationServiceContext());

            _frame = (PhoneApplicationFrame)Application.RootVisual;
            _frame.NavigationFailed += (s, e) => { Note("navigation failed: " + e.Uri + ": " + e.Exception.Message); e.Handled = true; };
            _frame.Navigated += (s, e) => Orient((PhoneApplicationPage)e.Content);
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
            var start = (string)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage");
            _frame.Navigate(new Uri("/" + start, UriKind.Relative));
            Run(StepMilliseconds);
            return Screen();
        }

        /// <summary>Runs one gesture, then the dispatcher a short while, and returns the screen.</summary>
        public string Do(string gesture)
        {
            var words = gesture.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || IsClosed) return "";
            int wait = StepMilliseconds;
            try
            {
                switch (words[0])
                {
                    case "tap":
                        var element = Find(words[1]);
                        if (element is Button) ((Button)element).RaiseClick();
                        else ((UIElement)element).RaiseTap();
                        break;
                    case "appbar":
                        ((Shell.ApplicationBarMenuItem)Page.ApplicationBar.Buttons[int.Parse(words[1])]).RaiseClick();
                        break;
                    case "menu":
                        ((Shell.ApplicationBarMenuItem)Page.ApplicationBar.MenuItems[int.Parse(words[1])]).RaiseClick();
                        break;
                    case "type":
                        var box = (TextBox)Find(words[1]);
                        if (box.Focus()) box.Text = words.Length > 2 ? words[2] : "";
                        else Note(words[1] + " is disabled");
                        break;
                    case "key":
                        ((Control)Find(words[1])).RaiseKeyDown((Key)Enum.Parse(typeof(Key), words[2]));
                        break;
                    case "check":
                    case "uncheck":
                        var check = (CheckBox)Find(words[1]);
                        if (check.IsEnabled) check.IsChecked = words[0] == "check";
                        break;
                    case "swipe":
                        Elements(Page).OfType<Pivot>().First().SelectedIndex = int.Parse(words[1]) - 1;
                        break;
                    case "rotate":
                        // A real phone can also report LandscapeRight and PortraitDown, but a
                        // rotate gesture here only ever gives LandscapeLeft or PortraitUp.
                        _orientation = words[1] == "landscape" ? PageOrientation.LandscapeLeft : PageOrientation.PortraitUp;
                        Orient(Page);
                        break;
                    case "shutter":
                        CameraButtons.Raise(words[1]);
                        break;
                    case "back":
                        var cancel = new CancelEventArgs();
                        Page.BackKeyPress(cancel);
                        if (cancel.Cancel) break;
                        if (_frame.CanGoBack) _frame.GoBack();
                        else Close();
                        break;
                    case "wait":
                        wait = int.Parse(words[1]);
                        break;
                    case "shot":
                        Directory.CreateDirectory(_outDirectory);
                        var images = Images();
                        foreach (var shown in images)
                            Skia.SavePng(shown.Value, Path.Combine(_outDirectory, shown.Key + ".png"));
                        Note("shot: " + string.Join(", ", images.Select(i => i.Key + ".png")) + " in " + Path.GetFullPath(_outDirectory));
                        break;
                    default:
                        Note("unknown gesture: " + gesture);
                        break;
                }
            }
            catch (Exception e)
            {
                Note("gesture failed: " + gesture + ": " + e.Message);
            }
            if (!IsClosed) Run(wait);
            return Screen();
        }

        public void Run(int milliseconds) { Deployment.Current.Dispatcher.Run(milliseconds, null); }

        /// <summary>Runs the dispatcher until condition holds or the time is up; answers the condition.</summary>
        public bool RunUntil(Func<bool> condition, int milliseconds)
        {
            Deployment.Current.Dispatcher.Run(milliseconds, condition);
            return condition();
        }

        /// <summary>Leaves the current page as the phone does when the app closes, and stops the services.</summary>
        public void Close()
        {
            if (IsClosed) return;
            _frame.Leave();
            Run(200);
            IsClosed = true;
            foreach (var service in Application.ApplicationLifetimeObjects.OfType<IApplicationService>())
                service.StopService();
            Note("the app has closed");
        }

        public string Screen()
        {
            var screen = new StringBuilder();
            var page = Page;
            if (page != null && !IsClosed)
            {
                screen.AppendLine("== " + page.GetType().Name + ((page.Orientation & PageOrientation.Portrait) != 0 ? " (portrait)" : " (landscape)"));
                Describe(page, page, null, screen);
                var bar = page.ApplicationBar;
                for (int i = 0; bar != null && i < bar.Buttons.Count; i++)
                {
                    var button = (Shell.ApplicationBarIconButton)bar.Buttons[i];
                    screen.AppendLine("  appbar " + i + ": " + button.Text + (button.IsEnabled ? "" : " (disabled)") + " " + button.IconUri);
                }
                for (int i = 0; bar != null && i < bar.MenuItems.Count; i++)
                    screen.AppendLine("  menu " + i + ": " + ((Shell.ApplicationBarMenuItem)bar.MenuItems[i]).Text);
                var camera = Camera.Latest;
                if (camera != null && !camera.Disposed)
                    screen.AppendLine("  camera: " + camera.CameraType + " " + camera.Resolution + " flash " + camera.FlashMode + (camera.Focusing ? " focusing" : ""));
            }
            string message;
            while (MessageBox.Shown.TryDequeue(out message)) screen.AppendLine("  " + message);
            lock (_notes)
            {
                foreach (var note in _notes) screen.AppendLine("  " + note);
                _notes.Clear();
            }
            return screen.ToString();
        }

        private void Note(string note)
        {
            lock (_notes) _notes.Add(note);
        }

        private object Find(string name)
        {
            var found = Page.FindName(name);
            if (found == null) throw new ArgumentException("no element named " + name);
            return found;
        }

        /// <summary>A page that supports the phone's orientation takes it and raises OrientationChanged.</summary>
        private void Orient(PhoneApplicationPage page)
        {
            bool portrait = (_orientation & PageOrientation.Portrait) != 0;
            bool supported = ((int)page.SupportedOrientations & (portrait ? 1 : 2)) != 0;
            if (supported && ((page.Orientation & PageOrientation.Portrait) != 0) != portrait)
                page.ChangeOrientation(_orientation);
        }

        private static IEnumerable<object> Elements(object element)
        {
            return new[] { element }.Concat(XamlLoader.Children(element).SelectMany(Elements));
        }

        /// <summary>The bitmaps shown, each under the name of its element or of the nearest named one around it.</summary>
        private List<KeyValuePair<string, WriteableBitmap>> Images()
        {
            var found = new List<KeyValuePair<string, WriteableBitmap>>();
            Describe(Page, Page, null, null, found);
            return found;
        }

        private static void Describe(PhoneApplicationPage page, object element, string named, StringBuilder screen, List<KeyValuePair<string, WriteableBitmap>> images = null)
        {
            if (element is UIElement && ((UIElement)element).Visibility == Visibility.Collapsed) return;
            var framework = element as FrameworkElement;
            var own = framework != null && framework.Name != null && page.FindName(framework.Name) == element ? framework.Name : null;
            named = own ?? named;
            string line = null;
            var state = (element is Control && !((Control)element).IsEnabled ? " (disabled)" : "") + (element == Control.Focused ? " (focused)" : "");
            if (element is TextBlock)
                line = "text " + own + " \"" + ((TextBlock)element).Text + "\" " + Application.Current.Resources.KeyOf(((TextBlock)element).Style);
            else if (element is TextBox)
                line = "box " + own + " \"" + ((TextBox)element).Text + "\"";
            else if (element is CheckBox)
                line = "check " + own + (((CheckBox)element).IsChecked == true ? " [x] " : " [ ] ") + ((CheckBox)element).Content;
            else if (element is Button)
                line = "button " + own + " \"" + ((Button)element).Content + "\"";
            else if (element is ProgressBar)
                line = "progress " + own;
            else if (element is Pivot)
                line = "pivot " + own + " page " + (((Pivot)element).SelectedIndex + 1) + " of " + ((Pivot)element).Items.Count;
            else if (element is Image && ((Image)element).Source is WriteableBitmap)
            {
                var bitmap = (WriteableBitmap)((Image)element).Source;
                var turn = ((Image)element).RenderTransform as RotateTransform;
                line = "image " + named + " " + bitmap.PixelWidth + "x" + bitmap.PixelHeight + (turn != null && turn.Angle != 0 ? " turned " + turn.Angle : "");
                if (images != null) images.Add(new KeyValuePair<string, WriteableBitmap>(named, bitmap));
            }
            if (line != null && screen != null) screen.AppendLine("  " + line.Replace("  ", " ") + state);
            var children = element is Pivot ? new[] { ((Pivot)element).SelectedItem } : XamlLoader.Children(element);
            foreach (var child in children.Where(c => c != null)) Describe(page, child, named, screen, images);
        }
    }
}
