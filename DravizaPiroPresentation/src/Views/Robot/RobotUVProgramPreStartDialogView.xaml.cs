/*
 * A modal WPF window for the robot UV program pre-start step, exported through MEF with a
 * NonShared policy, so each import gets its own instance. ShowDialog assigns the owner and shows
 * the window modally. When the window is closing, it queues a status notification to the
 * application controller instead of sending it inside the closing handler.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.Presentation.Properties;
using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.Presentation.Views.Robot
{
	/// <summary>
	/// Interaction logic for RobotUVProgramPreStartDialogView.xaml
	/// </summary>
	[Export(typeof(IRobotUVProgramPreStartDialogView))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class RobotUVProgramPreStartDialogView : Window, IRobotUVProgramPreStartDialogView
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public RobotUVProgramPreStartDialogView()
		{
			this.InitializeComponent();
		}

		#endregion
	
		#region IRobotUVProgramPreStartDialogView Members

		/// <summary>
		/// Shows this instance.
		/// </summary>
		public Nullable<bool> ShowDialog(object owner)
		{
			// An owner that is not a Window becomes null, so the dialog is then shown with no
			// owner.
			Owner = owner as Window;
			return base.ShowDialog();
		}

		#endregion


		private void WindowClosing(object sender, CancelEventArgs e)
		{
			// The notification is queued at ApplicationIdle priority, so it runs only after the
			// dispatcher has finished its pending higher-priority work. e.Cancel is never set, so
			// closing always continues.
			WPFUtils.ExecuteAsync(SendOnClosingStatus, DispatcherPriority.ApplicationIdle);
		}

		private void SendOnClosingStatus()
		{
			ApplicationContext ctx = ApplicationContext.Context();
			IApplicationController appController = ctx.CompositionContainer.GetExportedValue<IApplicationController>();

			// The payload is a new, empty StatusNotificationObjectBase. The notification kind
			// alone tells listeners the window is closing.
			appController.NotifyStatus(StatusNotification.RobotProgramPreStartWindowOnClosing, new StatusNotificationObjectBase());
		}
	}
}
