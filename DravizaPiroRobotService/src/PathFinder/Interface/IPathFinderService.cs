/*
 * The three FindPath overloads take the endpoints as coordinates, raw x and y values or positions,
 * and each returns a list of coordinates.
 */
using System.Collections.Generic;
using Draviza.Piro.Domain;

namespace Draviza.Piro.RobotService.PathFinder.Interface
{
    public interface IPathFinderService
    {
        List<Coordinates> FindPath(Coordinates startPoint, Coordinates endPoint);

        List<Coordinates> FindPath(int sourceX, int sourceY, int targetX, int targetY);

        List<Coordinates> FindPath(Position sourcePosition, Position targetPosition);

        void Init();
    }
}
