using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Clipboard
{
    /// <summary>
    /// A clipboard for one item type: it gathers the items copied or cut and pastes them into a
    /// target. <see cref="Clipboard"/> holds one per type.
    /// </summary>
    public abstract class ClipboardBase
    {
        protected IApplicationController ApplicationController;

        protected ClipboardBase(IApplicationController applicationController)
        {
            ApplicationController = applicationController;
            ClipboardInitType = ClipboardInitType.FromCopy;
        }

        /// <summary>
        /// How the content got into the clipboard; set to FromCut before Cut.
        /// </summary>
        public ClipboardInitType ClipboardInitType { get; set; }

        public abstract void Add(ModelBase item);

        public abstract bool CanPaste(ModelBase target);

        /// <summary>
        /// True when there is at least one target and every target can take the content.
        /// </summary>
        public virtual bool CanPaste(IEnumerable<ModelBase> targets)
        {
            if (targets == null || !targets.Any())
                return false;

            return targets.All(target => CanPaste(target));
        }

        public abstract bool CanCut();

        public abstract void Cut();

        public abstract void Paste(ModelBase target);

        public virtual void Paste(IEnumerable<ModelBase> targets)
        {
            foreach (ModelBase target in targets.ToList())
            {
                Paste(target);
            }
        }
    }
}
