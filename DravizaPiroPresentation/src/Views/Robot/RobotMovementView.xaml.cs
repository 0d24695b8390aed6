/*
 * Modal robot-movement window that MEF creates anew for each import, shown and closed through
 * IRobotMovementView. Its mouse-down handler takes keyboard focus away from the X, Y, Z and
 * step-size fields when the window is clicked.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Input;
using Draviza.Piro.ViewModels.Views.Robot;
using Microsoft.Windows.Controls;

namespace Draviza.Piro.Presentation.Views.Robot
{
	/// <summary>
	/// Interaction logic for RobotMovementView.xaml
	/// </summary>
	[Export(typeof(IRobotMovementView))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class RobotMovementView : Window, IRobotMovementView
	{
		public RobotMovementView()
		{
			InitializeComponent();
		}

		private void MouseDownHandler(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (xPos.IsKeyboardFocusWithin || yPos.IsKeyboardFocusWithin || zPos.IsKeyboardFocusWithin || stepSize.IsKeyboardFocusWithin)
			{
				// Walks up from the step-size field's parent to the first focusable ancestor and
				// makes it the focused element of the field's focus scope, which pulls focus out
				// of the edited field; if no ancestor is focusable, null is set and the scope has
				// no focused element.
				var toMakeFocus = stepSize.Parent as FrameworkElement;
				while (toMakeFocus != null && !toMakeFocus.Focusable)
					toMakeFocus = toMakeFocus.Parent as FrameworkElement;

				DependencyObject scope = FocusManager.GetFocusScope(stepSize);
				FocusManager.SetFocusedElement(scope, toMakeFocus);
			}
		}

        #region IRobotMovementView Members

        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// An owner that is not a Window leaves Owner null, and the dialog opens unparented.
        /// </summary>
        public bool? ShowDialog(object owner)
        {
            Owner = owner as Window;
            return ShowDialog();
        }

        void IRobotMovementView.Close()
        {
            Close();
        }
        #endregion
    }
}
