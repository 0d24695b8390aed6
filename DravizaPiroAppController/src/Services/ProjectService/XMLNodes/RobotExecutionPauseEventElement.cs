/*
 * Wraps a robot pause event as an XML element. One constructor writes the event's date and time
 * onto a new element named "RobotExecutionPauseEvent"; the other creates a fresh pause event and
 * fills its date and time from an existing node.
 */
using System.Xml;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    class RobotExecutionPauseEventElement : RobotExecutionBaseEventElement
    {
        RobotExecutionPauseEvent _pauseEvent;

        public RobotExecutionPauseEventElement(RobotExecutionPauseEvent pauseEvent, XmlDocument xdoc):
            base("RobotExecutionPauseEvent", xdoc)
        {
            _pauseEvent = pauseEvent;
            AddDateTimeInformationToXMLElement(pauseEvent);
        }

        /// <summary>
        /// The element takes the node's own name and document rather than the fixed name.
        /// </summary>
        public RobotExecutionPauseEventElement(XmlNode node):
            base(node.Name, node.OwnerDocument)
        {
            _pauseEvent = new RobotExecutionPauseEvent();
            SetDateTimeInformationOnRobotExecutionEvent(node, _pauseEvent);
        }

        public RobotExecutionPauseEvent RobotExecutionPauseEvent
        {
            get { return _pauseEvent; }
            set { _pauseEvent = value; }
        }
      
    
    }
}
