/*
 * Turns an executed transport command event into an XML element and back. Writing keeps the event,
 * asks TransportCommandElementFactory for a child element for its command and then adds the
 * execution time through the base element. Reading asks the same factory for an element from the
 * node's first child, builds a new RobotExecutionEvent from that element's command and then copies
 * the saved time onto the new event.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    /// <summary>
    /// XML element for an executed transport command: the command is written as the only child
    /// element, by the transport command element factory.
    /// </summary>
    public class RobotExecutionEventElement : RobotExecutionBaseEventElement
    {
        private RobotExecutionEvent _robotExecutionEvent;

        public RobotExecutionEventElement(RobotExecutionEvent executionEvent, XmlDocument xdoc)
            : base("RobotExecutionEvent", xdoc)
        {
            _robotExecutionEvent = executionEvent;

            // A null command writes no child, which reads back as an event with a null command.
            if (executionEvent.TransportCommand != null)
            {
                AppendChild(TransportCommandElementFactory.GetTransportCommandElement(executionEvent.TransportCommand, xdoc));
            }

            AddDateTimeInformationToXMLElement(executionEvent);
        }

        /// <summary>
        /// Builds an empty element of the same name in the node's document; what is read ends up in
        /// RobotExecutionEvent, not in this element's children.
        /// </summary>
        public RobotExecutionEventElement(XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
            : base(node.Name, node.OwnerDocument)
        {
            TransportCommandBase transportCommand = null;
            // Only the first child is tried; a name the factory does not know gives null, and the
            // command stays null.
            if (node.HasChildNodes)
            {
                TransportCommandBaseElement commandElement =
                    TransportCommandElementFactory.GetTransportCommandElement(node.FirstChild, guidToObject);
                if (commandElement != null)
                {
                    transportCommand = commandElement.TransportCommand;
                }
            }

            _robotExecutionEvent = new RobotExecutionEvent(transportCommand);
            // The saved time is applied only after the event exists, overwriting the time it was
            // created with.
            SetDateTimeInformationOnRobotExecutionEvent(node, _robotExecutionEvent);
        }

        public RobotExecutionEvent RobotExecutionEvent
        {
            get { return _robotExecutionEvent; }
            set { _robotExecutionEvent = value; }
        }
    }
}
