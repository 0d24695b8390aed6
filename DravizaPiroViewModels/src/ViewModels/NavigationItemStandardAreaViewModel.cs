/*
 * Navigation tree node for the standard area of the current project. It reacts to selection
 * changes from the application controller, shows the number of position groups after its title,
 * gathers validation messages about standards and turns them into a notification text. The project
 * is read from the application controller on every access, so the count and the messages follow
 * whichever project is current. FetchErrorsForModelObject replaces the inherited validation list,
 * while Notifications only reads the inherited HasErrors and HasWarnings flags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.ViewModels.ViewModels
{
    public class NavigationItemStandardAreaViewModel : NavigationItemBaseViewModel
    {
        #region Constructors
        public NavigationItemStandardAreaViewModel(string nameInit, IApplicationController appController)
            : base(nameInit, appController)
        { }

        public NavigationItemStandardAreaViewModel(string nameInit, NavigationItemBaseViewModel parentInit, IApplicationController appController)
            : base(nameInit, parentInit, appController)
        { }
        #endregion

        /// <summary>
        /// Text lookups below pass a key and a default English string to this cache, which is
        /// scoped to the module "Piro" and this class name.
        /// </summary>
        ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "NavigationItemStandardAreaViewModel");

        public override void AppControllerNotifyDataChangedEvent(object sender, Draviza.Piro.AppController.DataChangedEventArgs e)
        {
            // Events that the inherited ShouldChangeNode rejects for this sender are ignored
            // entirely.
            if (!ShouldChangeNode(sender)) return;

            //Case 4: When the selection has changed (from CommonView)
            if (e.EventName == AppController.DataChangedEvents.SelectionChanged)
            {
                // The node becomes selected only when the selection is non-empty and holds nothing
                // but StandardArea or StandardContent objects. An empty or mixed selection, for
                // example a StandardArea plus a Sample, deselects it.
                if (_appController.SelectedItems.Count > 0 && _appController.SelectedItems.ContainsOnly(typeof(StandardArea), typeof(StandardContent)))
                {
                    ApplicationContext applicationContext = ApplicationContext.Context();
                    // The navigation view model comes from the application context's MEF container
                    // so that the tree's selected item can be moved to this node; the controller's
                    // selected node is pointed at this node's model object first.
                    NavigationViewModel _navigation = applicationContext.CompositionContainer.GetExportedValue<NavigationViewModel>();
                    IsSelected = true;
                    _appController.SelectedNodeFromNavigationTree = ModelObject;
                    _navigation.SelectedItem = this;

                }
                else
                {
                    IsSelected = false;
                }

            }
        }

        /// <summary>
        /// Gets the visibility of the position count after the area title. It should be visible for StandardArea
        /// and hidden for all positions.
        /// </summary>
        public override Visibility PositionCountVisibility
        {
            get { return Visibility.Visible; }
        }

        /// <summary>
        /// The postion count to display after the area title. For standards it's the count of higher level positions, but
        /// only if the standard area exists.
        /// </summary>
        public override string DisplayPositionCount
        {
            get
            {
                StandardArea standardArea = _appController.GetCurrentProject().FindFunctionalArea<StandardArea>();

                if (standardArea != null)
                {

                    // With three position groups this yields "(3)".
                    return "(" + standardArea.PositionGroups.Count + ")";

                }

                // If the project has no standard area, nothing is shown after the title, even
                // though PositionCountVisibility stays Visible.
                return string.Empty;
            }
        }

        public override void FetchErrorsForModelObject()
        {
            List<ValidationMessage> _validationMessages = new List<ValidationMessage>();
            // Messages are collected project-wide for every StandardDefinition and
            // StandardContent, not just for this node's model object. They replace any earlier
            // list with a new read-only wrapper.
            _validationMessages.AddRange(_appController.GetCurrentProject().FindValidationMessages<StandardDefinition>());
            _validationMessages.AddRange(_appController.GetCurrentProject().FindValidationMessages<StandardContent>());
            this._validationMessages = _validationMessages.AsReadOnly();
        }

        public override string Notifications
        {
            get
            {
                if (HasErrors || HasWarnings)
                {
                    // One fixed text covers both errors and warnings; with neither, the
                    // notification is empty.
                    string notification = _moduleTexts.GetText("standardCheckIssues", "There are standards defined with errors or warnings.\nPlease check each marked reaction for validity.");
                    return notification;
                }
                return string.Empty;
            }
        }
    }
}
