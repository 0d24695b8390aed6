/*
 * Holds a run's executed robot events as one "PostRunReportEvents" XML element and turns that
 * element back into domain events. The writing constructor stamps the current OS user name and
 * appends one child per event, each built by PostRunReportEventElementFactory. The reading
 * constructor asks the same factory to wrap each child element in a typed event element, resolving
 * references through the GUID-to-object map. RobotExecutionEvents then unwraps those typed
 * elements into domain events. The reading constructor does not append the children to the new
 * element; it only keeps the wrappers in the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    public sealed class PostRunReportEventsElement : XmlElement
    {
        /// <summary>
        /// Set only by the reading constructor, in the order of the source element's children; the
        /// writing constructor leaves it unset.
        /// </summary>
        private List<RobotExecutionBaseEventElement> _robotExecutionEvents;
        public PostRunReportEventsElement(IEnumerable<RobotExecutionBase> executionBaseEvents, XmlDocument xdoc)
            : base(string.Empty, "PostRunReportEvents", string.Empty, xdoc)
        {
            // The name is taken from Environment.UserName when the element is built, not when the
            // events ran.
            XmlAttribute valueAttr = xdoc.CreateAttribute("executedUsername");
            valueAttr.InnerText = Environment.UserName;
            Attributes.Append(valueAttr);

            CreateNode(executionBaseEvents);
        }

        /// <summary>
        /// Takes the element's name and owner document from the given element. Every child node is
        /// cast to XmlElement, so the source element must hold only element children.
        /// </summary>
        public PostRunReportEventsElement(XmlElement element, Dictionary<Guid, ModelBase> guidToObject)
            : base(string.Empty, element.Name, string.Empty, element.OwnerDocument)
        {
            _robotExecutionEvents = new List<RobotExecutionBaseEventElement>();
            foreach (XmlElement child in element.ChildNodes)
            {
                _robotExecutionEvents.Add(PostRunReportEventElementFactory.GetRobotExecutionEvent(child, guidToObject));
            }
        }

        /// <summary>
        /// Builds a new list and read-only wrapper on each access. A wrapper whose type matches
        /// none of the checks below is dropped without error, so the result can be shorter than the
        /// list of wrappers.
        /// </summary>
        public ReadOnlyCollection<RobotExecutionBase> RobotExecutionEvents
        {
            get
            {
                List<RobotExecutionBase> baseEvents = new List<RobotExecutionBase>();
                foreach (RobotExecutionBaseEventElement robotExecutionEvent in _robotExecutionEvents)
                {
                    // Must be the first check,because Start is a subclass of Event and need to be distinguished.
                    if (robotExecutionEvent is RobotExecutionStartEventElement)
                    {
                        baseEvents.Add((robotExecutionEvent as RobotExecutionStartEventElement).RobotExecutionStartEvent);
                    }
                    else if (robotExecutionEvent is RobotExecutionPauseEventElement)
                    {
                        baseEvents.Add((robotExecutionEvent as RobotExecutionPauseEventElement).RobotExecutionPauseEvent);
                    }
                    else if (robotExecutionEvent is RobotExecutionStopEventElement)
                    {
                        baseEvents.Add((robotExecutionEvent as RobotExecutionStopEventElement).RobotExecutionStopEvent);
                    }
                    else if (robotExecutionEvent is RobotExecutionErrorElement)
                    {
                        baseEvents.Add((robotExecutionEvent as RobotExecutionErrorElement).RobotExecutionError);
                    }
                    else if (robotExecutionEvent is RobotExecutionEventElement)
                    {
                        baseEvents.Add((robotExecutionEvent as RobotExecutionEventElement).RobotExecutionEvent);
                    }
                    else if (robotExecutionEvent is RobotNotificationSkipAspirationEventElement)
                    {
                        baseEvents.Add((robotExecutionEvent as RobotNotificationSkipAspirationEventElement).RobotNotificationSkipAspirationEvent);
                    }
                    else if (robotExecutionEvent is RobotNotificationSkipDispensionEventElement)
                    {
                        baseEvents.Add((robotExecutionEvent as RobotNotificationSkipDispensionEventElement).RobotNotificationSkipDispensionEvent);
                    }
                    else if (robotExecutionEvent is RobotExecutionNotificationEventElement)
                    {
                        baseEvents.Add((robotExecutionEvent as RobotExecutionNotificationEventElement).RobotNotificationEvent);
                    }
                }
                return baseEvents.AsReadOnly();
            }
        }

        #region utils

        /// <summary>
        /// Appends children in the order the events are enumerated. An empty sequence leaves an
        /// element that carries only the executedUsername attribute.
        /// </summary>
        private void CreateNode(IEnumerable<RobotExecutionBase> executionBaseEvents)
        {
            foreach (RobotExecutionBase executionBaseEvent in executionBaseEvents)
            {
                AppendChild(PostRunReportEventElementFactory.GetXmlElement(executionBaseEvent, OwnerDocument));
            }
        }

        #endregion
    }
}
