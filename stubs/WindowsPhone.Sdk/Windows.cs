// Stand-in for Silverlight's System.Windows core (application, elements, dispatcher, message box)
// as the Windows Phone 7.1 SDK offers it; called members only. Application.LoadComponent builds
// the element tree from the XAML embedded in the app's assembly.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public override string ToString() { return Width + "x" + Height; }
    }

    public class RoutedEventArgs : EventArgs { }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class ApplicationServiceContext { }

    /// <summary>Keyed resources; a missing key reads as null, as in Silverlight.</summary>
    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> _items = new Dictionary<object, object>();
        public object this[object key]
        {
            get { object value; return _items.TryGetValue(key, out value) ? value : null; }
            set { _items[key] = value; }
        }
        /// <summary>
        /// Add overwrites an existing key here, while Silverlight's ResourceDictionary.Add throws
        /// ArgumentException for a key that is already present.
        /// </summary>
        public void Add(object key, object value) { _items[key] = value; }
        internal object KeyOf(object value) { return _items.FirstOrDefault(p => p.Value == value).Key; }
    }

    public class Style { }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get; set; }
        public event EventHandler<Input.GestureEventArgs> Tap;
        internal void RaiseTap() { if (Tap != null) Tap(this, new Input.GestureEventArgs()); }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> Names;

        public FrameworkElement() { Resources = new ResourceDictionary(); }
        public string Name { get; set; }
        public object Tag { get; set; }
        /// <summary>
        /// Width and Height start at 0 here, while Silverlight's default for both is NaN, meaning
        /// automatic size.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }
        public Style Style { get; set; }
        public ResourceDictionary Resources { get; private set; }
        public event EventHandler<RoutedEventArgs> Loaded;

        /// <summary>
        /// Looks only in the names that LoadComponent stored on this element, so any element not
        /// passed to LoadComponent finds nothing. Silverlight's FindName searches the whole XAML
        /// namescope the element belongs to.
        /// </summary>
        public object FindName(string name)
        {
            object found = null;
            if (Names != null) Names.TryGetValue(name, out found);
            return found;
        }

        internal virtual void RaiseLoaded() { if (Loaded != null) Loaded(this, new RoutedEventArgs()); }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; private set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public UIElement RootVisual { get; set; }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }
    }

    public class Deployment
    {
        internal static Deployment Instance = new Deployment();
        public static Deployment Current { get { return Instance; } }
        public Dispatcher Dispatcher { get; internal set; }
    }

    /// <summary>Shows nothing itself: the phone prints each message with its next screen and answers OK.</summary>
    public static class MessageBox
    {
        internal static readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string>();

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Shown.Enqueue("message [" + caption + "] " + messageBoxText.Trim());
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>Work queued for the UI thread, which the phone runs on its main thread.</summary>
    public class Dispatcher
    {
        private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        private readonly AutoResetEvent _queued = new AutoResetEvent(false);

        internal Action<Exception> Unhandled;

        /// <summary>
        /// Returns nothing, unlike Silverlight's BeginInvoke, which returns a DispatcherOperation.
        /// Queued work runs only while Run is pumping, and on the thread that calls Run.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            _queue.Enqueue(a);
            _queued.Set();
        }

        /// <summary>Runs queued work until the deadline, or until stop answers true.</summary>
        internal void Run(int milliseconds, Func<bool> stop)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
            Action work;
            while (!(stop != null && stop()) && DateTime.UtcNow < deadline)
            {
                if (_queue.TryDequeue(out work))
                {
                    // An exception from queued work goes to Unhandled, or leaves Run when
                    // Unhandled is not set. Silverlight instead raises
                    // Application.UnhandledException.
                    try { work(); }
                    catch (Exception e) { if (Unhandled == null) throw; Unhandled(e); }
                }
                else
                    _queued.WaitOne(TimeSpan.FromMilliseconds(Math.Max(1, Math.Min(20, (deadline - DateTime.UtcNow).TotalMilliseconds))));
            }
        }
    }
}

namespace System.Windows.Markup
{
    /// <summary>Names the property that child elements of this type go into.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>Builds an element tree from XAML: named elements, handlers wired by name, property
    /// elements, content, {StaticResource}. Attributes with no property here are skipped.</summary>
    internal static class XamlLoader
    {
        private const string ClrNamespace = "clr-namespace:";

        public static void Load(object component, Uri resourceLocator)
        {
            var path = resourceLocator.OriginalString;
            var resource = path.Substring(path.IndexOf(";component/", StringComparison.Ordinal) + 11);
            using (var stream = component.GetType().Assembly.GetManifestResourceStream(resource))
            {
                var names = new Dictionary<string, object>();
                Apply(component, XElement.Load(stream), component, names);
                if (component is FrameworkElement) ((FrameworkElement)component).Names = names;
            }
        }

        /// <summary>The x:Class of an embedded XAML file, which is how a page path finds its type.</summary>
        public static Type ClassOf(Assembly assembly, string resource)
        {
            using (var stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream == null) return null;
                var name = (string)XElement.Load(stream).Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
                return name == null ? null : assembly.GetType(name);
            }
        }

        /// <summary>The children of an element, through its content property.</summary>
        public static IEnumerable<object> Children(object element)
        {
            var attribute = element.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
            var value = attribute == null ? null : element.GetType().GetProperty(attribute.Name).GetValue(element);
            if (value is IList) return ((IList)value).Cast<object>();
            return value == null ? Enumerable.Empty<object>() : new[] { value };
        }

        private static void Apply(object target, XElement element, object root, Dictionary<string, object> names)
        {
            foreach (var attribute in element.Attributes())
            {
                var name = attribute.Name.LocalName;
                // Attached properties such as Grid.Row have a dot in their names and are skipped
                // here, whereas Silverlight's XAML parser applies them.
                if (attribute.IsNamespaceDeclaration || name == "Class" || name.Contains('.')) continue;
                if (name == "Name")
                {
                    names[attribute.Value] = target;
                    if (target is FrameworkElement) ((FrameworkElement)target).Name = attribute.Value;
                    continue;
                }
                SetMember(target, name, attribute.Value, root);
            }

            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot < 0)
                {
                    var value = Create(child, root, names);
                    if (value != null) AddContent(target, value);
                    continue;
                }
                var property = target.GetType().GetProperty(name.Substring(dot + 1));
                if (property == null) continue;
                foreach (var item in child.Elements())
                {
                    var value = Create(item, root, names);
                    if (value == null) continue;
                    if (property.GetValue(target) is IList) ((IList)property.GetValue(target)).Add(value);
                    else property.SetValue(target, value);
                }
            }
        }

        private static object Create(XElement element, object root, Dictionary<string, object> names)
        {
            var type = ResolveType(element.Name);
            // An element whose type cannot be resolved is dropped along with its whole subtree,
            // while Silverlight's XAML parser throws XamlParseException for an unknown type.
            if (type == null) return null;
            var value = Activator.CreateInstance(type);
            Apply(value, element, root, names);
            return value;
        }

        private static void AddContent(object parent, object child)
        {
            var attribute = parent.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
            if (attribute == null) return;
            var property = parent.GetType().GetProperty(attribute.Name);
            if (property.GetValue(parent) is IList) ((IList)property.GetValue(parent)).Add(child);
            else property.SetValue(parent, child);
        }

        private static void SetMember(object target, string name, string text, object root)
        {
            var type = target.GetType();
            var handler = type.GetEvent(name);
            if (handler != null)
            {
                var method = root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, root, method));
                return;
            }
            var property = type.GetProperty(name);
            if (property == null || !property.CanWrite) return;
            // A StaticResource key is looked up only in the application's resources, not in the
            // Resources of the element or its ancestors, which Silverlight searches first. A
            // missing key gives null, and the property stays unset.
            object value = text.StartsWith("{StaticResource ")
                ? Application.Current.Resources[text.Substring(16).TrimEnd('}').Trim()]
                : Convert(text, property.PropertyType);
            if (value != null && property.PropertyType.IsInstanceOfType(value)) property.SetValue(target, value);
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(double) || type == typeof(int) || type == typeof(bool))
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (type == typeof(bool?)) return bool.Parse(text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            // Types with no case here, such as brushes, thicknesses or colours, give null, and the
            // attribute is then ignored. Silverlight converts such text with its type converters.
            return null;
        }

        private static Type ResolveType(XName name)
        {
            var ns = name.NamespaceName;
            var candidates = ns.StartsWith(ClrNamespace)
                ? new[] { ns.Substring(ClrNamespace.Length).Split(';')[0] }
                : new[] { "System.Windows.Controls", "System.Windows.Media" };
            if (ns.Contains(";assembly="))
            {
                try { Assembly.Load(ns.Substring(ns.IndexOf(";assembly=", StringComparison.Ordinal) + 10)); }
                catch (System.IO.IOException) { }
            }
            return (from n in candidates
                    from assembly in AppDomain.CurrentDomain.GetAssemblies()
                    let type = assembly.GetType(n + "." + name.LocalName)
                    where type != null
                    select type).FirstOrDefault();
        }
    }
}
