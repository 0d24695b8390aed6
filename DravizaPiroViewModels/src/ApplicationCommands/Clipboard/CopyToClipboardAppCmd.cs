using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Clipboard
{
    /// <summary>
    /// Copies the selected items into the shared clipboard, which is taken from the composition
    /// container when first needed.
    /// </summary>
    public class CopyToClipboardAppCmd : ApplicationCommandBase
    {
        private Draviza.Piro.AppController.Clipboard.Clipboard _clipboard;

        public CopyToClipboardAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        protected Draviza.Piro.AppController.Clipboard.Clipboard Clipboard
        {
            get
            {
                return _clipboard ?? (_clipboard = ApplicationContext.Context().CompositionContainer.GetExportedValue<Draviza.Piro.AppController.Clipboard.Clipboard>());
            }
        }

        public override bool CanExecute(object parameter)
        {
            try
            {
                return _applicationController.SelectedItems.Count > 0 && CanTake(_applicationController.SelectedItems);
            }
            catch (Exception e)
            {
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }
            return false;
        }

        public override void Execute(object parameter)
        {
            try
            {
                CheckCanExecute(parameter);
                // A copy of the selection is handed on, because cutting changes the selection.
                Take(_applicationController.SelectedItems.ToList());
            }
            catch (Exception e)
            {
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }
        }

        /// <summary>
        /// Only items of one type that a clipboard takes (mixes) can be copied.
        /// </summary>
        protected virtual bool CanTake(IList<ModelBase> items)
        {
            return Clipboard.CanCreateFromItems(items);
        }

        protected virtual void Take(List<ModelBase> items)
        {
            Clipboard.CreateFromItems(items);
        }
    }
}
