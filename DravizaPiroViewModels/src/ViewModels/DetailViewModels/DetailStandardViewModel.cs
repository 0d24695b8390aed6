/*
 * Presents the settings of one standard definition for editing. Item picks the definition from the
 * controller's selection, each property reads from it and writes through the base class's Update
 * with a setter lambda, and Diluents lists the choices for the Diluent property. One shared
 * instance serves every selection, so Item is looked up again on each read rather than stored.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StandardViewModels
{
    /// <summary>
    /// The selected standard (or the standard of the selected standard content): its settings and
    /// its contents.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailStandardViewModel : DetailStandardDefinitionViewModel<StandardDefinition>
    {
        [ImportingConstructor]
        public DetailStandardViewModel(IDetailStandardView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
        }

        /// <summary>
        /// A directly selected definition wins over selected content, and groups are skipped
        /// because they have their own pane. Example: with a group G and a content C selected, G is
        /// passed over and C's StandardDefinition is returned; with neither selected, the result is
        /// null.
        /// </summary>
        protected override StandardDefinition Item
        {
            get
            {
                StandardContent content = Selected<StandardContent>();
                return _applicationController.SelectedItems.OfType<StandardDefinition>().FirstOrDefault(standard => !(standard is StandardGroup)) ??
                       (content == null ? null : content.StandardDefinition);
            }
        }

        public string Id
        {
            get { return Item.Id; }
            set { Update("id", value, standard => standard.Id = value); }
        }

        public bool IsPremade
        {
            get { return Item.IsPremade; }
            set { Update(null, value, standard => standard.IsPremade = value); }
        }

        public int MinimumAmountToCreate
        {
            get { return Item.MinimumAmountToCreate; }
            set { Update("minimumamounttocreate", value, standard => standard.MinimumAmountToCreate = value); }
        }

        public int CountMixing
        {
            get { return Item.CountMixing; }
            set { Update("countmixing", value, standard => standard.CountMixing = value); }
        }

        public bool DoChangeTips
        {
            get { return Item.DoChangeTips; }
            set { Update(null, value, standard => standard.DoChangeTips = value); }
        }

        public string ConcentrationUnits
        {
            get { return Item.ConcentrationUnits; }
            set { Update(null, value, standard => standard.ConcentrationUnits = value); }
        }

        public Diluent Diluent
        {
            get { return Item.Diluent; }
            set { Update(null, value, standard => standard.Diluent = value); }
        }

        /// <summary>
        /// The diluents the standard may be made with.
        /// </summary>
        public IEnumerable<Diluent> Diluents
        {
            get
            {
                DiluentArea area = Project.FindFunctionalArea<DiluentArea>();
                // With no diluent area in the project the list is empty. Otherwise only the
                // Diluent entries of the area's content list are kept, and because OfType is
                // deferred, each enumeration reads the list as it is at that moment.
                return area == null ? Enumerable.Empty<Diluent>() : area.ContentList.OfType<Diluent>();
            }
        }
    }
}
