/*
 * Converts a robot execution error to and from an XML element with errorToken and additionalInfo
 * attributes plus timestamp data handled by the base class. The read constructor parses these
 * attributes into a new RobotExecutionError and exposes it through the property.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Common;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;


namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
    {
    public class RobotExecutionErrorElement : RobotExecutionBaseEventElement
        {
        #region Constructors
        public RobotExecutionErrorElement(RobotExecutionError execError, XmlDocument xdoc)
            : base("RobotExecutionError", xdoc)
            {
            _robotExecutionError = execError;

            XmlAttribute atStepToken = xdoc.CreateAttribute("errorToken");
            // Writes the enum member name, which is the form Enum.Parse in the read constructor
            // turns back into a token.
            atStepToken.InnerText = execError.ErrorToken.ToString();
            this.Attributes.Append(atStepToken);

            XmlAttribute atAdditionalInfo = xdoc.CreateAttribute("additionalInfo");
            atAdditionalInfo.InnerText = execError.AdditionalInfo;
            this.Attributes.Append(atAdditionalInfo);

            AddDateTimeInformationToXMLElement(execError);
            }

        public RobotExecutionErrorElement(System.Xml.XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
            : base(node.Name, node.OwnerDocument)
            {
            #region Get Attributes
            // The additionalInfo attribute must be present, because a missing attribute makes the
            // indexer return null and reading Value then throws.
            String additionalInfo = node.Attributes["additionalInfo"].Value;
            RobotExecutionToken errToken;
            // Any parse failure, such as a missing errorToken attribute or a name not defined in
            // RobotExecutionToken, becomes Unknown instead of aborting the load. For example,
            // "NoSuchToken" yields Unknown.
            try
                {
                errToken = (RobotExecutionToken)Enum.Parse(typeof(RobotExecutionToken),
                    node.Attributes["errorToken"].Value);
                }
            catch
                {
                errToken = RobotExecutionToken.Unknown;
                }

            RobotExecutionError = new RobotExecutionError(errToken, additionalInfo, null);
            #endregion


            // Timestamps are copied onto the error rebuilt just above, so the error must already
            // exist before this call.
            SetDateTimeInformationOnRobotExecutionEvent(node, RobotExecutionError);
            }
        #endregion


        #region Public Properties
        private RobotExecutionError _robotExecutionError;
        public RobotExecutionError RobotExecutionError
            {
            get
                {
                return _robotExecutionError;
                }
            set
                {
                _robotExecutionError = value;
                }
            }
        #endregion
        }
    }
