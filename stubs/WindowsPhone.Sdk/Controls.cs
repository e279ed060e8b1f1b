// Stand-in for Silverlight's System.Windows.Controls and System.Windows.Input as the Windows Phone
// 7.1 SDK offers them; called members only, no layout or drawing.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Input
{
    public enum Key { None = 0, Enter = 3 }

    public class GestureEventArgs : RoutedEventArgs { }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; private set; }
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class TextChangedEventArgs : RoutedEventArgs { }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class Control : FrameworkElement
    {
        /// <summary>The element that last took focus, which the phone shows on its screen.</summary>
        internal static Control Focused;

        public bool IsEnabled { get; set; } = true;
        public event EventHandler<KeyEventArgs> KeyDown;

        public bool Focus()
        {
            if (!IsEnabled) return false;
            Focused = this;
            return true;
        }

        internal void RaiseKeyDown(Key key) { if (KeyDown != null) KeyDown(this, new KeyEventArgs(key)); }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Page : UserControl { }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new List<UIElement>(); }
        public IList<UIElement> Children { get; private set; }
    }

    public class Grid : Panel { }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class ScrollViewer : ContentControl { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        private string _text = "";

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? "";
                if (TextChanged != null) TextChanged(this, new TextChangedEventArgs());
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Button : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;
        internal void RaiseClick() { if (Click != null && IsEnabled) Click(this, new RoutedEventArgs()); }
    }

    public class CheckBox : ContentControl
    {
        private bool? _isChecked = false;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                // Setting null raises Unchecked in this stub, unlike Silverlight's CheckBox, which
                // raises Indeterminate for null.
                var handler = value == true ? Checked : Unchecked;
                if (handler != null) handler(this, new RoutedEventArgs());
            }
        }

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public ItemsControl() { Items = new List<object>(); }
        public IList<object> Items { get; private set; }
    }
}
