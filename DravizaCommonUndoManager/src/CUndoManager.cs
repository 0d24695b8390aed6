/*
 * Keeps a history of executed commands so they can be undone and redone. Execute runs a command
 * and pushes it onto the undo stack. Undo moves the top command to the redo stack, and Redo moves
 * it back. Each stack drops its oldest entries once it reaches its size limit. Three flags record
 * which operation is in progress, so Undo and Redo reject calls made while an undo or redo is
 * running, and listeners are told through StateChanged after each change.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.ComponentModel;
namespace Draviza.Common.UndoManager
{
    public class CUndoManager
    {
        /// <summary>
        /// A bounded stack whose top is the end of the list and whose oldest entry is at index 0.
        /// </summary>
        private class CommandStack
        {
            /// <summary>
            /// Drops entries from the bottom, calling Cleanup on each, until the count is below the
            /// limit; for example, a size of 5 with 5 entries drops one. If the limit is zero or
            /// negative, every entry is dropped.
            /// </summary>
            private void TrimInternalList()
            {
                int limit = m_nSize;
                while (m_arlStack.Count > 0 && m_arlStack.Count >= limit)
                {
                    CUndoableCommand oCmd = (CUndoableCommand)m_arlStack[0];
                    oCmd.Cleanup();
                    m_arlStack.RemoveAt(0);
                }

            }
            public CommandStack()
            {
                m_arlStack = new ArrayList();
            }
            public CommandStack(int i_nSize)
            {
                m_arlStack = new ArrayList();
                m_nSize = i_nSize;
            }

            /// <summary>
            /// Returns the live list itself, not a copy.
            /// </summary>
            internal ArrayList InternalList
            {
                get
                {
                    return m_arlStack;
                }
            }
            /// <summary>
            /// Trimming before the add keeps the count at or below the size once the new command is
            /// in; with size 100 and 100 entries, the oldest is dropped and the count stays 100.
            /// </summary>
            public void Push(CUndoableCommand i_cmdToAdd)
            {
                TrimInternalList();
                m_arlStack.Add(i_cmdToAdd);
            }
            /// <summary>
            /// Throws if the stack is empty, so callers check Count first.
            /// </summary>
            public CUndoableCommand Pop()
            {
                var oRet = (CUndoableCommand)m_arlStack[m_arlStack.Count - 1];
                m_arlStack.RemoveAt(m_arlStack.Count - 1);
                return oRet;
            }
            public CUndoableCommand Peek()
            {
                return (CUndoableCommand)m_arlStack[m_arlStack.Count - 1];
            }
            /// <summary>
            /// Every dropped command gets Cleanup before the list is emptied.
            /// </summary>
            public void Clear()
            {
                foreach (CUndoableCommand oCmd in m_arlStack)
                {
                    oCmd.Cleanup();
                }
                m_arlStack.Clear();
            }

            public int Size
            {
                get
                {
                    return m_nSize;
                }
                set
                {

                    // Trimming after the change removes entries until the count is below the new
                    // size; for example, Size = 3 with 5 entries leaves 2.
                    m_nSize = value;
                    TrimInternalList();
                }
            }

            public int Count
            {
                get
                {
                    return m_arlStack.Count;
                }
            }
            private ArrayList m_arlStack;
            /// <summary>
            /// Used only by the parameterless constructor; the manager passes its own size.
            /// </summary>
            private int m_nSize = 5;
        }
        private static CUndoManager m_oUndoManager = null;
        /// <summary>
        /// Creates the shared instance on the first call. The public constructor still allows
        /// separate managers.
        /// </summary>
        public static CUndoManager GetInstance()
        {
            if (m_oUndoManager == null)
            {
                m_oUndoManager = new CUndoManager();
            }
            return m_oUndoManager;
        }

        public CUndoManager()
        {
            // Both stacks get the same limit of 100.
            m_nCountUndoable = 100;
            m_stackUndo = new CommandStack(m_nCountUndoable);
            m_stackRedo = new CommandStack(m_nCountUndoable);
        }
        public int CountUndoable
        {
            get
            {
                return m_nCountUndoable;
            }
            set
            {
                m_nCountUndoable = value;
                // Applies the new limit to both stacks, so existing history beyond it is trimmed
                // at once.
                m_stackRedo.Size = m_nCountUndoable;
                m_stackUndo.Size = m_nCountUndoable;
            }
        }
        public virtual bool UndoPossible
        {
            get
            {
                return (m_stackUndo.Count > 0);
            }
        }
        public virtual bool RedoPossible
        {
            get
            {
                return m_stackRedo.Count > 0;
            }
        }
        public virtual void Execute(CUndoableCommand i_command)
        {
            // Only undo and redo are blocked here, so a command may call Execute from inside
            // another Execute.
            if ((m_bUndo) || (m_bRedo))
            {
                throw new ApplicationException("Recursive call of undoable commands detected.");
            }
            try
            {
                try
                {
                    m_bExecute = true;
                    // The command runs before it is recorded, so a command that throws never
                    // reaches the undo stack.
                    i_command.Execute();
                    m_stackUndo.Push(i_command);
                    // Any new action discards the redo history, and those commands get Cleanup.
                    m_stackRedo.Clear();
                    if (StateChangedEvent != null)
                        StateChangedEvent(this, new EventArgs());
                }
                catch (CancelUndoableCommandExecutionException)
                {
                    // Don't add since the command execution was canceled.
                }
            }
            finally
            {
                // Runs on every exit, including when an exception other than the cancel exception
                // propagates to the caller.
                m_bExecute = false;
            }
        }
        public virtual void Undo()
        {
            if ((m_bUndo) || (m_bRedo))
            {
                throw new ApplicationException("Recursive call of undoable commands detected.");
            }
            try
            {
                m_bUndo = true;
                {
                    // On an empty undo stack, nothing runs and no event is raised.
                    if (m_stackUndo.Count > 0)
                    {
                        CUndoableCommand oCmd = m_stackUndo.Pop();
                        oCmd.UndoExecute();
                        // The undone command becomes the next one Redo will replay.
                        m_stackRedo.Push(oCmd);
                        if (StateChangedEvent != null)
                            StateChangedEvent(this, new EventArgs());
                    }
                }
            }
            finally
            {
                m_bUndo = false;
            }
        }
        public virtual void Redo()
        {
            if ((m_bUndo) || (m_bRedo))
            {
                throw new ApplicationException("Recursive call of undoable commands detected.");
            }
            try
            {
                m_bRedo = true;
                {
                    if (m_stackRedo.Count > 0)
                    {
                        CUndoableCommand oCmd = m_stackRedo.Pop();
                        // RedoExecute is used instead of Execute, so a command can replay without
                        // repeating its first-run work.
                        oCmd.RedoExecute();
                        // Pushing back onto the undo stack may drop its oldest entry if it is
                        // full.
                        m_stackUndo.Push(oCmd);
                        if (StateChangedEvent != null)
                            StateChangedEvent(this, new EventArgs());
                    }
                }
            }
            finally
            {
                m_bRedo = false;
            }
        }
        public bool DuringExecute
        {
            get
            {
                return m_bExecute;
            }
        }
        public bool DuringUndo
        {
            get
            {
                return m_bUndo;
            }
        }
        public bool DuringRedo
        {
            get
            {
                return m_bRedo;
            }
        }
        public bool DuringAction
        {
            get
            {
                return (m_bExecute || m_bUndo || m_bRedo);
            }
        }
        /// <summary>
        /// Raises StateChanged even when both stacks were already empty.
        /// </summary>
        public void Clear()
        {
            m_stackUndo.Clear();
            m_stackRedo.Clear();
            if (StateChangedEvent != null)
                StateChangedEvent(this, new EventArgs());
        }
        public delegate void StateChangedEventHandler(object sender, System.EventArgs e);
        private StateChangedEventHandler StateChangedEvent;
        public event StateChangedEventHandler StateChanged
        {
            // The synchronized accessors lock on the instance while handlers are added or removed.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                StateChangedEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                StateChangedEvent -= value;
            }
        }
        private CommandStack m_stackUndo;
        private CommandStack m_stackRedo;
        private bool m_bUndo = false;
        private bool m_bRedo = false;
        private bool m_bExecute = false;
        private int m_nCountUndoable = 0;
        public string DescriptionUndo
        {
            get
            {
                // Gives the top command's Description, or an empty string when nothing can be
                // undone, so a menu label can use it directly.
                if (UndoPossible)
                {
                    var oCmd = m_stackUndo.Peek();
                    return oCmd.Description;
                }
                return ("");
            }
        }
        public string DescriptionRedo
        {
            get
            {
                if (RedoPossible)
                {
                    var oCmd = m_stackRedo.Peek();
                    return oCmd.Description;
                }
                return ("");
            }
        }
    }

}
