using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// Node of a dilution: it has no menu, as no command removes a whole dilution (its positions
    /// are removed from the deck).
    /// </summary>
    public class DilutionTreeNodeContext : TreeNodeContext
    {
        public DilutionTreeNodeContext(DilutionDefinition dilutionDefinition)
        {
        }
    }
}
