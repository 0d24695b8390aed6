/*
 * View model for the dialog shown when a robot run is paused. It supplies the explanation text and
 * a flag for the "Move to home position" checkbox, and it builds an OK command that receives this
 * view model. ShowDialog and Close pass straight through to the view.
 */
using System;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ApplicationCommands.Robot;
using Draviza.Piro.ViewModels.Views;
using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class PauseDialogBoxViewModel : ViewModel<IPauseDialogBoxView>
    {

        #region Fields

        private IApplicationController _applicationController;
        /// <summary>
        /// Stores the checkbox state; it is false until the view sets it.
        /// </summary>
        private bool _isMoveToHomePositionChecked = false;
        #endregion Fields

        #region Commands

        public ICommand OkButtonCommand { get; set; }

        #endregion Commands

        #region ModuleTexts

        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "PauseDialogBoxViewModel");

        #endregion ModuleTexts

        [ImportingConstructor]
        public PauseDialogBoxViewModel(IPauseDialogBoxView view, IApplicationController appCtrl) : base(view)
        {
            _applicationController = appCtrl;

            // Passes this view model to the command, which gives the command access to
            // IsMoveToHomePositionChecked and Close.
            OkButtonCommand = new RobotPauseDialogBoxOkButtonAppCmd(_applicationController, this);
        }

        public string PauseText
        {
            get
            {
                try
                {
                    // Two texts, looked up by key with the English text as the second argument and
                    // separated by a blank line. If the lookup throws, an error dialog is shown
                    // and "" is returned.
                    string result = _moduleTexts.GetText("PausePressedText",
                        "You have paused the current robot run. You can use the robot controls above in the " +
                                                      "ribbon menu to resume or stop the run.");
                    result += "\n\n";
                                        result += _moduleTexts.GetText("MoveToHomePositionText",
                        "If you check \"Move to home position\", the robot head will be moved to the home position. This enables you to reach the workbench " +
                                                      "more easily. If you do not check this option, the robot head will stay in its current position.");
                    return result;
                }
                catch (Exception exc)
                {
                    _applicationController.ShowErrorMessageDialog(exc.Message, exc);
                }
                return "";
            }
        }

        #region Methods

        public void ShowDialog(object owner)
        {
            this.ViewCore.ShowDialog(owner);
        }

        public void Close()
        {
            this.ViewCore.Close();
        }

        #endregion Methods

        /// <summary>
        /// A plain property without change notification; only the view writes it.
        /// </summary>
        public bool IsMoveToHomePositionChecked
        {
            get
            {
                return this._isMoveToHomePositionChecked;
            }
            set
            {
                this._isMoveToHomePositionChecked = value;
            }
        }
    }
}
