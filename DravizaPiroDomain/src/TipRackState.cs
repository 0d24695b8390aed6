using System;
using System.Collections.Generic;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The stored tip states of one tip rack: which rack (by plate guid) and the state of each
    /// tip, indexed by the internal id of its position.
    /// </summary>
    [Serializable]
    public class TipRackState
    {
        private readonly Guid _plateGuid;
        private readonly Dictionary<int, TipState> _tipStates = new Dictionary<int, TipState>();

        public TipRackState(Guid plateGuid)
        {
            _plateGuid = plateGuid;
        }

        public Guid PlateGuid
        {
            get { return _plateGuid; }
        }

        public Dictionary<int, TipState> TipStates
        {
            get { return _tipStates; }
        }
    }
}
