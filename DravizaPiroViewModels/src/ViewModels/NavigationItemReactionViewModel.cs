/*
 * Builds the navigation-tree entry for a reaction definition. FetchErrorsForModelObject gathers
 * current-project validation messages for the definition and then for each of its components into
 * the inherited _validationMessages field, and Notifications formats one line per message. The
 * badges come from the definition: a position count that also shows the content count when the
 * reaction is sticky, a sticky marker, and a missing-sample count that compares the reaction with
 * its source sample group. MissingSampleCount feeds both missing-sample properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Validation;
using System.Windows;
using Draviza.Common.Texts;
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.ViewModels
{
    public class NavigationItemReactionViewModel : NavigationItemBaseViewModel
    {
        /// <summary>
        /// This one cache serves notification types, tokens and the sticky marker.
        /// </summary>
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "NavigationItemReactionViewModel");

        public NavigationItemReactionViewModel(string nameInit, IApplicationController appController)
            : base(nameInit, appController)
        {

        }

        public NavigationItemReactionViewModel(string nameInit, NavigationItemBaseViewModel parentInit, IApplicationController appController)
            : base(nameInit, parentInit, appController)
        {

        }

        /// <summary>
        /// The list is rebuilt on each call, and Notifications shows only the result of the latest
        /// call.
        /// </summary>
        public override void FetchErrorsForModelObject()
        {
            List<ValidationMessage> validationMessages = new List<ValidationMessage>();
            ReactionDefinition reactionDefinition = ModelObject as ReactionDefinition;
            ReadOnlyCollection<ValidationMessage> storageDefinitionValidationMessages = _appController.GetCurrentProject().FindValidationMessages(reactionDefinition);
            validationMessages.AddRange(storageDefinitionValidationMessages);

            // Component messages are added after the definition's own messages, so they appear
            // after them in the notification text.
            foreach (ReactionComponent reactionComponent in reactionDefinition.Components)
            {
                ReadOnlyCollection<ValidationMessage> reactionComponentValidationMessages = _appController.GetCurrentProject().FindValidationMessages(reactionComponent);
                validationMessages.AddRange(reactionComponentValidationMessages);
            }

            this._validationMessages = validationMessages.AsReadOnly();
        }
        public override string Notifications
        {
            get
            {
                List<string> notificationLines = new List<String>();
                foreach (var message in this._validationMessages)
                {
                    string notificationToken = message.NotificationToken.ToString();

                    string objectName;
                    // A well is named by its full position coordinate rather than by its display
                    // name.
                    if (message.ModelObject is Well)
                    {
                        objectName = (message.ModelObject as Well).Position.FullDisplayCoordinate;
                    }
                    else
                    {
                        objectName = message.ModelObject.DisplayName;
                    }
                    string messageSourceName = _moduleTexts.GetText(message.NotificationType.ToString(), message.NotificationType.ToString()) + ": ";

                    // This check runs after the name was chosen and overwrites it, so a message
                    // about a component is shown under the display name of the component's source
                    // object.
                    if (message.ModelObject is ReactionComponent)
                    {
                        ModelBase sourceContent = (message.ModelObject as ReactionComponent).Source as ModelBase;
                        objectName = sourceContent.DisplayName;
                    }

                    // Each line reads "<type>: <name> - <token>" and has no field part.
                    notificationLines.Add(messageSourceName + objectName + " - " + _moduleTexts.GetText(notificationToken, notificationToken));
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
                ReactionDefinition reactionDefinition = (ReactionDefinition)ModelObject;
                // The same model object is read both as a ReactionDefinition and as a
                // PositionGroup. Example: a sticky reaction with 3 content entries and 12
                // positions gives "(3/12)", and a non-sticky one gives "(12)".
                PositionGroup positionGroup = (PositionGroup)ModelObject;
                string displayText = string.Empty;
                if (reactionDefinition.IsSticky)
                {
                    displayText = "(" + reactionDefinition.ContentList.Count + "/" + positionGroup.Positions.Count + ")";
                }
                else
                {
                    displayText = "(" + positionGroup.Positions.Count + ")";
                }
                return displayText;
            }
        }

        public override string DisplayMissingSampleCount
        {
            get
            {
                int missing = this.MissingSampleCount;
                // A zero or negative difference gives an empty string. For example, 96
                // sample-group positions against 96 or 100 reaction positions shows nothing, while
                // 96 against 90 gives "[6]".
                if (missing <= 0)
                {
                    return String.Empty;
                }
                return "[" + missing + "]";
            }
        }

        public override Visibility MissingSampleCountVisibility
        {
            get
            {
                // This uses the same threshold as DisplayMissingSampleCount, so the badge is
                // collapsed exactly when its text would be empty.
                if (this.MissingSampleCount <= 0)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public override Visibility StickyReactiontVisibility
        {
            get
            {
                ReactionDefinition reactionDefinition = (ReactionDefinition)ModelObject;
                if (reactionDefinition.IsSticky)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public override string DisplayStickyReaction
        {
            get
            {
                // The marker text is always returned; StickyReactiontVisibility decides whether it
                // is shown.
                return " - " + _moduleTexts.GetText("fixed", "fixed");
            }
        }
        /// <summary>
        /// This is the position count of the sample group that feeds the sample component minus the
        /// reaction's own position count. It is 0 when the definition has no sample or when the
        /// component's source is not a SampleGroup.
        /// </summary>
        private int MissingSampleCount
        {
            get
            {
                ReactionDefinition reactionDefinition = (ReactionDefinition)ModelObject;
                if (reactionDefinition.HasSample)
                {
                    ReactionComponent rc = reactionDefinition.GetSampleComponent() as ReactionComponent;
                    SampleGroup sourceSampleGroup = rc.Source as SampleGroup;
                    if (sourceSampleGroup != null)
                    {
                        return sourceSampleGroup.Positions.Count - reactionDefinition.Positions.Count;
                    }
                }
                return 0;
            }
        }
    }
}
