using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Waf.Applications;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The base of the detail panes. A pane shows the item the controller has selected: it reads
    /// the values from the model on each call and has them read again after every data change (an
    /// Undo included). A change goes through the undoable command made for it; a value the
    /// validator rejects is refused with a warning and the model keeps its value.
    /// </summary>
    public abstract class DetailPaneViewModel : ViewModel
    {
        private static readonly ModuleTextsCache _notificationTexts = new ModuleTextsCache("Piro", "Notifications");
        protected readonly IApplicationController _applicationController;

        protected DetailPaneViewModel(IView view, IApplicationController applicationController)
            : base(view)
        {
            _applicationController = applicationController;
            _applicationController.NotifyDataChangedEvent += (sender, e) => Refresh();
        }

        protected Project Project
        {
            get { return _applicationController.GetCurrentProject(); }
        }

        /// <summary>
        /// The first selected item of type T, the one the pane shows; null when there is none.
        /// </summary>
        protected T Selected<T>() where T : class
        {
            return _applicationController.SelectedItems.OfType<T>().FirstOrDefault();
        }

        protected IValidator GetValidator<T>()
        {
            return Project.GetValidationEngine().GetValidator<T>();
        }

        /// <summary>
        /// Has the view read every value again.
        /// </summary>
        protected virtual void Refresh()
        {
            RaisePropertyChanged(string.Empty);
        }

        protected void Execute(CUndoableCommand command)
        {
            CUndoManager.GetInstance().Execute(command);
        }

        /// <summary>
        /// Highlights the given items on the deck (undoable).
        /// </summary>
        protected void Highlight(IEnumerable<ModelBase> items)
        {
            Execute(new ItemHighlightCommand(items.Where(item => item != null).ToList(), _applicationController));
        }

        protected bool IsRefused(ValidationMessage message)
        {
            if (!IsRefused(_applicationController, message))
            {
                return false;
            }
            Refresh();
            return true;
        }

        /// <summary>
        /// Puts the new rows in the list's place; a row whose item was selected before stays
        /// selected.
        /// </summary>
        protected static void Refill<TRow>(ObservableCollection<TRow> rows, IEnumerable<TRow> newRows) where TRow : ViewModelBase
        {
            var selected = new HashSet<ModelBase>(rows.Where(row => row.IsSelected).Select(row => row.WrappedObject));
            rows.Clear();
            foreach (TRow row in newRows)
            {
                row.IsSelected = selected.Contains(row.WrappedObject);
                rows.Add(row);
            }
        }

        /// <summary>
        /// Applies change to model and returns a clone of the model as it was before: the undo
        /// state the update commands take.
        /// </summary>
        internal static T Edit<T>(T model, Action<T> change) where T : ModelBase
        {
            T before = (T)model.Clone();
            change(model);
            return before;
        }

        internal static bool IsRefused(IApplicationController applicationController, ValidationMessage message)
        {
            if (message == null)
            {
                return false;
            }
            Refuse(applicationController, message.NotificationToken);
            return true;
        }

        /// <summary>
        /// Tells the user why a value is refused.
        /// </summary>
        internal static void Refuse(IApplicationController applicationController, Notification notification)
        {
            string token = notification.ToString();
            applicationController.ShowWarningMessageDialog(_notificationTexts.GetText(token, token));
        }
    }
}
