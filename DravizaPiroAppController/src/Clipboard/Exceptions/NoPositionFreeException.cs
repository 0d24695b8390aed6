/*
 * Serializable exception type with only a parameterless constructor and no extra members.
 */
using System;

namespace Draviza.Piro.AppController.Clipboard.Exceptions
{
	[Serializable]
	public class NoPositionFreeException : Exception
	{
		public NoPositionFreeException() : base()
		{ }
	}
}
