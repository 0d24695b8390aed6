/*
 * A model type that adds no members of its own to ModelBase.
 */
namespace Draviza.Piro.Domain
{
    public class Plates : ModelBase
    {
    }
}
