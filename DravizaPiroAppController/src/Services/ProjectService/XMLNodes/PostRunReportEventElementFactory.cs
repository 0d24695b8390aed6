/*
 * Chooses the XML element class for post-run report events in both directions. GetXmlElement
 * chooses by the runtime type of a domain event, and GetRobotExecutionEvent chooses by the name of
 * an XML node. Both return null for any type or name that is not listed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.TransportCommands;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    public abstract class PostRunReportEventElementFactory
    {
        /// <summary>
        /// The checks use is, so an object matches the first branch whose type it derives from. A
        /// more specific event type must therefore be tested before any of its base types.
        /// </summary>
        public static XmlNode GetXmlElement(RobotExecutionBase execBase, XmlDocument xdoc)
        {
            if (execBase is RobotExecutionStartEvent)
            {
                return new RobotExecutionStartEventElement(execBase as RobotExecutionStartEvent, xdoc);
            }
            else if (execBase is RobotExecutionEvent)
            {
                return new RobotExecutionEventElement(execBase as RobotExecutionEvent, xdoc);
            }
            else if (execBase is RobotExecutionPauseEvent)
            {
                return new RobotExecutionPauseEventElement(execBase as RobotExecutionPauseEvent, xdoc);
            }
            else if (execBase is RobotExecutionStopEvent)
            {
                return new RobotExecutionStopEventElement(execBase as RobotExecutionStopEvent, xdoc);
            }
            else if(execBase is RobotExecutionError)
            {
                return new RobotExecutionErrorElement(execBase as RobotExecutionError, xdoc);
            }
            else if (execBase is RobotNotificationSkipDispensionEvent)
            {
                return new RobotNotificationSkipDispensionEventElement(execBase as RobotNotificationSkipDispensionEvent, xdoc);
            }
            else if (execBase is RobotNotificationSkipAspirationEvent)
            {
                return new RobotNotificationSkipAspirationEventElement(execBase as RobotNotificationSkipAspirationEvent, xdoc);
            }
            else if (execBase is RobotNotificationEvent)
            {
                // The element name is passed explicitly so that the reader's case
                // "RobotNotificationEvent" finds it again.
                return new RobotExecutionNotificationEventElement(execBase as RobotNotificationEvent, xdoc, "RobotNotificationEvent");
            }
                
            return null;
        }

        public static RobotExecutionBaseEventElement GetRobotExecutionEvent(XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
        {
            if (node == null)
            {
                throw new ArgumentNullException("XmlNode node must not be null.");
            }

            // Matches on Name, which includes any prefix. Node names must equal exactly the names
            // the element classes write.
            string type = node.Name;

            switch (type)
            {
                case "RobotExecutionStartEvent":
                    // Start, pause and stop events are rebuilt from the node alone; the other
                    // events also need guidToObject to resolve references.
                    return new RobotExecutionStartEventElement(node);

                case "RobotExecutionPauseEvent":
                    return new RobotExecutionPauseEventElement(node);

                case "RobotExecutionStopEvent":
                    return new RobotExecutionStopEventElement(node);

                case "RobotExecutionError":
                    return new RobotExecutionErrorElement(node, guidToObject);

                case "RobotExecutionEvent":
                    return new RobotExecutionEventElement(node, guidToObject);

                case "RobotNotificationEvent":
                    return new RobotExecutionNotificationEventElement(node, guidToObject);

                case "RobotNotificationSkipDispensionEvent":
                    return new RobotNotificationSkipDispensionEventElement(node, guidToObject);

                case "RobotNotificationSkipAspirationEvent":
                    return new RobotNotificationSkipAspirationEventElement(node, guidToObject);

                default:
                    // An unknown node name gives null, so callers must check the result.
                    return null;
            }
        }
    }
}
