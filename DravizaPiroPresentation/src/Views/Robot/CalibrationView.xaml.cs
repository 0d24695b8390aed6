using System.ComponentModel.Composition;
using System.Windows;
using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.Presentation.Views.Robot
{
    /// <summary>
    /// The calibration dialog: the robot is moved step by step and the offsets are saved.
    /// </summary>
    [Export(typeof(ICalibrationView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class CalibrationView : Window, ICalibrationView
    {
        public CalibrationView()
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
