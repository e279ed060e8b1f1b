// Stand-in for the Windows Phone 7.1 page model: System.Windows.Navigation, Microsoft.Phone.Controls
// (pages, frame, pivot), Microsoft.Phone.Shell (application bar) and Microsoft.Phone.Marketplace
// (licence); called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Only New and Back exist here; Silverlight's NavigationMode also has Forward and Refresh,
    /// which this frame never produces.
    /// </summary>
    public enum NavigationMode { New, Back }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, object content, NavigationMode mode) { Uri = uri; Content = content; NavigationMode = mode; }
        public Uri Uri { get; private set; }
        public object Content { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public class JournalEntry
    {
        public JournalEntry(Uri source) { Source = source; }
        public Uri Source { get; private set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { _frame = frame; }
        public bool Navigate(Uri source) { return _frame.Navigate(source); }
        public void GoBack() { _frame.GoBack(); }
        public JournalEntry RemoveBackEntry() { return _frame.RemoveBackEntry(); }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : Page
    {
        public PageOrientation Orientation { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void NavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
        internal void BackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }

        internal void ChangeOrientation(PageOrientation orientation)
        {
            Orientation = orientation;
            if (OrientationChanged != null) OrientationChanged(this, new OrientationChangedEventArgs(orientation));
        }
    }

    /// <summary>Pages are found by their XAML path in the app's assembly; navigation runs on the
    /// dispatcher, as on the phone.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly List<Uri> _backStack = new List<Uri>();

        public PhoneApplicationFrame() { NavigationService = new NavigationService(this); }

        internal NavigationService NavigationService { get; private set; }
        public Uri CurrentSource { get; private set; }
        public bool CanGoBack { get { return _backStack.Count > 0; } }
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Go(source, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("There is no entry in the back stack.");
            Dispatcher.BeginInvoke(() => Go(_backStack[_backStack.Count - 1], NavigationMode.Back));
        }

        public JournalEntry RemoveBackEntry()
        {
            if (!CanGoBack) throw new InvalidOperationException("There is no entry in the back stack.");
            var entry = new JournalEntry(_backStack[_backStack.Count - 1]);
            _backStack.RemoveAt(_backStack.Count - 1);
            return entry;
        }

        /// <summary>Leaves the current page as when the app closes.</summary>
        internal void Leave()
        {
            var page = Content as PhoneApplicationPage;
            if (page == null) return;
            var external = new Uri("app://external/");
            page.NavigatingFrom(new NavigatingCancelEventArgs(external, NavigationMode.New));
            page.NavigatedFrom(new NavigationEventArgs(external, null, NavigationMode.New));
        }

        private void Go(Uri source, NavigationMode mode)
        {
            var parts = source.OriginalString.Split(new[] { '?' }, 2);
            var type = XamlLoader.ClassOf(Application.Current.GetType().Assembly, parts[0].TrimStart('/'));
            if (type == null)
            {
                var failed = new NavigationFailedEventArgs(source, new InvalidOperationException("No XAML was found at the location '" + parts[0] + "'."));
                if (NavigationFailed != null) NavigationFailed(this, failed);
                if (!failed.Handled) throw failed.Exception;
                return;
            }

            var old = Content as PhoneApplicationPage;
            if (old != null)
            {
                var leaving = new NavigatingCancelEventArgs(source, mode);
                old.NavigatingFrom(leaving);
                if (leaving.Cancel) return;
            }

            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            if (mode == NavigationMode.Back) _backStack.RemoveAt(_backStack.Count - 1);
            else if (CurrentSource != null) _backStack.Add(CurrentSource);

            var args = new NavigationEventArgs(source, page, mode);
            if (old != null) old.NavigatedFrom(args);
            page.NavigationService = NavigationService;
            page.NavigationContext = new NavigationContext(parts.Length < 2 ? new Dictionary<string, string>() :
                parts[1].Split('&').Select(p => p.Split(new[] { '=' }, 2))
                    .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : ""));
            Content = page;
            CurrentSource = source;
            page.NavigatedTo(args);
            if (Navigated != null) Navigated(this, args);
            Dispatcher.BeginInvoke(() => RaiseLoaded(page));
        }

        private static void RaiseLoaded(object element)
        {
            if (element is FrameworkElement) ((FrameworkElement)element).RaiseLoaded();
            foreach (var child in XamlLoader.Children(element)) RaiseLoaded(child);
        }
    }

    public class PivotItem : ContentControl { }

    public class PivotItemEventArgs : EventArgs
    {
        public PivotItemEventArgs(PivotItem item) { Item = item; }
        public PivotItem Item { get; private set; }
    }

    /// <summary>Swiping changes SelectedIndex: the old item unloads, the selection changes, and the
    /// new item is loaded on the dispatcher.</summary>
    public class Pivot : ItemsControl
    {
        private int _selectedIndex;
        private bool _loaded;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;
        public event EventHandler<PivotItemEventArgs> UnloadingPivotItem;

        public object SelectedItem { get { return Items.Count == 0 ? null : Items[_selectedIndex]; } }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value == _selectedIndex) return;
                if (value < 0 || value >= Items.Count) throw new ArgumentOutOfRangeException("value");
                if (_loaded && UnloadingPivotItem != null) UnloadingPivotItem(this, new PivotItemEventArgs(SelectedItem as PivotItem));
                _selectedIndex = value;
                if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs());
                if (_loaded) LoadSelectedItem();
            }
        }

        internal override void RaiseLoaded()
        {
            base.RaiseLoaded();
            _loaded = true;
            LoadSelectedItem();
        }

        private void LoadSelectedItem()
        {
            var item = SelectedItem as PivotItem;
            Dispatcher.BeginInvoke(() => { if (LoadedPivotItem != null) LoadedPivotItem(this, new PivotItemEventArgs(item)); });
        }
    }
}

namespace Microsoft.Phone.Shell
{
    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public ApplicationBar()
        {
            Buttons = new List<object>();
            MenuItems = new List<object>();
        }

        public IList<object> Buttons { get; private set; }
        public IList<object> MenuItems { get; private set; }
        /// <summary>
        /// IsVisible and IsMenuEnabled start false here because nothing sets them, while the
        /// phone's ApplicationBar starts with both true.
        /// </summary>
        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { IsEnabled = true; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; }
        public event EventHandler Click;
        internal void RaiseClick() { if (Click != null && IsEnabled) Click(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>Answers trial (unpaid): nothing on the phone changes that; only a test's own call
    /// of the internal Paid flag does.</summary>
    public sealed class LicenseInformation
    {
        internal static bool Paid;

        public bool IsTrial() { return !Paid; }
    }
}
