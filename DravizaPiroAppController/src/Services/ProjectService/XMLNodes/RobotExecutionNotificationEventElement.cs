/*
 * Converts a robot notification event to XML attributes and back. The writing constructor stores
 * the code by enum name, each optional string only when it is not null, and then the execution
 * time through the base element. The reading constructor first parses the code, then lets the
 * virtual CreateNotificationEvent build the event, and finally copies the optional strings and the
 * time onto it. AddWellAttribute and ReadWellAttribute form a pair: a well is stored by its
 * ObjectId and resolved through the guid-to-object map that is built during load.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    /// <summary>
    /// XML element for a robot notification: the notification code (by name) and its two optional
    /// data strings.
    /// </summary>
    public class RobotExecutionNotificationEventElement : RobotExecutionBaseEventElement
    {
        private RobotNotificationEvent _notificationEvent;

        public RobotExecutionNotificationEventElement(RobotNotificationEvent notificationEvent, XmlDocument xdoc, string elementName)
            : base(elementName, xdoc)
        {
            _notificationEvent = notificationEvent;

            XmlAttribute attr = xdoc.CreateAttribute("notificationCode");
            // The code is stored as its enum member name because ReadNotificationCode parses it
            // back by name, so renaming a member makes older files fail to read.
            attr.InnerText = notificationEvent.RobotNotificationCode.ToString();
            Attributes.Append(attr);

            // A null string is written as no attribute, so that it reads back as null.
            if (notificationEvent.OptionalDataString != null)
            {
                attr = xdoc.CreateAttribute("optionalDataString");
                attr.InnerText = notificationEvent.OptionalDataString;
                Attributes.Append(attr);
            }

            if (notificationEvent.AdditionalData != null)
            {
                attr = xdoc.CreateAttribute("additionalData");
                attr.InnerText = notificationEvent.AdditionalData;
                Attributes.Append(attr);
            }

            AddDateTimeInformationToXMLElement(notificationEvent);
        }

        public RobotExecutionNotificationEventElement(XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
            : base(node.Name, node.OwnerDocument)
        {
            // The event is created before ReadNotificationData runs, so the optional strings and
            // the time land on whatever type an override returns. The override also gets the node
            // and the map, so it can read its own attributes.
            RobotNotificationEvent notificationEvent = CreateNotificationEvent(ReadNotificationCode(node), node, guidToObject);
            ReadNotificationData(node, notificationEvent);
            _notificationEvent = notificationEvent;
        }

        public RobotNotificationEvent RobotNotificationEvent
        {
            get { return _notificationEvent; }
            set { _notificationEvent = value; }
        }

        /// <summary>
        /// Builds the event the node is read into; the skip notifications build their own type.
        /// </summary>
        protected virtual RobotNotificationEvent CreateNotificationEvent(RobotNotificationCode notificationCode,
            XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
        {
            return new RobotNotificationEvent(notificationCode);
        }

        /// <summary>
        /// Writes the well's ObjectId, or an empty string for no well.
        /// </summary>
        protected void AddWellAttribute(string attributeName, Well well)
        {
            XmlAttribute attr = OwnerDocument.CreateAttribute(attributeName);
            // An empty value is the case ReadWellAttribute turns back into null.
            attr.InnerText = well != null ? well.ObjectId.ToString() : string.Empty;
            Attributes.Append(attr);
        }

        /// <summary>
        /// Reads a well saved by AddWellAttribute; a missing, empty or unknown reference gives null.
        /// </summary>
        protected static Well ReadWellAttribute(XmlNode node, string attributeName, Dictionary<Guid, ModelBase> guidToObject)
        {
            if (node.Attributes[attributeName] == null || string.IsNullOrEmpty(node.Attributes[attributeName].Value))
            {
                return null;
            }

            ModelBase well;
            // A guid that is not in the map leaves well null, and an object of another type
            // becomes null through the as-cast. A malformed guid string makes the Guid constructor
            // throw.
            guidToObject.TryGetValue(new Guid(node.Attributes[attributeName].Value), out well);
            return well as Well;
        }

        private static RobotNotificationCode ReadNotificationCode(XmlNode node)
        {
            // A missing attribute throws on .Value, and a name that matches no member makes
            // Enum.Parse throw, which stops the whole read.
            return (RobotNotificationCode)Enum.Parse(typeof(RobotNotificationCode), node.Attributes["notificationCode"].Value);
        }

        private void ReadNotificationData(XmlNode node, RobotNotificationEvent notificationEvent)
        {
            // An absent attribute leaves the value the created event already has, which mirrors
            // the writer skipping null strings.
            if (node.Attributes["optionalDataString"] != null)
            {
                notificationEvent.OptionalDataString = node.Attributes["optionalDataString"].Value;
            }

            if (node.Attributes["additionalData"] != null)
            {
                notificationEvent.AdditionalData = node.Attributes["additionalData"].Value;
            }

            SetDateTimeInformationOnRobotExecutionEvent(node, notificationEvent);
        }
    }
}
