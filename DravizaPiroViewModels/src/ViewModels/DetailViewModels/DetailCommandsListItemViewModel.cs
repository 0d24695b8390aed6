using System.Waf.Foundation;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// One robot command of the project's command list, at its place (Index, counted from 1).
    /// </summary>
    public class DetailCommandsListItemViewModel : Model
    {
        public DetailCommandsListItemViewModel(TransportCommandBase command, int index)
        {
            Command = command;
            Index = index;
        }

        public int Index { get; private set; }

        public TransportCommandBase Command { get; private set; }
    }
}
