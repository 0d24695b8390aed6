using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    /// <summary>
    /// XML element for an executed transport command that has no element class of its own: the
    /// fluid transport, the command type and the command data are written, and the command is read
    /// back as a RecordedTransportCommand showing the same type and data.
    /// </summary>
    public class RecordedTransportCommandElement : TransportCommandBaseElement
    {
        public RecordedTransportCommandElement(TransportCommandBase cmd, XmlDocument xdoc)
            : base(cmd, xdoc, "RecordedTransportCommand")
        {
        }

        public RecordedTransportCommandElement(XmlNode element, Dictionary<Guid, ModelBase> guidToObject)
            : base(element, guidToObject)
        {
            FluidTransport fluidTransport = FluidTransportElement != null ? FluidTransportElement.FluidTransport : null;
            TransportCommand = new RecordedTransportCommand(fluidTransport, CommandType, CommandData);
        }
    }
}
