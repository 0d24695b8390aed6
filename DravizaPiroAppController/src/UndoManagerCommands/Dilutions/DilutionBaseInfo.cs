/*
 * Snapshots a dilution base by keeping, for each of its positions, the position and the content of
 * the well allocated to it, in a private list.
 */
using System.Collections.Generic;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Dilutions
{
    /// <summary>
    /// Contains the most detailed information about a dilution base.
    /// </summary>
    class DilutionBaseInfo
    {
        private List<DilutionBasePositionInfo> _positionInfos = new List<DilutionBasePositionInfo>();

        public DilutionBaseInfo(DilutionBase dilutionBase)
        {
            foreach (var comp in dilutionBase.Positions)
            {
                // Content is read by casting Allocation to Well, so an allocation that is not a
                // Well yields null there and reading Content throws.
                _positionInfos.Add(new DilutionBasePositionInfo()
                {
                    Position = comp,
                    Content = ((comp as Position).Allocation as Well).Content,
                });
            }
        }
    }
}
