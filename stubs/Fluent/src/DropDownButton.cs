// Stands in for the Fluent ribbon's DropDownButton and SplitButton (not served): a button whose click drops its items down below it.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Fluent
{
    [ContentProperty("Items")]
    public class DropDownButton : System.Windows.Controls.Button
    {
        public DropDownButton()
        {
            ContextMenu = new ContextMenu { PlacementTarget = this, Placement = PlacementMode.Bottom };
        }

        public ItemCollection Items
        {
            get { return ContextMenu.Items; }
        }

        protected override void OnClick()
        {
            base.OnClick();
            ContextMenu.IsOpen = true;
        }
    }

    public class SplitButton : DropDownButton
    {
    }
}
