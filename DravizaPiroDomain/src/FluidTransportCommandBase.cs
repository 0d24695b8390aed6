/*
 * Defines a FluidTransport subtype whose transport element list is always empty, and a derived
 * command that holds a ReactionDefinition to reset. The derived command's text form, which also
 * serves as its DisplayName, joins a fixed prefix with that reaction's display name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Draviza.Common.Texts;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Fluid transport command base class which should be derived by every other non pipet command.
    /// </summary>
    public class FluidTransportCommandBase : FluidTransport
    {
        public override ReadOnlyCollection<FluidTransportElement> GetTransportElements()
        {
            // Builds a new empty read-only list on every call, so callers that enumerate elements
            // get nothing to move.
            return new List<FluidTransportElement>().AsReadOnly();
        }

    }

    public class SpecialFluidTransportResetReactionContentCommand : FluidTransportCommandBase
    {
        private ReactionDefinition _reactionToReset= null;

        public SpecialFluidTransportResetReactionContentCommand()
        {
        }

        public SpecialFluidTransportResetReactionContentCommand(ReactionDefinition reactionToReset)
        {
            _reactionToReset = reactionToReset;
        }

        public ReactionDefinition ReactionToReset
        {
            get { return _reactionToReset; }
            set { _reactionToReset = value; }
        }

        public override string ToString()
        {
            // Requires ReactionToReset to be set; the parameterless constructor leaves it null,
            // and this dereference then throws.
            return "ResetReactionContents|" + _reactionToReset.DisplayName;
        }
        public override string DisplayName
        {
            get
            {
                return ToString();
            }
        }

    }

}
