/*
 * Removes the highlighted samples from a position group as one undoable step. It is offered only
 * while the robot state allows UI actions and the highlight holds nothing but samples.
 */
namespace Draviza.Piro.ViewModels.ApplicationCommands
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Draviza.Common.UndoManager;
	using Draviza.Common.Utils;
	using Draviza.Piro.AppController.Interfaces;
	using Draviza.Piro.AppController.UndoManagerCommands;
	using Draviza.Piro.Domain;
	using Draviza.Piro.ViewModels.ViewModels;

	public class SampleGroupRemoveSamplesAppCmd : ApplicationCommandBase
	{
		public SampleGroupRemoveSamplesAppCmd( IApplicationController appCtrl )
			: base( appCtrl )
		{
		}

		public override void Execute( object parameter )
		{
			// Execution stops here when CanExecute would not allow it.
			this.CheckCanExecute( parameter );

			try
			{
				PositionGroup selectedGroup = null;
				// The group is the first selected item; if nothing is selected, or that item is
				// not a PositionGroup, null is passed on.
				if( this._applicationController.SelectedItems.Count > 0 )
				{
					selectedGroup = this._applicationController.SelectedItems[0] as PositionGroup;
				}

				// Get highlighted samples
				List<Sample> samples = ( from item in this._applicationController.HighlightedItems
										 where item is Sample
										 select item as Sample ).ToList();

				SampleGroupRemoveSamplesCommand cmd =
					new SampleGroupRemoveSamplesCommand( samples, selectedGroup, this._applicationController, false );
				// Running the command through the shared undo manager lets the removal be undone.
				CUndoManager.GetInstance().Execute( cmd );
			}
			catch( Exception ex )
			{
				this._applicationController.ShowErrorMessageDialog( ex.Message, ex );
			}
		}
		public override bool CanExecute( object parameter )
		{
			try
			{
				// A robot state that disables the UI disables this command first.
				if( !RobotStateToUIBehavior.Instance.IsEnabled )
				{
					return false;
				}

				// The command is enabled only when the highlighted items contain nothing but
				// Sample objects.
				if( ListCompareTools.ContainsOnly( this._applicationController.HighlightedItems, typeof( Sample ) ) )
				{
					return true;
				}

				return false;
			}
			catch( Exception ex )
			{
				// Errors during the check are reported, and the command counts as disabled.
				this._applicationController.ShowErrorMessageDialog( ex.Message, ex );
				return false;
			}
		}
	}
}
