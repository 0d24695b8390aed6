/*
 * Plays a .wav file from the Sounds folder next to the executing assembly. Execute builds the path
 * from the string parameter; for example, "Beep" becomes "<assembly folder>\Sounds\Beep.wav".
 * Non-string parameters are ignored, and errors loading or playing the file go to the error
 * dialog.
 */
using System;
using System.Media;
using System.Reflection;
using Draviza.Piro.AppController.Interfaces;
using System.IO;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Sound {
    public class PlaySoundApplicationCommand: ApplicationCommandBase {
        public PlaySoundApplicationCommand(IApplicationController appCtrl) : base(appCtrl) {}


        /// <param name="parameter">parameter is a string containing the name of the sound file (.wav) without file extension</param>
        public override void Execute(object parameter) {
            CheckCanExecute(parameter);
            try {
                if (parameter is string) {
                    string name = parameter as string;

                    // The folder comes from the assembly's own location, not from the current
                    // working directory.
                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    using(SoundPlayer player = new SoundPlayer(path + "\\Sounds\\" + name + ".wav")) {
                        player.Play();   
                    }
                }
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
