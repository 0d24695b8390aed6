/*
 * Writes a skipped dispension notification with its source and target wells as sourceWell and
 * targetWell attributes, and reads it back. The base element handles the notification itself. This
 * class adds the two attributes on write, and on read builds the event in CreateNotificationEvent
 * from the read notification code and both wells.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    /// <summary>
    /// XML element for a skipped dispension: the notification plus the ObjectIds of the source and
    /// target wells.
    /// </summary>
    public class RobotNotificationSkipDispensionEventElement : RobotExecutionNotificationEventElement
    {
        public RobotNotificationSkipDispensionEventElement(RobotNotificationSkipDispensionEvent skipEvent, XmlDocument xdoc)
            : base(skipEvent, xdoc, "RobotNotificationSkipDispensionEvent")
        {
            AddWellAttribute("sourceWell", skipEvent.SourceWell);
            AddWellAttribute("targetWell", skipEvent.TargetWell);
        }

        public RobotNotificationSkipDispensionEventElement(XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
            : base(node, guidToObject)
        {
        }

        public RobotNotificationSkipDispensionEvent RobotNotificationSkipDispensionEvent
        {
            // Null when the base element holds an event of another type.
            get { return RobotNotificationEvent as RobotNotificationSkipDispensionEvent; }
        }

        protected override RobotNotificationEvent CreateNotificationEvent(RobotNotificationCode notificationCode,
            XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
        {
            // Each attribute name must stay the one the write constructor uses for that well;
            // swapping the two names would swap source and target on reading.
            return new RobotNotificationSkipDispensionEvent(notificationCode,
                ReadWellAttribute(node, "sourceWell", guidToObject),
                ReadWellAttribute(node, "targetWell", guidToObject));
        }
    }
}
