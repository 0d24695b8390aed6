/*
 * Builds the navigation-tree entry for a normalization definition. FetchErrorsForModelObject
 * collects current-project validation messages for the definition and for each dilution that its
 * sample transports lead to, and stores them in the inherited _validationMessages field.
 * Notifications formats that stored list, so it reflects only the most recent fetch. The
 * position-count badge is always visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain.Validation;
using Draviza.Piro.Domain;
using Draviza.Common.Texts;
using System.Windows;
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.ViewModels.Navigation
{
    public class NavigationItemNormalizationViewModel : NavigationItemBaseViewModel
    {
        /// <summary>
        /// Used for notification types, tokens and the summary line.
        /// </summary>
        private ModuleTextsCache _validationModuleTexts = new ModuleTextsCache("Piro", "Validation");
        /// <summary>
        /// Used only for field names, looked up by the message's Field value.
        /// </summary>
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "NavigationItemNormalizationViewModel");

        public NavigationItemNormalizationViewModel(string nameInit, IApplicationController appController)
            : base(nameInit, appController)
        {

        }

        public NavigationItemNormalizationViewModel(string nameInit, NavigationItemBaseViewModel parentInit, IApplicationController appController)
            : base(nameInit, parentInit, appController)
        {

        }
        /// <summary>
        /// The list is rebuilt on every call, so messages from an earlier call are replaced rather
        /// than added to.
        /// </summary>
        public override void FetchErrorsForModelObject()
        {
            List<ValidationMessage> validationMessages = new List<ValidationMessage>();
            NormalizationDefinition normalizationDefinition = ModelObject as NormalizationDefinition;
            ReadOnlyCollection<ValidationMessage> normalizationDefinitionValidationMessages = _appController.GetCurrentProject().FindValidationMessages(normalizationDefinition);
            validationMessages.AddRange(normalizationDefinitionValidationMessages);

            // Only transports whose target is a DilutionBase add messages; transports with any
            // other target are skipped.
            ReadOnlyCollection<FluidTransport> sampleTransports = GetAllTransportsForSampleGroupAndChildren(normalizationDefinition);
            foreach (FluidTransport transport in sampleTransports)
            {
                if (transport.Target is DilutionBase)
                {
                    ReadOnlyCollection<ValidationMessage> dilutionValidationMessages = _appController.GetCurrentProject().FindValidationMessages(transport.Target as ModelBase);
                    validationMessages.AddRange(dilutionValidationMessages);
                }
            }

            this._validationMessages = validationMessages.AsReadOnly();
        }
        public override string Notifications
        {
            get
            {
                List<string> notificationLines = new List<String>();
                bool messagesFound = false;
                foreach (var message in this._validationMessages)
                {
                    // A message about another object is listed only if that object is a
                    // NormalizationContent or has the exact type Sample, so a subclass of Sample
                    // does not match. Any other such message only sets the flag for the summary
                    // line.
                    if (message.ModelObject != this.ModelObject && !(message.ModelObject is NormalizationContent) && message.ModelObject.GetType() != typeof(Sample))
                    {
                        messagesFound = true;
                        continue;
                    }

                    string notificationToken = message.NotificationToken.ToString();
                    string objectName = message.ModelObject.DisplayName;
                    string messageSourceName = _validationModuleTexts.GetText(message.NotificationType.ToString(), message.NotificationType.ToString()) + ": ";

                    string notificationValue = messageSourceName + objectName;
                    // With a field the line reads "<type>: <name>: <field> - <token>"; without one
                    // it reads "<type>: <name> - <token>". A null Field and an empty Field give
                    // the same result.
                    if (message.Field != null && message.Field != String.Empty)
                    {
                        notificationValue = notificationValue + ": " + _moduleTexts.GetText(message.Field, message.Field) + " - ";
                    }
                    else
                    {
                        notificationValue = notificationValue + " - ";
                    }
                    notificationLines.Add(notificationValue + _validationModuleTexts.GetText(notificationToken, notificationToken));
                }
                if (messagesFound)
                {
                    // The summary goes in once at index 0, above the other lines, however many
                    // messages were skipped.
                    string message = _validationModuleTexts.GetText("NormalizationsCheckIssues", "Some normalizations have errors or warnings." + 
                        "Please check each single definition for validity.");
                    notificationLines.Insert(0, message);
                }
                return string.Join("\n", notificationLines);
            }
        }
        public override Visibility PositionCountVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }
        public override string DisplayPositionCount
        {
            get
            {
                // A direct cast, so a model object that is not a PositionGroup throws. For
                // example, 8 positions display as "(8)".
                PositionGroup positionGroup = (PositionGroup)ModelObject;
                return "(" + positionGroup.Positions.Count + ")";
            }
        }
    }
}
