using System.ComponentModel.Composition;
using System.Windows;
using Draviza.Piro.ViewModels.Views.Dialogs;

namespace Draviza.Piro.Presentation.Views.Dialogs
{
    /// <summary>
    /// Asks for the serial number of the robot whose mainboard parameters are restored.
    /// </summary>
    [Export(typeof(IRestoreMainboardParametersEnterSerialNumberView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RestoreMainboardParametersEnterSerialNumberView : Window, IRestoreMainboardParametersEnterSerialNumberView
    {
        public RestoreMainboardParametersEnterSerialNumberView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            Owner = owner as Window;
            return ShowDialog();
        }
    }
}
