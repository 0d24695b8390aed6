using System.ComponentModel;
namespace Draviza.Common.UndoManager
{
	/// <summary>
	/// Base for every action the manager records. Subclasses supply Execute and UndoExecute; the
	/// other members have working defaults.
	/// </summary>
	public abstract class CUndoableCommand
	{
        protected CUndoableCommand()
		{
			// New commands notify by default, so a subclass must opt out explicitly.
			m_bShouldNotify = true;
		}
		
		// This method should do whatever is needed to cleanup the Command. This method is called
		// when a Command gets removed from the stack.
		public virtual void Cleanup()
		{
		}
		// Specifies if the Command should notify PRISM that the Execute was called. This property
		// will have no affect on the Undo or Redo.
		public virtual bool ShouldNotify
		{
			get
			{
				return m_bShouldNotify;
			}
			set
			{
				m_bShouldNotify = value;
			}
		}
		
		private bool m_bShouldNotify;

        // Executes the command
        public abstract void Execute();

        // Undoes the command
        public abstract void UndoExecute();
        // This method is called when we do not want to redo the entire process for the command and
        // instead just reexecute the command. For example, when the user deletes an element from the the
        // program we do not want to get the string element for that element again. We only want to just
        // call execute the command that deletes it. So in the Redo part of this command, we will call Redo
        // and that will cause the command to get the string just the first time it is executed.

        public virtual void RedoExecute()
        {
            // The default redo simply runs Execute again, so a command whose Execute gathers input
            // or state it should not gather twice has to override this.
            Execute();
        }
        // This method determines if the command can be executed at the current time.
        public virtual bool CanExecute(object parameter = null)
        {
            // Always true here; the manager never calls this itself, so callers must check it
            // before passing the command to Execute.
            return true;
        }
		
		// Sets or gets the description of the command. May be used in default undo/redo menu item for example.
		public virtual string Description
		{
			get
			{
				return m_strDescription;
			}
			set
			{
				m_strDescription = value;
			}
		}
		/// <summary>
		/// Starts as null, so the manager's description properties return null for a command that
		/// never set one.
		/// </summary>
		protected string m_strDescription;
	}
}
