using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Clipboard;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Clipboard
{
    /// <summary>
    /// Clipboard for mixes: cutting removes them from the project (they keep their content),
    /// pasting puts new mixes made from them on the target positions.
    /// </summary>
    public class MixClipboard : ClipboardBase
    {
        private readonly List<Mix> _mixes = new List<Mix>();

        public MixClipboard(IApplicationController applicationController)
            : base(applicationController)
        {
        }

        public override void Add(ModelBase item)
        {
            _mixes.Add((Mix)item);
        }

        /// <summary>
        /// A mix can be pasted onto a position of a plate; the paste moves on to the next free
        /// position of that plate when the position is taken.
        /// </summary>
        public override bool CanPaste(ModelBase target)
        {
            Position position = target as Position;
            return _mixes.Count > 0 && position != null && position.Plate != null;
        }

        public override void Paste(ModelBase target)
        {
            Paste(new List<ModelBase> { target });
        }

        /// <summary>
        /// Pastes into all targets as one undoable step.
        /// </summary>
        public override void Paste(IEnumerable<ModelBase> targets)
        {
            List<Position> positions = targets.OfType<Position>().ToList();
            var command = new MixPasteFromClipboardToTargetPositionCommand(ApplicationController, _mixes, positions, ClipboardInitType);
            CUndoManager.GetInstance().Execute(command);
        }

        /// <summary>
        /// Mixes can be cut while they are all in the mix area of the current project.
        /// </summary>
        public override bool CanCut()
        {
            if (_mixes.Count < 1)
                return false;

            MixArea mixArea = ApplicationController.GetCurrentProject().FindFunctionalArea<MixArea>();
            return mixArea != null && _mixes.All(mix => mixArea.ContentList.Contains(mix));
        }

        public override void Cut()
        {
            var command = new MixCutOutCommand(ApplicationController, _mixes);
            CUndoManager.GetInstance().Execute(command);
        }
    }
}
