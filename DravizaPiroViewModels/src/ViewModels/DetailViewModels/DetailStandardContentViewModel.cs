using System;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Standards;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// A row of a standard's contents. The first content takes the concentration the series starts
    /// from, each later one its dilution ratio; a premade standard takes the concentration of each.
    /// A change goes through StandardContentUpdateCommand; a concentration the sample validator
    /// rejects is refused.
    /// </summary>
    public class DetailStandardContentViewModel : DetailListItemViewModel
    {
        public DetailStandardContentViewModel(StandardContent content, IApplicationController applicationController)
            : base(content, applicationController)
        {
        }

        public StandardContent StandardContent
        {
            get { return (StandardContent)_wrappedObject; }
        }

        public bool IsFirstContent
        {
            get { return StandardContent.StandardDefinition.ContentList.FirstOrDefault() == StandardContent; }
        }

        public bool IsPremade
        {
            get { return StandardContent.StandardDefinition.IsPremade; }
        }

        public double DilutionRatio
        {
            get { return StandardContent.DilutionRatio; }
            set { Update(content => content.DilutionRatio = value); }
        }

        public double Concentration
        {
            get { return StandardContent.Concentration; }
            set
            {
                IValidator validator = _applicationController.GetCurrentProject().GetValidationEngine().GetValidator<Sample>();
                if (DetailPaneViewModel.IsRefused(_applicationController, validator.ValidateProperty("concentration", value, StandardContent)))
                {
                    RaisePropertyChanged("Concentration");
                    return;
                }
                Update(content => content.Concentration = value);
            }
        }

        private void Update(Action<StandardContent> change)
        {
            var modified = (StandardContent)StandardContent.Clone();
            change(modified);
            CUndoManager.GetInstance().Execute(new StandardContentUpdateCommand(StandardContent, modified, _applicationController));
        }
    }
}
