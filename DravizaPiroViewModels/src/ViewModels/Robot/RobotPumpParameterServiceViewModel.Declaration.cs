using System;
using System.IO.Ports;
using System.Waf.Applications;
using System.ComponentModel.Composition;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
	public partial class RobotPumpParameterServiceViewModel : ViewModel<IRobotPumpParameterServiceView>, IDisposable
	{
	}
}
