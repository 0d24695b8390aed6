/*
 * Tree node for a sample group that gathers validation messages from the group itself and from
 * every dilution reached through its chain of fluid transports. Its tooltip lists only the
 * messages about SampleGroup or Sample objects; messages about any other object are reduced to one
 * summary line placed at the top. The node always shows its position count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Waf.Foundation;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using System.Windows;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.ViewModels.ViewModels
{
    public class NavigationItemSampleViewModel : NavigationItemBaseViewModel
    {
        #region MODULETEXTS

        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "NavigationItemSampleViewModel");

        #endregion MODULETEXTS

        #region CONSTRUCTORS

        public NavigationItemSampleViewModel(string nameInit, IApplicationController appController)
            : base(nameInit, appController)
        {
        }

        public NavigationItemSampleViewModel(string nameInit, NavigationItemBaseViewModel parentInit, IApplicationController appController)
            : base(nameInit, parentInit, appController)
        {
        }

        #endregion CONSTRUCTORS

        /// <summary>
        /// Also need to get all messages of children
        /// </summary>
        public override void FetchErrorsForModelObject()
        {
            // Messages of the group come first, then those of each dilution in the depth-first
            // order returned by GetAllTransportsForSampleGroupAndChildren.
            List<ValidationMessage> messages = new List<ValidationMessage>();
            // Need to get the normalization messages of the sample group
            SampleGroup sampleGroup = this.ModelObject as SampleGroup;
            // The as cast yields null when ModelObject is not a SampleGroup.
            ReadOnlyCollection<ValidationMessage> tmp = this._appController.GetCurrentProject().FindValidationMessages(sampleGroup);
            messages.AddRange(tmp);

            // Also need the messages of all child normalizations.
            ReadOnlyCollection<FluidTransport> transports = GetAllTransportsForSampleGroupAndChildren(sampleGroup);
            ReadOnlyCollection<ValidationMessage> childTmp;
            foreach (FluidTransport transport in transports)
            {
                if (transport.Target is DilutionBase)
                {
                    childTmp = this._appController.GetCurrentProject().FindValidationMessages(transport.Target as DilutionBase);
                    messages.AddRange(childTmp);
                }
            }

            _validationMessages = messages.AsReadOnly();
        }


        public override string Notifications
        {
            get
            {
                List<string> vms = new List<string>();
                bool normalizationsProblemInChildren = false;
                // Uses exact type checks, so a message about a subclass of Sample or SampleGroup
                // counts as a child problem and gets no line of its own.
                foreach (ValidationMessage vm in this._validationMessages)
                {
                    if ((vm.ModelObject.GetType() != typeof(SampleGroup)) &&
                        (vm.ModelObject.GetType() != typeof(Sample)))
                    {
                        normalizationsProblemInChildren = true;
                        continue;
                    }
                    string notificationToken = vm.NotificationToken.ToString();
                    string message = vm.ModelObject.DisplayName;
                    // Each line reads "Heading: DisplayName - text", where the heading is looked
                    // up by the name of the notification type.
                    string heading = _moduleTexts.GetText(vm.NotificationType.ToString(), vm.NotificationType.ToString()) + ": ";
                    vms.Add(heading + message + " - " + _moduleTexts.GetText(notificationToken, notificationToken));
                }
                if (normalizationsProblemInChildren)
                {
                    // Inserted at index 0, so the summary sits above every per-object line.
                    vms.Insert(0, _moduleTexts.GetText("NormalizationsCheckIssues",
                        "Some normalizations have errors or warnings." +
                        "Please check each single definition for validity."));
                }
                return String.Join("\n", vms);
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
                // ModelObject must be a PositionGroup, or the cast throws. Example: a group with
                // 24 positions shows "(24)".
                PositionGroup positionGroup = (PositionGroup)this.ModelObject;
                return "(" + positionGroup.Positions.Count + ")";
            }
        }



    }
}
