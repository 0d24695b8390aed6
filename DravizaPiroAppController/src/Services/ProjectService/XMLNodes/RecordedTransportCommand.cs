using System;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    /// <summary>
    /// A transport command read back from a project's run report when the command has no XML
    /// element class of its own. It keeps the command type and data the executed command showed.
    /// </summary>
    [Serializable]
    public class RecordedTransportCommand : TransportCommandBase
    {
        private readonly string _commandType;
        private readonly string _commandData;

        public RecordedTransportCommand(FluidTransport fluidTransport, string commandType, string commandData)
            : base(fluidTransport)
        {
            _commandType = commandType;
            _commandData = commandData;
        }

        public override string CommandType
        {
            get { return _commandType; }
        }

        public override string CommandData
        {
            get { return _commandData; }
        }

        public override TransportCommandBase Clone()
        {
            return new RecordedTransportCommand(FluidTransport, _commandType, _commandData);
        }
    }
}
