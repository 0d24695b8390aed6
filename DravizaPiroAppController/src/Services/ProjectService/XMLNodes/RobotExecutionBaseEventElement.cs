using System;
using System.Globalization;
using System.Xml;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    /// <summary>
    /// Base XML element of the robot run-report events. It writes and reads the time of the event;
    /// the subclasses add what their event carries.
    /// </summary>
    public abstract class RobotExecutionBaseEventElement : XmlElement
    {
        private const string ExecutionTimeAttribute = "executionTime";

        protected RobotExecutionBaseEventElement(string elementName, XmlDocument xdoc)
            : base(string.Empty, elementName, string.Empty, xdoc)
        {
        }

        /// <summary>
        /// Writes the event's execution time, in the round-trip format, so it reads back unchanged
        /// whatever the culture.
        /// </summary>
        protected void AddDateTimeInformationToXMLElement(RobotExecutionBase executionEvent)
        {
            XmlAttribute attr = OwnerDocument.CreateAttribute(ExecutionTimeAttribute);
            attr.InnerText = executionEvent.ExecutionTime.ToString("o", CultureInfo.InvariantCulture);
            Attributes.Append(attr);
        }

        /// <summary>
        /// Sets the execution time saved on the node onto the event. Without the attribute the
        /// event keeps the time it was created with.
        /// </summary>
        protected void SetDateTimeInformationOnRobotExecutionEvent(XmlNode node, RobotExecutionBase executionEvent)
        {
            if (node.Attributes[ExecutionTimeAttribute] != null)
            {
                executionEvent.ExecutionTime = DateTime.Parse(node.Attributes[ExecutionTimeAttribute].Value,
                    CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
        }
    }
}
