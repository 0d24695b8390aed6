/*
 * Maps a special reset-reaction-content transport command to and from its XML element. Saving goes
 * through the base element; loading rebuilds the command from the element's first child.
 */
using System;
using System.Xml;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.Domain;
using System.Collections.Generic;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
	internal class SpecialCommandResetReactionContentTCmdElement : TransportCommandBaseElement
	{
		#region XMLSaving

		/// <summary>
		/// Creates an xml element which represents a special pipetting command.
		/// </summary>
		/// <param name="cmd">special pipetting command</param>
		/// <param name="xdoc">xml node</param>
		public SpecialCommandResetReactionContentTCmdElement(SpecialCommandResetReactionContentTCmd cmd, XmlDocument xdoc)
			: base(cmd, xdoc, "SpecialCommandResetReactionContentTCmd")
		{
			TransportCommand = cmd;
		}

		#endregion

		#region XMLLoading

		public SpecialCommandResetReactionContentTCmdElement(XmlNode element, Dictionary<Guid, ModelBase> guidToObject)
			: base(element, guidToObject)
		{

			// This must run first, because the command below is built from this element's
			// FluidTransport. If that value is not a FluidTransportCommandBase, the as-cast passes
			// null to the command.
			this.FluidTransportElement = new SpecialFluidTransportResetReactionContentCommandElement(element.FirstChild, guidToObject);
			this.TransportCommand = new SpecialCommandResetReactionContentTCmd(FluidTransportElement.FluidTransport as FluidTransportCommandBase);
		}
		#endregion
	}
}
