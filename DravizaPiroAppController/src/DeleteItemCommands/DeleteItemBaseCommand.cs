/*
 * Base for commands that remove selected model items. A subclass's CanDelete works through the
 * selection taken at construction, collects what it will remove through AddDeletableItems, and may
 * record a reason why some items were refused. GetUndoableDeletionCommand then builds the undoable
 * step from what CanDelete gathered. Callers read AllDeletableItems, HasPartlyErrors and
 * UnableToDeleteReason afterwards, so CanDelete must run first.
 */
using System.Linq;
using System.Collections.Generic;

using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Common.UndoManager;

namespace Draviza.Piro.AppController.DeleteItemCommands
{
    public abstract class DeleteItemBaseCommand
    {
        private IApplicationController _applicationController;

        private List<ModelBase> _allSelectedItems;
        private List<ModelBase> _allDeletableItems;
        private bool _needsNotification;
        protected string _unableToDeleteReason = string.Empty;

        public DeleteItemBaseCommand(IApplicationController appCtrl, IEnumerable<ModelBase> allSelected)
        {
            _applicationController = appCtrl;

            // A null selection becomes an empty list, so subclasses can loop over AllSelectedItems
            // without checks. ToList takes a snapshot, so later changes to the caller's sequence
            // are not seen.
            if (allSelected != null)
            {
                _allSelectedItems = allSelected.ToList();
            }
            else
            {
                _allSelectedItems = new List<ModelBase>();
            }

            _allDeletableItems = new List<ModelBase>();
            _needsNotification = true;
        }

        public virtual bool HasPartlyErrors
        {
            get
            {
                // True as soon as a subclass stores any reason text, for example when one of three
                // selected items was refused and the other two were still collected.
                return _unableToDeleteReason != string.Empty;
            }
        }

        /// <summary>
        /// The base refuses every deletion; subclasses override this to decide and to fill the
        /// deletable list.
        /// </summary>
        public virtual bool CanDelete()
        {
            return false;
        }

        public virtual string UnableToDeleteReason
        {
            get
            {
                return _unableToDeleteReason;
            }
        }

        protected CUndoManager UndoManager
        {
            get
            {
                return CUndoManager.GetInstance();
            }
        }

        protected Project Project
        {
            get
            {
                // Resolved on each access, so it gives whichever project the controller holds at
                // that moment.
                return _applicationController.GetCurrentProject();
            }
        }

        protected IApplicationController ApplicationController
        {
            get
            {
                return _applicationController;
            }
        }

        protected IEnumerable<ModelBase> AllSelectedItems
        {
            get
            {
                return _allSelectedItems;
            }
        }

        public List<ModelBase> AllDeletableItems
        {
            get
            {
                // Returns a copy, so callers can change the collected list only through the Add,
                // Remove and Clear methods.
                return _allDeletableItems.ToList();
            }
        }

        /// <summary>
        /// Used to clear the collected deletable items. If a command class has added deletable items
        /// and the deletion has been canceled by the user, use this method BEFORE returning false
        /// from the CanDelete method.
        /// </summary>
        public void ClearDeletableItems()
        {
            _allDeletableItems.Clear();
        }

        public void AddDeletableItems(ModelBase item)
        {
            _allDeletableItems.Add(item);
        }

        public void AddDeletableItems(IEnumerable<ModelBase> items)
        {
            // Duplicates are kept, and a null sequence makes AddRange throw ArgumentNullException.
            _allDeletableItems.AddRange(items);
        }

        public void RemoveDeletableItems(ModelBase item)
        {
            // Removes only the first matching entry and leaves any duplicate added earlier.
            _allDeletableItems.Remove(item);
        }

        /// <summary>
        /// Set this property to define if this command instance should notify the ApplicationController about the
        /// "Data Changed" event.
        /// Default is 'true'.
        /// </summary>
        public virtual bool NeedsNotification
        {
            get
            {
                return _needsNotification;
            }
            set
            {
                _needsNotification = value;
            }
        }

        #region Abstract methods

        public abstract CUndoableCommand GetUndoableDeletionCommand();

        #endregion
    }
}
