/*
 * Event arguments that carry a change kind, an optional hint, the sender, the added and removed
 * elements, and one representative data object. The second constructor takes that object from the
 * first added element and falls back to the first removed one. The first constructor leaves the
 * element lists and the sender null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Draviza.Piro.AppController
{
	public class DataChangedEventArgs : EventArgs
	{
		IEnumerable<object> _addedElements;
		IEnumerable<object> _removedElements;

		public DataChangedEventArgs(DataChangedEvents eventName, object dataObject)
		{
			_dataObject = dataObject;
			_eventName = eventName;
		}

		/// <summary>
		/// Both added and removed are enumerated, so neither may be null. A null first element
		/// counts as absent: with added = [null, x], DataObject comes from removed, not from x. If
		/// both are empty, DataObject stays null.
		/// </summary>
		public DataChangedEventArgs(DataChangedEvents eventName, DataChangedHint hint, IEnumerable<object> added, IEnumerable<object> removed, object sender)
		{
			_eventName = eventName;
			_hint = hint;
			_addedElements = added;
			_removedElements = removed;
			_sender = sender;
			// store a generic reference to the first added/removed object
			if (added.FirstOrDefault() != null)
				_dataObject = added.First();
			else if (removed.FirstOrDefault() != null)
				_dataObject = removed.First();
		}

		object _dataObject;
		public object DataObject
		{
			get { return _dataObject; }
			set { _dataObject = value; }
		}

		DataChangedEvents _eventName;
		public DataChangedEvents EventName
		{
			get { return _eventName; }
		}

		DataChangedHint _hint;
		public DataChangedHint Hint
		{
			get { return _hint; }
			set { _hint = value; }
		}

		object _sender;
		public object Sender
		{
			get { return _sender; }
			set { _sender = value; }
		}

		public IEnumerable<object> AddedElements
		{
			get { return _addedElements; }
			set { _addedElements = value; }
		}

		public IEnumerable<object> RemovedElements
		{
			get { return _removedElements; }
			set { _removedElements = value; }
		}

		bool _isAsynchronous;
		public bool IsAsynchronous
		{
			get { return _isAsynchronous; }
			set { _isAsynchronous = value; }
		}
	}
}
