/*
 * Undoable command that changes the application controller's selection after a click, then
 * rebuilds the highlighted alternative wells, the marked position groups and contents linked by
 * fluid transports, and the selected transports. Execute first copies the current selection into
 * _oldSelectedItems, and UndoExecute restores from that copy, so undo only works after Execute has
 * run. A single clicked item may be swapped for one of its position groups (Ctrl+Alt), clears
 * selections of other kinds, and is toggled when multi-select is on. A list of items is added as
 * is and then an optional deselect list is removed. Both methods send SelectionChanged only when
 * ShouldNotify is set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Common.Utils;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
	/// <summary>
	/// This undoable command is the new way for selecting and deselecting items.
	/// 
	/// A single click generates the a new instance of this command class, which
	/// is then passed to the <see cref="CUndoManager"/>.
	/// </summary>
	public class SelectAndDeselectItemCommand : CUndoableCommand
	{
		#region Fields

		private IApplicationController _applicationController;
		/// <summary>
		/// Set only by the single-item constructor. Execute may replace it with a PositionGroup
		/// when Ctrl+Alt is held.
		/// </summary>
		private ModelBase _selectedItem;
		/// <summary>
		/// Set only by the list constructors. These items are added without toggling or per-type
		/// clearing.
		/// </summary>
		private IEnumerable<ModelBase> _selectedItems;
		private IEnumerable<ModelBase> _itemsToDeselect;
		private bool _isMultipleSelect;
	    private object _sender;

		/// <summary>
		/// Copy of the selection taken at the start of each Execute. UndoExecute restores it, and
		/// HandleMarkedPositions compares against its first entry to cycle markers.
		/// </summary>
		private List<ModelBase> _oldSelectedItems = new List<ModelBase>();

		#endregion

		#region con-/destructor

		/// <summary>
		/// Single-click form. The item goes through Ctrl+Alt group cycling, per-type clearing and,
		/// in multi-select mode, toggling.
		/// </summary>
		public SelectAndDeselectItemCommand(IApplicationController applicationController, ModelBase selectedItem, bool isMultipleSelect, object sender)
		{
			_applicationController = applicationController;
			_selectedItem = selectedItem;
			_isMultipleSelect = isMultipleSelect;
		    _sender = sender;
		}

        public SelectAndDeselectItemCommand(IApplicationController applicationController, IEnumerable<ModelBase> selectedItems, bool isMultipleSelect, object sender)
		{
		    _applicationController = applicationController;
		    _selectedItems = selectedItems;
		    _isMultipleSelect = isMultipleSelect;
		    _sender = sender;
		}


		/// <summary>
		/// List form with a deselect list. The deselect list is applied after the additions, so an
		/// item in both lists ends up unselected.
		/// </summary>
		public SelectAndDeselectItemCommand(IApplicationController applicationController, IEnumerable<ModelBase> selectedItems, IEnumerable<ModelBase> itemToDeselect, bool isMultipleSelect, object sender)
		{
			_applicationController = applicationController;
			_selectedItems = selectedItems;
			_itemsToDeselect = itemToDeselect;
			_isMultipleSelect = isMultipleSelect;
			_sender = sender;			
		}
		#endregion

		#region CUndoableCommand Member

		#region Execute

		public override void Execute()
		{
			// Cleared first so that a repeated Execute (redo) does not append a second copy of the
			// snapshot.
			_oldSelectedItems.Clear();
			foreach(ModelBase modelBase in _applicationController.SelectedItems)
			{
				_oldSelectedItems.Add(modelBase);    
			}
			
			if (_selectedItem != null)
			{
				// Runs before any clearing because it reads SelectedItems[0] to see which of the
				// position's groups is currently selected.
				CheckIfPositionIsPartOfAGroupAndCtrlAltIsPressed();
			}

			// Highlights are rebuilt from scratch by HandleAlternativeWellHighlighting further
			// down.
			_applicationController.ClearHighlightedItems();

			//
			// Do not unselect the items, when Ctrl (multiselect) is pressed.
			// Ctrl key is being checked in the _applicationController.DispatchSelectEvent(...)
			//
			if(!_isMultipleSelect)
			{
				_applicationController.ClearSelectedItems();
			}


			//
			// Cleanup old selection: is it a Plate or a Position?
			//
			if (_selectedItem != null)
			{
				// These per-type clears only change anything in multi-select mode, because
				// otherwise the whole selection was already cleared above.
				if (_selectedItem.IsPlate)
				{
					_applicationController.ClearSelectedItems<Position>();
					_applicationController.ClearSelectedItems<FunctionalArea>();
					_applicationController.ClearSelectedItems<ContentArea>();
					_applicationController.ClearSelectedItems<Content>();
					_applicationController.ClearSelectedItems<PositionGroup>();
				}
				else if (_selectedItem.IsPosition)
				{
					_applicationController.ClearSelectedItems<TipPlate>();
					_applicationController.ClearSelectedItems<FluidPlate>();
					_applicationController.ClearSelectedItems<FunctionalArea>();
					_applicationController.ClearSelectedItems<ContentArea>();
					_applicationController.ClearSelectedItems<DilutionArea>();
				}
				else if (_selectedItem.IsFunctionalArea)
				{
					// A functional area always replaces the entire selection, even in multi-select
					// mode.
					_applicationController.ClearSelectedItems();
				}
				else if (_selectedItem is PositionGroup)
				{
					if (_applicationController.IsCtrlPressed)
					{
						// With Ctrl, clicking a group replaces any other selected group but keeps
						// positions and contents. Without Ctrl, other groups stay and positions
						// are cleared.
						_applicationController.ClearSelectedItems<PositionGroup>();
						_applicationController.ClearSelectedItems<FunctionalArea>();
						_applicationController.ClearSelectedItems<Plate>();
                        _applicationController.ClearSelectedItems<Arrestor>();
                        _applicationController.ClearSelectedItems<Project>();
					}
					else
					{
						_applicationController.ClearSelectedItems<TipPlate>();
						_applicationController.ClearSelectedItems<FluidPlate>();
						_applicationController.ClearSelectedItems<FunctionalArea>();
						_applicationController.ClearSelectedItems<ContentArea>();
						_applicationController.ClearSelectedItems<DilutionArea>();
						_applicationController.ClearSelectedItems<Position>();
					}
				}
                else if (_selectedItem.GetType() == typeof(Arrestor))
                {
                    _applicationController.ClearSelectedItems<TipPlate>();
                    _applicationController.ClearSelectedItems<FluidPlate>();
                    _applicationController.ClearSelectedItems<FunctionalArea>();
                    _applicationController.ClearSelectedItems<ContentArea>();
                    _applicationController.ClearSelectedItems<DilutionArea>();
                    _applicationController.ClearSelectedItems<Position>();
                }

			}



			//
			// Handle single selected items
			//						
			if (_selectedItem != null)
			{
				if (_isMultipleSelect)
				{
					// Selected positions or contents that the new group covers are dropped first,
					// so they are not selected twice.
					HandleSelectedPositionAndNewlySelectedPositionGroupIssue(_selectedItem);

					// Ctrl-click on an item that is already selected toggles it off.
					if (_applicationController.SelectedItems.Contains(_selectedItem))
					{
						_applicationController.RemoveSelectedItem(_selectedItem);
					}
					else if (IsPositionPartOfSelectedPositionGroup(_selectedItem))
					{
						// Deselects one member out of a selected group. For example, with group G
						// holding P1, P2 and P3 (no well content) selected, a click on P2 removes
						// G, adds P1, P2 and P3, and then removes P2, leaving P1 and P3.
						ReplacePositionGroupsWithPositions(_selectedItem);
						_applicationController.RemoveSelectedItem(_selectedItem);
					}
					else
					{
						_applicationController.AddSelectedItem(_selectedItem);
					}
				}
				else
				{
					_applicationController.AddSelectedItem(_selectedItem);
				}
			}

			//
			// Handle multiple selected items
			//
			if (_selectedItems != null)
			{
				// Items are added in order with no toggle. An item that is already selected is
				// passed to AddSelectedItem again.
				foreach (ModelBase modelBase in _selectedItems)
				{
					_applicationController.AddSelectedItem(modelBase);
				}
			}

			if (_itemsToDeselect != null)
			{
				foreach (ModelBase item in _itemsToDeselect)
				{
					// Only items that are actually selected are removed. Others in the deselect
					// list are ignored.
					if (_applicationController.SelectedItems.Contains(item))
					{
						_applicationController.RemoveSelectedItem(item);
					}
				}
			}

			//
			// Handle selected transports
			//
			if (_selectedItem != null)
			{
				_applicationController.ClearSelectedTransports();
				// HandleMarkedPositions marks nothing unless exactly one item is selected by now.
				HandleMarkedPositions(_selectedItem);
                HandleAlternativeWellHighlighting(_selectedItem);
			}
			else if (_selectedItems!=null && _selectedItems.FirstOrDefault()!=null)
			{
				_applicationController.ClearSelectedTransports();
				// Markers follow the first item of the list. Alternative-well highlighting only
				// happens when the list holds exactly one item.
				HandleMarkedPositions(_selectedItems.FirstOrDefault());
                if (_selectedItems.Count()==1)
                    HandleAlternativeWellHighlighting(_selectedItems.First());
			}
			else
			{
				// A null item makes HandleMarkedPositions clear all markers.
				HandleMarkedPositions(null);
			}

            if (ShouldNotify)
            {
                // Sends the full current selection together with the deselect list, not only the
                // clicked item.
                _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, DataChangedHint.Null, _applicationController.SelectedItems, _itemsToDeselect, _sender, false);
            }

		}
        
        /// <summary>
        /// Highlights the related wells of one item. For a Position allocated to an alternative
        /// well, it highlights the position of the parent content's well. For a Content that has
        /// alternative wells, it highlights each alternative well's position. Callers clear
        /// highlights beforehand.
        /// </summary>
        private void HandleAlternativeWellHighlighting(ModelBase modelBase)
        {
            //
            // Handle alternative wells
            //
            if (modelBase is Position && (modelBase as Position).Allocation is Well)
            {
                var well = (modelBase as Position).Allocation as Well;
                if (well.IsAlternativeWell)
                {
                    var parentWellPosition = well.AlternativeWellParentContent.Well.Position;
                    _applicationController.AddHighlightedItem(parentWellPosition);
                }
            }

            if (modelBase is Content)
            {
                var content = (modelBase as Content);
                if (content.HasAlternativeWells)
                {
                    foreach (var alternativeWell in content.AlternativeWells)
                        _applicationController.AddHighlightedItem(alternativeWell.Position);
                }
            }  

        }

		/// <summary>
		/// We must make sure, that a new created position group will 
		/// overwrite already selected positions, which are contained within this position group.
		/// </summary>
		/// <param name="_selectedItem"></param>
		private void HandleSelectedPositionAndNewlySelectedPositionGroupIssue(ModelBase _selectedItem)
		{
			// Only a newly clicked PositionGroup needs this. Other items return at once.
			if (!(_selectedItem is PositionGroup))
			{
				return;
			}
			Position position=null;
			// Iterates over a copy because RemoveSelectedItem changes SelectedItems during the
			// loop.
			foreach (var item in _applicationController.SelectedItems.ToList())
			{
				position = null;
                if (item is Content)
                {
                    // A Content is checked through the position of its well. Selected items that
                    // are neither Content nor Position are kept.
                    position = (item as Content).Well.Position;
                }
                else if(item is Position)
                {
                    position = item as Position;
                }
                else
                {
                    continue;
                }
                
				if ((_selectedItem as PositionGroup).Positions.Contains(position))
					_applicationController.RemoveSelectedItem(item);
			}
		}
        
		/// <summary>
		/// Checks, if the position is contained in more than one position group and ctrl-alt
		/// is pressed. If so, iterates among the position groups.
		/// </summary>
		private void CheckIfPositionIsPartOfAGroupAndCtrlAltIsPressed()
		{
			// Works for a Position or for a Content through its well's position. Any other item
			// leaves _selectedItem unchanged.
			Position position=null;
		    if (_selectedItem is Position)
		    {
		        position = _selectedItem as Position;
		    }
		    else if (_selectedItem is Content)
		    {
		        position = (_selectedItem as Content).Well.Position;
		    }
		    else
		    {
		        return;
		    }

		    var posGroups = position.PositionGroups;
			
			if (_applicationController.IsCtrlAltPressed && posGroups.Count > 0)
			{
				// If the first selected item is one of this position's groups, the next group in
				// the list is chosen and the choice wraps around. For example, with groups [A, B,
				// C] and C selected, the index goes to 3, equals Count, and resets to 0, giving A.
				// Otherwise the first group is chosen.
				if (ListCompareTools.Contains(_applicationController.SelectedItems, typeof (PositionGroup)) && posGroups.Contains(_applicationController.SelectedItems[0]))
				{
					var index = posGroups.IndexOf(_applicationController.SelectedItems[0] as PositionGroup);
					index++;
					if (posGroups.Count == index)
						index = 0;
					// From here on, Execute treats the click as a click on this PositionGroup.
					_selectedItem = posGroups[index];
				}
				else
				{
					_selectedItem = posGroups[0];
				}
			}
		}

	
		#endregion

		#region UndoExecute

		public override void UndoExecute()
		{			
			// Throws away the highlights and selection that Execute built, then re-adds the
			// snapshot in its original order.
			_applicationController.ClearHighlightedItems();

			_applicationController.ClearSelectedItems();
	
			foreach (ModelBase oldSelectedItem in _oldSelectedItems)
			{
				_applicationController.AddSelectedItem(oldSelectedItem);
			}

			// Markers are recomputed from the first restored item. If nothing was selected before,
			// they are cleared.
			HandleMarkedPositions(_oldSelectedItems.Count > 0 ? _oldSelectedItems[0] : null);
			_applicationController.ClearSelectedTransports();

            if (_oldSelectedItems.Count==1)
                HandleAlternativeWellHighlighting(_oldSelectedItems[0]);

		    if (ShouldNotify)
		    {
                // Reports the first restored item, or this command's own clicked item when the old
                // selection was empty.
                _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, _oldSelectedItems.Count > 0 ? _oldSelectedItems[0] : _selectedItem, _sender, false);	            
		    }
		}


		#endregion

		#endregion

		/// <summary>
		/// Checks, if the <paramref name="newlySelectedItem"/> is part of an already selected position group.
		/// </summary>
		/// <param name="newlySelectedItem">The newly selected item.</param>
		/// <returns></returns>
		private bool IsPositionPartOfSelectedPositionGroup(ModelBase newlySelectedItem)
		{
			// Looks only at selected items that ReflectionUtils.IsSubClass relates to
			// PositionGroup or ReactionDefinition, and reads each as a PositionGroup. A Content is
			// matched through its well's position. Returns true on the first match.
			foreach (ModelBase selectedItem in _applicationController.SelectedItems)
			{
				if (ReflectionUtils.IsSubClass(selectedItem.GetType(), typeof(PositionGroup)) || ReflectionUtils.IsSubClass(selectedItem.GetType(), typeof(ReactionDefinition)))
				{
					var positionGroup = selectedItem as PositionGroup;
					if (newlySelectedItem is Position && positionGroup.Positions.Contains(newlySelectedItem))
					{
						return true;
					}

					if (newlySelectedItem is Content)
					{
						Content content = newlySelectedItem as Content;
						if (positionGroup.Positions.Contains(content.Well.Position))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		
		/// <summary>
		/// Replaces a position group with positions.
		/// </summary>
		/// <param name="newlySelectedItem">The new selected item triggering the action.</param>
		private void ReplacePositionGroupsWithPositions(ModelBase newlySelectedItem)
		{
			// Works on a copy because ReplaceGroup removes and adds selected items while the loop
			// runs.
			List<ModelBase> clone = new List<ModelBase>();
			foreach (ModelBase modelBase in _applicationController.SelectedItems)
			{
				clone.Add(modelBase);
			}

			foreach (ModelBase selectedItem in clone)
			{
				// Every selected group that contains the clicked Position, or the clicked
				// Content's well position, is expanded. There can be more than one such group.
				if (ReflectionUtils.IsSubClass(selectedItem.GetType(), typeof(PositionGroup)) || ReflectionUtils.IsSubClass(selectedItem.GetType(), typeof(ReactionDefinition)))
				{
					var positionGroup = selectedItem as PositionGroup;
					if (newlySelectedItem is Position && positionGroup.Positions.Contains(newlySelectedItem))
					{
						ReplaceGroup(positionGroup);
					}
					else if (newlySelectedItem is Content)
					{
						var content = newlySelectedItem as Content;
						if (positionGroup.Positions.Contains(content.Well.Position))
						{
							ReplaceGroup(positionGroup);
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the group and selects each of its positions. A position whose well holds content
		/// is selected through that Content instead.
		/// </summary>
		private void ReplaceGroup(PositionGroup group)
		{
			_applicationController.RemoveSelectedItem(group);
			foreach(var pos in group.Positions)
			{
				if (pos.Allocation is Well && (pos.Allocation as Well).Content != null)
					_applicationController.AddSelectedItem((pos.Allocation as Well).Content);
				else
					_applicationController.AddSelectedItem(pos);
			}
		}


		/// <summary>
		/// Handles markend <see cref="FluidTransport"/> positions.
		/// It checks which position groups are connected with the current position
		/// by a fluid transport.
		/// </summary>
		/// <param name="item">The item connected by a fluid transport. This may also be a content.</param>
		private void HandleMarkedPositions(ModelBase item)
		{
			// Markers apply only to a single selection. A null item or a selection count other
			// than one clears them.
			if (item == null || _applicationController.SelectedItems.Count != 1)
			{
				_applicationController.ClearMarkedItems();
				return;
			}
			//
			// Set the _currentPosition to the hosted well position
			//
			Position currentPosition = null;
			if (item is Content)
			{
				currentPosition = (item as Content).Well.Position;
			}
			else if (item is Position)
			{				
				currentPosition = item as Position;
			}
			else if (item is PositionGroup)
			{
				// A clicked group marks itself, plus the targets and sources of its outgoing
				// transports.
				_applicationController.ClearMarkedItems();
				var posGroup = item as PositionGroup;

                _applicationController.AddMarkedItem(posGroup);

                //
                // Handle higlighted fluid transport for position groups
                //
                HandleFluidTransportMarking(item);
                return;
			}
			else
			{
				_applicationController.ClearMarkedItems();
				return;
			}

			//
			// Handle more than one position groups having the same position
			//
			var positionGroups = currentPosition.PositionGroups;
			// A position in no group marks only what its outgoing transports reach. The clicked
			// item itself is passed, so a Content uses its own transports.
			if (positionGroups.Count < 1)
			{
				_applicationController.ClearMarkedItems();

                //
                // Handle higlighted fluid transport for positions
                //
                HandleFluidTransportMarking(item);
				return;
			}

			//
			// If a fluid transport marker is selected, when a new position is selected,
			// GUI will yield an exception here, since we're trying to add an already marked
			// item. We could remove the first marker, but when the process is started again,
			// and head back after position 1, we might want to see the second fluid transport
			// marker, stating the fluid transport for 2-1-1=0.
			//
			int index = 0;

			// Clicking the previous first item again while a group is marked moves the marker to
			// the position's next group, wrapping at the end. For example, with groups [A, B] and
			// A marked, the result is B, and the next click gives A. If the marked group is not
			// one of these, IndexOf gives -1 and the index becomes 0.
			if (_oldSelectedItems.Count > 0 && _applicationController.MarkedItems.Count > 0 && item == _oldSelectedItems[0])
			{
				ModelBase modelBase = _applicationController.MarkedItems[0];
				if (modelBase is PositionGroup)
				{
					index = positionGroups.IndexOf(modelBase as PositionGroup);
					index++;
					if (index >= positionGroups.Count)
						index = 0;
				}
			}

			_applicationController.ClearMarkedItems();
			_applicationController.AddMarkedItem(positionGroups[index]);

            // Uses the well position even when a Content was clicked, unlike the no-group branch
            // above.
            HandleFluidTransportMarking(currentPosition);            
		}


        /// <summary>
        /// Marks what the item's outgoing fluid transports connect to. Callers pass only a
        /// Position, a PositionGroup or a Content, so the lookup below always runs.
        /// </summary>
        private void HandleFluidTransportMarking(ModelBase item)
        {
            //
            // Handle higlighted fluid transport for positions
            //
            ReadOnlyCollection<FluidTransport> fluidTransports = null;
            if (item is Position)
            {
                fluidTransports =
                    _applicationController.GetCurrentProject().FindFluidTransportsForPosition(item as Position,
                                                                                               FluidTransportDirection.
                                                                                                   Outgoing);
            }
            else if (item is PositionGroup)
            {
                fluidTransports =
                    _applicationController.GetCurrentProject().FindFluidTransportsForPositionGroup(item as PositionGroup,
                                                                                                   FluidTransportDirection
                                                                                                       .Outgoing);
            }
            else if (item is Content)
            {
                fluidTransports =
                    _applicationController.GetCurrentProject().FindFluidTransportsForContent(item as Content,
                                                                                             FluidTransportDirection.
                                                                                                 Outgoing);
            }

            // A position with no outgoing transports of its own falls back to the transports of
            // its first position group.
            if (fluidTransports.Count < 1 && item is Position)
            {
                var posGroups = (item as Position).PositionGroups;
                if (posGroups.Count>0)
                    fluidTransports = _applicationController.GetCurrentProject().FindFluidTransportsForPositionGroup(posGroups[0], FluidTransportDirection.Outgoing);
            }

            foreach (FluidTransport fluidTransport in fluidTransports)
            {
                // Target groups and contents are marked once each. The Contains checks stop
                // duplicate markers.
                if (fluidTransport.Target is PositionGroup)
                {
                    var targetPositionGroup = fluidTransport.Target as PositionGroup;
                    if (!_applicationController.MarkedItems.Contains(targetPositionGroup))
                        _applicationController.AddMarkedItem(targetPositionGroup);
                    
                }
                else if (fluidTransport.Target is Content && !_applicationController.MarkedItems.Contains(fluidTransport.Target as ModelBase))
                {
                    _applicationController.AddMarkedItem(fluidTransport.Target as ModelBase);

                }

                if (fluidTransport.Source is PositionGroup)
                {
                    // Source groups are marked only for a single selection whose type is not
                    // exactly Sample. Source contents are always marked.
                    if (_applicationController.SelectedItems.Count == 1 && (_applicationController.SelectedItems[0].GetType()!=typeof(Sample)))
                    {
                        var sourcePositionGroup = fluidTransport.Source as PositionGroup;
                        if (!_applicationController.MarkedItems.Contains(sourcePositionGroup))
                            _applicationController.AddMarkedItem(sourcePositionGroup);
                    }
                }
                else if (fluidTransport.Source is Content )
                {
                    if (!_applicationController.MarkedItems.Contains(fluidTransport.Source as ModelBase))
                        _applicationController.AddMarkedItem(fluidTransport.Source as ModelBase);

                }
            }
        }

	}

}
