using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
	/// <summary>
	/// Wraps a RobotExecutionStopEvent for saving to and loading from project XML; only the date
	/// and time information is written or restored here.
	/// </summary>
	internal class RobotExecutionStopEventElement : RobotExecutionBaseEventElement
	{
		/// <summary>
		/// Contains information about the stop event of the execution of a trasnportCmd
		/// </summary>
		private RobotExecutionStopEvent _stopEvent;

		#region Constructors

		/// <summary>
		/// Used for XML Saving of a Robot Execution Event
		/// </summary>
		/// <param name="stopEvent">stop event of the execution</param>
		/// <param name="xdoc">XMLDocumemnt</param>
		public RobotExecutionStopEventElement(RobotExecutionStopEvent stopEvent, XmlDocument xdoc)
			: base("RobotExecutionStopEvent", xdoc)
		{
			_stopEvent = stopEvent;
			AddDateTimeInformationToXMLElement(stopEvent);
		}

		/// <summary>
		/// Used for XML Loading of a Robot Execution Event
		/// </summary>
		public RobotExecutionStopEventElement(XmlNode node)
			: base(node.Name, node.OwnerDocument)
		{
			// A fresh event is created on load and then filled from the node's date and time
			// values.
			_stopEvent = new RobotExecutionStopEvent();

			SetDateTimeInformationOnRobotExecutionEvent(node, _stopEvent);
		}

		#endregion
		#region Public Properties

		/// <summary>
		/// Gets or sets the RobotExecutionStopEvent
		/// </summary>
		public RobotExecutionStopEvent RobotExecutionStopEvent
		{
			get { return _stopEvent; }
			set { _stopEvent = value; }
		}
		#endregion
	}
}
