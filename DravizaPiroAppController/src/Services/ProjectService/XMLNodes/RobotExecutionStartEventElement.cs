using System.Xml;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    /// <summary>
    /// XML element for the start event of a robot run. It holds only the date and time information
    /// written by the base element.
    /// </summary>
    public class RobotExecutionStartEventElement : RobotExecutionBaseEventElement
    {
        private RobotExecutionStartEvent _startEvent;

        public RobotExecutionStartEventElement(RobotExecutionStartEvent startEvent, XmlDocument xdoc)
            : base("RobotExecutionStartEvent", xdoc)
        {
            _startEvent = startEvent;
            AddDateTimeInformationToXMLElement(startEvent);
        }

        public RobotExecutionStartEventElement(XmlNode node)
            : base(node.Name, node.OwnerDocument)
        {
            _startEvent = new RobotExecutionStartEvent();
            SetDateTimeInformationOnRobotExecutionEvent(node, _startEvent);
        }

        public RobotExecutionStartEvent RobotExecutionStartEvent
        {
            get { return _startEvent; }
            set { _startEvent = value; }
        }
    }
}
