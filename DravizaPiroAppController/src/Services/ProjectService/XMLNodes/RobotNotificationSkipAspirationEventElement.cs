/*
 * Writes a skipped aspiration notification with its source well as a sourceWell attribute, and
 * reads it back. The base element handles the notification itself. This class adds the well
 * attribute on write, and on read supplies through CreateNotificationEvent the event built from
 * the read notification code and that well.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    /// <summary>
    /// XML element for a skipped aspiration: the notification plus the source well's ObjectId.
    /// </summary>
    public class RobotNotificationSkipAspirationEventElement : RobotExecutionNotificationEventElement
    {
        public RobotNotificationSkipAspirationEventElement(RobotNotificationSkipAspirationEvent skipEvent, XmlDocument xdoc)
            : base(skipEvent, xdoc, "RobotNotificationSkipAspirationEvent")
        {
            AddWellAttribute("sourceWell", skipEvent.SourceWell);
        }

        public RobotNotificationSkipAspirationEventElement(XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
            : base(node, guidToObject)
        {
        }

        public RobotNotificationSkipAspirationEvent RobotNotificationSkipAspirationEvent
        {
            // Null when the base element holds an event of another type.
            get { return RobotNotificationEvent as RobotNotificationSkipAspirationEvent; }
        }

        protected override RobotNotificationEvent CreateNotificationEvent(RobotNotificationCode notificationCode,
            XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
        {
            // Reads the same sourceWell attribute name the write constructor uses, passing on the
            // guid map it was given.
            return new RobotNotificationSkipAspirationEvent(notificationCode, ReadWellAttribute(node, "sourceWell", guidToObject));
        }
    }
}
