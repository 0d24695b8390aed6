using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Common.Utils;
namespace Draviza.Piro.AppController.Clipboard
{
    [Export]
    public class Clipboard
    {
        /// <summary>
        /// Meant to hold one clipboard per item type, each gathering the copied items of that type.
        /// It is looked up by runtime type below.
        /// </summary>
        private List<ClipboardBase> _clipboardContainer = new List<ClipboardBase>();
        [Import]
        private IApplicationController _applicationController;

        /// <summary>
        /// Maps an item to a fresh clipboard for its type. Only Mix is handled; any other type
        /// yields null, which callers treat as not supported.
        /// </summary>
        private ClipboardBase CreateNewClipboardForItem(ModelBase item)
        {
            ClipboardBase clipboard = null;

            if (item is Piro.Domain.Mix)
            {
                clipboard = new MixClipboard(_applicationController);
            }

            return clipboard;
        }
        /// <summary>
        /// Returns the held clipboard of the same type when there is one. Otherwise it returns the
        /// fresh instance, which is not yet added to the container; AddItem does that.
        /// </summary>
        private ClipboardBase GetClipboardForItem(ModelBase item)
        {
            ClipboardBase newClipboard = CreateNewClipboardForItem(item);
            if (newClipboard == null)
                return null;

            if (_clipboardContainer.Contains(newClipboard.GetType()))
            {
                return _clipboardContainer.Where(cb => cb.GetType() == newClipboard.GetType()).FirstOrDefault();
            }

            return newClipboard;
        }
        /// <summary>
        /// Throws ArgumentException for an item that no clipboard type handles.
        /// </summary>
        private void AddItem(ModelBase itemToAdd)
        {
            ClipboardBase clipboard = GetClipboardForItem(itemToAdd);

            if (clipboard == null)
                throw new ArgumentException("Invalid item to add object handed over.");

            // add clipboard to the list if not contained yet
            if(!_clipboardContainer.Contains(clipboard))
                _clipboardContainer.Add(clipboard);

            clipboard.Add(itemToAdd);
        }
        public void Clear()
        {
            this._clipboardContainer.Clear();
        }

        /// <summary>
        /// Gibt an ob mittels der gegebenen Quell-Elemente ein passendes Clipboard aufgebaut werden kann.
        /// </summary>
        /// <param name="itemsToAdd"></param>
        /// <returns></returns>
        public bool CanCreateFromItems(IEnumerable<ModelBase> itemsToAdd)
        {
            // Collects the distinct runtime types of the selection. Empty input gives zero types
            // and no loop passes, so this returns true.
            var itemTypes = new HashSet<Type>();
            foreach (var item in itemsToAdd)
                itemTypes.Add(item.GetType());

            // if source items are from different types -> return false by now, because multi type
            // selections are not supported
            if (itemTypes.Count > 1)
                return false;

            // now for each type create a new clipboard and add the item... if any of the clipboards can't
            // handle the item -> return false, else return true -> all items can handle their source items
            foreach (var item in itemsToAdd)
            {
                if (GetClipboardForItem(item) == null)
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Validation runs before the clear, so a rejected selection leaves the previous clipboard
        /// content untouched.
        /// </summary>
        public void CreateFromItems(IEnumerable<ModelBase> itemsToAdd)
        {
            if (!CanCreateFromItems(itemsToAdd))
                throw new Exceptions.UnableToCreateClipboardFromDifferentTypesException();

            // clear the container
            this._clipboardContainer.Clear();

            // add each item
            foreach (var item in itemsToAdd)
            {
                AddItem(item);
            }
        }

        /// <summary>
        /// Gibt an ob mit dem aktuellen Inhalt aller Clipboards ein Einfügen im gegebenenen Ziel möglich ist.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool CanPaste(ModelBase target)
        {
            // True as soon as any held clipboard accepts the target. An empty container gives
            // false.
            bool canPaste = false;
            foreach (var clipboard in _clipboardContainer)
            {
                if (clipboard.CanPaste(target))
                {
                    canPaste = true;
                    break;
                }
            }
            return canPaste;
        }
        /// <summary>
        /// Gibt an ob mit dem aktuellen Inhalt aller Clipboards ein Einfügen im gegebenenen Ziel möglich ist.
        /// </summary>
        /// <param name="targets"></param>
        /// <returns></returns>
        public bool CanPaste(IEnumerable<ModelBase> targets)
        {
            bool canPaste = false;
            foreach (var clipboard in _clipboardContainer)
            {
                if (clipboard.CanPaste(targets))
                {
                    canPaste = true;
                    break;
                }
            }
            return canPaste;
        }
        public bool CanCut()
        {
            bool canCut = false;
            foreach (var clipboard in _clipboardContainer)
            {
                if (clipboard.CanCut())
                {
                    canCut = true;
                    break;
                }
            }
            return canCut;
        }
        /// <summary>
        /// Null or empty input can never be cut.
        /// </summary>
        public bool CanCut(IEnumerable<ModelBase> itemsToCut)
        {
            if (itemsToCut == null || itemsToCut.Count() < 1)
                return false;

            // can create single clipboard from given items?
            if (!CanCreateFromItems(itemsToCut))
                return false;

            // for each item, create a clipboard, add the item and look if it can cut
            foreach (var item in itemsToCut)
            {
                // Uses throwaway clipboards, so checking leaves the held content untouched. The
                // non-null result is guaranteed by CanCreateFromItems above.
                ClipboardBase clipboard = CreateNewClipboardForItem(item);
                clipboard.Add(item);
                if (!clipboard.CanCut())
                    return false;
            }

            return true;
        }
        public void Paste(ModelBase target)
        {
            // first try to paste into the given target
            if (!CanPaste(target))
                throw new Exceptions.InvalidTargetGivenException();

            // Every held clipboard that accepts the target pastes into it, not only the first one.
            foreach (var clipboard in _clipboardContainer)
            {
                // if the clipboard can paste into the given target, we can paste
                if (clipboard.CanPaste(target))
                    clipboard.Paste(target);
            }
        }

        /// <summary>
        /// Schneidet die Verfahren der enthaltenen Clipboards aus.
        /// Der Schnitt wird also an die jeweiligen Verfahren der Clipboards delegiert.
        /// </summary>
        public void Cut()
        {
            // Also thrown when the container is empty.
            if (!CanCut())
                throw new NotImplementedException();

            foreach (var clipboard in _clipboardContainer)
            {
                // if the clipboard can cut it
                if (clipboard.CanCut())
                {
                    // Hier wird der Typ des ClipboardInitTypes gesetzt, damit die Clipboards beim späteren
                    // Einfügen auch wissen, wie sie damit umzugehen haben. 
                    clipboard.ClipboardInitType = ClipboardInitType.FromCut;
                    clipboard.Cut();
                }

            }
        }
        public void Paste(IEnumerable<ModelBase> targets)
        {
            // first try to paste into the given target
            if (!CanPaste(targets))
                throw new Exceptions.InvalidTargetGivenException();

            foreach (var clipboard in _clipboardContainer)
            {
                // if the clipboard can paste into the given target, we can paste
                if (clipboard.CanPaste(targets))
                    clipboard.Paste(targets);
            }
        }
    }
}
