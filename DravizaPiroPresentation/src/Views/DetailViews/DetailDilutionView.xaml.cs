using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Controls;
using Draviza.Common;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Presentation.UndoableCommands;
using Draviza.Piro.Presentation.Views.DetailViews;
using Draviza.Piro.ViewModels.Views;
using Draviza.Piro.Presentation.Properties;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
	/// <summary>
	/// Interaction logic for DetailDilutionView.xaml
	/// </summary>
	[Export(typeof(IDetailDilutionView))]
	public partial class DetailDilutionView : UserControl, IDetailDilutionView
	{
		bool _isManualEditCommit = false;

		public DetailDilutionView()
		{
            InitializeComponent();
        }

		#region IDetailDilutionView Members

		object IView.DataContext
		{
			get { return DataContext; }
			set { DataContext = value; }
		}

		#endregion

		/// <summary>
		/// Records a tab switch as an undoable command, and shows any error in a dialog instead of
		/// letting it escape the handler.
		/// </summary>
		private void tbcNormalisation_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// SelectionChanged bubbles up from child selectors such as cbDiluent; their items
				// are not TabItems, so these casts yield null and the switch below is skipped.
				TabItem tabItemRemoved = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as TabItem : null;
				TabItem tabItemAdded = e.AddedItems.Count > 0 ? e.AddedItems[0] as TabItem : null;

				//-- Since a similar event was started off in the ViewModel by way of Binding,
				//-- we cannot let this event do the same. Instead, we pass a SwitchTabCommand object.
				//-- However we do not want to do this if this event is 'bubbling up' from another Control
				//-- that triggered the switching of TabItems.
				if (tabItemRemoved != null && tabItemAdded != null && !CUndoManager.GetInstance().DuringAction)
				{
					if (!_isManualEditCommit)
					{
						_isManualEditCommit = true;

						_isManualEditCommit = false;
					}

					// The tab control is passed along with both tabs. The DuringAction check above
					// keeps selection changes made while the undo manager is acting from being
					// recorded again.
					SwitchTabCommand switchTabCommand = new SwitchTabCommand(
						tabItemRemoved, tabItemAdded, tbcNormalisation);
					CUndoManager.GetInstance().Execute(switchTabCommand);
				}
			}
			catch(Exception ex)
			{
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                IApplicationController controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
			}
		}
    }
}
