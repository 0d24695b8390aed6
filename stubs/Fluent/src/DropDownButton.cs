// Stands in for the Fluent ribbon's DropDownButton and SplitButton (not served): a button whose click drops its items (or those of its ItemsSource) down below it.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Fluent
{
    [ContentProperty("Items")]
    public class DropDownButton : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DropDownButton),
            new PropertyMetadata((d, e) => ((DropDownButton)d).ContextMenu.ItemsSource = (IEnumerable)e.NewValue));

        public DropDownButton()
        {
            ContextMenu = new ContextMenu { PlacementTarget = this, Placement = PlacementMode.Bottom };
        }

        public ItemCollection Items
        {
            get { return ContextMenu.Items; }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Style ItemContainerStyle
        {
            get { return ContextMenu.ItemContainerStyle; }
            set { ContextMenu.ItemContainerStyle = value; }
        }

        protected override void OnClick()
        {
            base.OnClick();
            ContextMenu.IsOpen = true;
        }
    }

    /// <summary>
    /// Unlike Fluent's SplitButton, whose button part clicks without opening the drop-down, any
    /// click here both raises Click and opens the items.
    /// </summary>
    public class SplitButton : DropDownButton
    {
    }
}
