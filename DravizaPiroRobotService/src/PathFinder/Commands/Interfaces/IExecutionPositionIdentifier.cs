/*
 * Exposes one read-only value, an initial z value.
 */
namespace Draviza.Piro.RobotService.PathFinder.Commands.Interfaces
{
    public interface IExecutionPositionIdentifier
    {
        int InitialZValue { get; }
    }
}
