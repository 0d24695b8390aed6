using System;

namespace Draviza.Piro.AppController
{
	/// <summary>
	/// This class is used for the helper thread notification to notify progress in gui.
	/// </summary>
	public class NotifyProgressEventArgs : EventArgs
	{
		private readonly double _progressValue;

		/// <summary>
		/// The value is fixed at construction, so each progress update needs a new instance.
		/// </summary>
		public NotifyProgressEventArgs(double progressValue)
		{
			_progressValue = progressValue;
		}

		public double ProgressValue
		{
			get { return _progressValue; }
		}
	}
}
