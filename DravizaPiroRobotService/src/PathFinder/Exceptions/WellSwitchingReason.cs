/*
 * Lists the two reasons a well switch can carry.
 */
namespace Draviza.Piro.RobotService.PathFinder.Exceptions
{
    public enum WellSwitchingReason
    {
        NotEnoughFluidLeft,
        SplitTransport
    }
}
