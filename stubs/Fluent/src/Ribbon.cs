// Stands in for the Fluent ribbon (not served): Ribbon shows its application menu in a menu bar above a tab control holding its tabs; a tab shows its groups side by side, a group its controls side by side.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Fluent
{
    [ContentProperty("Tabs")]
    public class Ribbon : ContentControl
    {
        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register("Menu", typeof(UIElement), typeof(Ribbon), new PropertyMetadata(OnMenuChanged));

        /// <summary>
        /// Fluent shows the menu at the left of the tab row; this stub gives it a menu bar of its
        /// own, docked above the tabs.
        /// </summary>
        private readonly System.Windows.Controls.Menu _menuBar = new System.Windows.Controls.Menu();
        private readonly TabControl _tabs = new TabControl();

        public Ribbon()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(_menuBar, Dock.Top);
            panel.Children.Add(_menuBar);
            panel.Children.Add(_tabs);
            Content = panel;
        }

        public UIElement Menu
        {
            get { return (UIElement)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        public ItemCollection Tabs
        {
            get { return _tabs.Items; }
        }

        private static void OnMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menuBar = ((Ribbon)d)._menuBar;
            menuBar.Items.Clear();
            if (e.NewValue != null)
            {
                menuBar.Items.Add(e.NewValue);
            }
        }
    }

    [ContentProperty("Groups")]
    public class RibbonTabItem : TabItem
    {
        private readonly StackPanel _panel = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonTabItem()
        {
            Content = _panel;
        }

        public UIElementCollection Groups
        {
            get { return _panel.Children; }
        }
    }

    public class RibbonGroupBox : ItemsControl
    {
        public RibbonGroupBox()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }

    /// <summary>
    /// The ribbon's menu: its items drop down from it, followed by the right pane's content.
    /// </summary>
    public class ApplicationMenu : System.Windows.Controls.MenuItem
    {
        public static readonly DependencyProperty RightPaneContentProperty = DependencyProperty.Register("RightPaneContent", typeof(object), typeof(ApplicationMenu), new PropertyMetadata(OnRightPaneContentChanged));

        public object RightPaneContent
        {
            get { return GetValue(RightPaneContentProperty); }
            set { SetValue(RightPaneContentProperty, value); }
        }

        /// <summary>
        /// Fluent's ApplicationMenu shows RightPaneContent in a pane beside its items; here it
        /// becomes the last menu item, and the old content is removed first.
        /// </summary>
        private static void OnRightPaneContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menu = (ApplicationMenu)d;
            if (e.OldValue != null)
            {
                menu.Items.Remove(e.OldValue);
            }
            if (e.NewValue != null)
            {
                menu.Items.Add(e.NewValue);
            }
        }
    }
}
