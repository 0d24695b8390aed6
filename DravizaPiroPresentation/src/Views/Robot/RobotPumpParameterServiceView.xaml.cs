using System.ComponentModel.Composition;
using System.Windows;
using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.Presentation.Views.Robot
{
    /// <summary>
    /// Saves the robot's pump parameters to a file and loads them from one.
    /// </summary>
    [Export(typeof(IRobotPumpParameterServiceView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RobotPumpParameterServiceView : Window, IRobotPumpParameterServiceView
    {
        public RobotPumpParameterServiceView()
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
