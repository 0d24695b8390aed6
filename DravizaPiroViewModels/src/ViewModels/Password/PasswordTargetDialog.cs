/*
 * Names the dialogs and actions a password entry can be for, from the plate library to overwriting
 * a template.
 */
namespace Draviza.Piro.ViewModels.ViewModels.Password
{
    public enum PasswordTargetDialog : int
    {
        PlateLibrary,
        RobotMovement,
        PipettingHeadDateDialog,
        LoadSavePumpParameters,
        OverwriteTemplateWithPassword
    }
}
