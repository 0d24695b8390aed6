/*
 * Kinds of special transport: Wait, ResetReactionContent and HepaFilter.
 */
namespace Draviza.Piro.ViewModels.ViewModels.ManualTransports
{
    public enum SpecialTransportType : int
    {
        Wait,
        ResetReactionContent,
		HepaFilter
    }
}
