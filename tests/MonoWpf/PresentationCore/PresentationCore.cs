// Test support for Mono (no PresentationCore there): the WPF types the tested code reaches, with what
// a test run needs of them: no key held, no cursor change, a requery raised at once, plain colours.
using System;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed
    }
}

namespace System.Windows.Input
{
    public static class Keyboard
    {
        public static ModifierKeys Modifiers
        {
            get { return ModifierKeys.None; }
        }
    }

    public sealed class Cursor
    {
    }

    public static class Cursors
    {
        public static Cursor Wait
        {
            get { return new Cursor(); }
        }

        public static Cursor Arrow
        {
            get { return new Cursor(); }
        }
    }

    public static class Mouse
    {
        public static Cursor OverrideCursor { get; set; }
    }

    public static class CommandManager
    {
        public static event EventHandler RequerySuggested;

        public static void InvalidateRequerySuggested()
        {
            EventHandler handler = RequerySuggested;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
    }
}

namespace System.Windows.Media
{
    public abstract class Brush
    {
    }

    public sealed class SolidColorBrush : Brush
    {
    }

    public static class Brushes
    {
        public static SolidColorBrush Black { get { return new SolidColorBrush(); } }
        public static SolidColorBrush Red { get { return new SolidColorBrush(); } }
        public static SolidColorBrush Orange { get { return new SolidColorBrush(); } }
        public static SolidColorBrush DarkGreen { get { return new SolidColorBrush(); } }
    }

    public abstract class ImageSource
    {
    }
}
