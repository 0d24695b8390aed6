/*
 * Modal robot-start checklist window that MEF creates anew for each import, shown and closed
 * through IRobotStartWizardView. Its handlers steer focus away from buttons, sending it to the
 * window on mouse-up and to the all-boxes check box on focus, and the start button's click closes
 * the window through its view model.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Controls;
using Draviza.Piro.ViewModels.ViewModels.Robot;
using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.Presentation.Views.Robot
{
	/// <summary>
	/// Interaction logic for RobotStartWizardView.xaml
	/// </summary>
	[Export(typeof(IRobotStartWizardView))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class RobotStartWizardView : Window, IRobotStartWizardView
	{
		public RobotStartWizardView()
		{
			this.InitializeComponent();
        }

		#region IRobotStartWizardView Members

		object IView.DataContext
		{
			get { return DataContext; }
			set { DataContext = value; }
		}

        /// <summary>
        /// A non-Window owner gives a null Owner, so no parent window is set.
        /// </summary>
        public bool? ShowDialog(object owner)
        {
            Owner = owner as Window;
            return ShowDialog();
        }

        void IRobotStartWizardView.Close()
        {
            Close();
        }

        #endregion

        /// <summary>
        /// Moves keyboard focus to the window itself once the mouse is released over a button.
        /// </summary>
        private void Button_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// The checklist closes as the start runs (the button's command runs after this handler).
        /// </summary>
        private void StartButtonClick(object sender, RoutedEventArgs e)
        {
            ((RobotStartWizardViewModel)DataContext).Close();
        }

        /// <summary>
        /// A button wired to this never keeps focus, because chkAllBox takes it at once.
        /// </summary>
        private void Button_GotFocus(object sender, RoutedEventArgs e)
        {
            chkAllBox.Focus();
        }
    }
}
