using System;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels.General
{
    /// <summary>
    /// The service dialog for the dates of the pipetting head's pump: its first usage date and
    /// maximum usage time, read from the pump memory when the dialog opens and written back on
    /// Save.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class ServicePipettingHeadDatesViewModel : ViewModel<IServicePipettingHeadDatesView>
    {
        private readonly IApplicationController _applicationController;
        private readonly IRobotAPI _robotApi;

        [ImportingConstructor]
        public ServicePipettingHeadDatesViewModel(IServicePipettingHeadDatesView view, IApplicationController appCtrl, IRobotAPI robotApi) : base(view)
        {
            _applicationController = appCtrl;
            _robotApi = robotApi;
            SaveCommand = new DelegateCommand(Save);
            CloseCommand = new DelegateCommand(Close);
        }

        public ICommand SaveCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        public DateTime PumpFirstUsageDate { get; set; }

        public int PumpMaxUsageTime { get; set; }

        /// <summary>
        /// A pump memory that cannot be read shows the error instead of the dialog.
        /// </summary>
        public void ShowDialog(object owner)
        {
            try
            {
                PumpFirstUsageDate = _robotApi.GetPumpFirstUsageDate();
                PumpMaxUsageTime = _robotApi.GetPumpMaxUsageTime();
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                return;
            }
            ViewCore.ShowDialog(owner);
        }

        private void Save()
        {
            try
            {
                _robotApi.SetPumpFirstUsageDate(PumpFirstUsageDate);
                _robotApi.SetPumpMaxUsageTime((ushort)PumpMaxUsageTime);
                _robotApi.UpdatePumpEeprom();
                Close();
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        private void Close()
        {
            ViewCore.Close();
        }
    }
}
