/*
 * Exception type for volume import failures, with the standard constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace VolumeImportFilter
{
	[Serializable]
	public class VolumeImportException : Exception
	{
		public VolumeImportException() { }
		public VolumeImportException(string message) : base(message) { }
		public VolumeImportException(string message, Exception innerException) : base(message, innerException) { }
		/// <summary>
		/// Rebuilds the exception when it is deserialized.
		/// </summary>
		protected VolumeImportException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
