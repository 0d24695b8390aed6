/*
 * Chooses the XML element class for a transport command when a run report is written, and for an
 * XML node when it is read. The write overload tests the command's runtime type and constructs the
 * matching element, falling back to RecordedTransportCommandElement, which keeps the command type
 * and data as text. The read overload switches on the node name and builds the element from the
 * node and the guid map, returning null for a name it does not know.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    /// <summary>
    /// Maps transport commands to their XML element classes in both directions; the element names
    /// here must match the ones the element classes write. A command without an element class of
    /// its own is written as a RecordedTransportCommand element.
    /// </summary>
    public abstract class TransportCommandElementFactory
    {
        public static TransportCommandBaseElement GetTransportCommandElement(TransportCommandBase cmd, XmlDocument xdoc)
        {
            // The type tests run top to bottom and the first match wins, so a command that passes
            // more than one test gets the element of the earlier one; a type deriving from a
            // listed one has to be tested above it to get its own element.
            if (cmd is SkipSampleDispensionInReactionWellTCmd)
            {
                return new SkipSampleDispensionInReactionWellTCmdElement(cmd as SkipSampleDispensionInReactionWellTCmd, xdoc);
            }
            else if (cmd is PerformUnknownVolumeFluidTransportTCmd)
            {
                return new PerformUnknownVolumeFluidTransportTCmdElement(cmd as PerformUnknownVolumeFluidTransportTCmd, xdoc);
            }
            else if (cmd is PerformFluidTransportTCmd)
            {
                return new PerformFluidTransportTCmdElement(cmd as PerformFluidTransportTCmd, xdoc);
            }
            else if (cmd is DispenseFluidTCmd)
            {
                return new DispenseFluidTCmdElement(cmd as DispenseFluidTCmd, xdoc);
            }
            else if (cmd is PerformAlternativeWellTakoverFluidTCmd)
            {
                // Unlike the other branches, this element gets the command as TransportCommandBase
                // and its element name passed explicitly.
                return new PerformAlternativeWellTakoverFluidTCmdElement(cmd, xdoc, "PerformAlternativeWellTakoverFluidTCmd");
            }
            else if (cmd is PerformMixingTCmd)
            {
                return new PerformMixingTCmdElement(cmd as PerformMixingTCmd, xdoc);
            }
            else if (cmd is FetchTipTCmd)
            {
                return new FetchTipTCmdElement(cmd as FetchTipTCmd, xdoc);
            }
            else if (cmd is ParkTCmd)
            {
                return new ParkTCmdElement(cmd as ParkTCmd, xdoc);
            }
            else if (cmd is SpecialCommandResetReactionContentTCmd)
            {
                return new SpecialCommandResetReactionContentTCmdElement(cmd as SpecialCommandResetReactionContentTCmd, xdoc);
            }
            else
            {
                // Any other command, including a RecordedTransportCommand read back earlier, is
                // written as a RecordedTransportCommand element, so it can be saved again.
                return new RecordedTransportCommandElement(cmd, xdoc);
            }
        }

        public static TransportCommandBaseElement GetTransportCommandElement(XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
        {
            // Matching is by exact, case-sensitive element name; each case has to be the name the
            // element class writes.
            switch (node.Name)
            {
                case "SkipSampleDispensionInReactionWellTCmd":
                    return new SkipSampleDispensionInReactionWellTCmdElement(node, guidToObject);

                case "PerformUnknownVolumeFluidTransportTCmdElement":
                    return new PerformUnknownVolumeFluidTransportTCmdElement(node, guidToObject);

                case "PerformFluidTransportTCmd":
                    return new PerformFluidTransportTCmdElement(node, guidToObject);

                case "DispenseFluidTCmd":
                    return new DispenseFluidTCmdElement(node, guidToObject);

                case "PerformAlternativeWellTakoverFluidTCmd":
                    return new PerformAlternativeWellTakoverFluidTCmdElement(node, guidToObject);

                case "PerformMixingTCmd":
                    return new PerformMixingTCmdElement(node, guidToObject);

                case "FetchTipTCmd":
                    return new FetchTipTCmdElement(node, guidToObject);

                case "ParkTCmd":
                    return new ParkTCmdElement(node, guidToObject);

                case "SpecialCommandResetReactionContentTCmd":
                    return new SpecialCommandResetReactionContentTCmdElement(node, guidToObject);

                // Reads back the fallback element written by the other overload.
                case "RecordedTransportCommand":
                    return new RecordedTransportCommandElement(node, guidToObject);

                // Unknown names, and text or whitespace nodes, give null; callers have to check
                // for it, as RobotExecutionEventElement does.
                default:
                    return null;
            }
        }

        /// <summary>
        /// The class is abstract and its constructor protected, so its static methods are called on
        /// the type without an instance.
        /// </summary>
        protected TransportCommandElementFactory()
        {
        }
    }
}
