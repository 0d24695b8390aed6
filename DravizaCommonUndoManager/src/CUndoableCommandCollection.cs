/*
 * Groups several commands so the undo manager treats them as one step. Execute and RedoExecute run
 * the children in the order they were added, and UndoExecute reverses them from the last child to
 * the first.
 */
using System.Collections;

namespace Draviza.Common.UndoManager
{
    public class CUndoableCommandCollection : CUndoableCommand
    {
        public CUndoableCommandCollection()
        {
            m_colCmd = new ArrayList();
        }

        public void AddCommand(CUndoableCommand i_oCmdToAdd)
        {
            m_colCmd.Add(i_oCmdToAdd);
        }
        public void AddCommandAt(CUndoableCommand i_oCmdToAdd, int i_nPos)
        {
            // Throws if the position is negative or greater than the current count.
            m_colCmd.Insert(i_nPos, i_oCmdToAdd);
        }
        public override void Execute()
        {
            foreach (CUndoableCommand oCmd in m_colCmd)
            {
                oCmd.Execute();
            }
        }
        public override void UndoExecute()
        {
            // Going backwards means later changes are undone before the earlier ones they may rely
            // on.
            for (int i = m_colCmd.Count - 1; i >= 0; i--)
            {
                CUndoableCommand oCmd = (CUndoableCommand)m_colCmd[i];
                oCmd.UndoExecute();
            }
        }
        public override void RedoExecute()
        {
            foreach (CUndoableCommand oCmd in m_colCmd)
            {
                oCmd.RedoExecute();
            }
        }
        public ArrayList Commands
        {
            get
            {
                // Callers cannot modify the list through this wrapper, but it reflects commands
                // added after it was obtained.
                return ArrayList.ReadOnly(m_colCmd);
            }
        }
        private ArrayList m_colCmd;
    }
}
