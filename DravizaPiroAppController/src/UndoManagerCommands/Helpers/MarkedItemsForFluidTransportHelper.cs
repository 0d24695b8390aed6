using System.Collections.Generic;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Helpers
{
    /// <summary>
    /// Static helper to collect the items marked for a fluid transport.
    /// </summary>
    public static class MarkedItemsForFluidTransportHelper
    {
        private static IApplicationController _applicationController;

        /// <summary>
        /// The controller is looked up once from the MEF container and then cached in the static
        /// field for all later calls.
        /// </summary>
        public static List<ModelBase> GetMarkedPositionsForTransport(FluidTransport transport)
        {
            if (_applicationController == null)
                _applicationController = ApplicationContext.Context().CompositionContainer.GetExportedValue<IApplicationController>();

            return HandleFluidTransportMarking(transport);
        }

        /// <summary>
        /// Collects the target and source items of the fluid transport.
        /// </summary>
        private static List<ModelBase> HandleFluidTransportMarking(FluidTransport transport)
        {
            List<ModelBase> markedItemForTransport = new List<ModelBase>();
            if ((transport.Target is PositionGroup))
            {
                var target = transport.Target as PositionGroup;
                if (!markedItemForTransport.Contains(target))
                    markedItemForTransport.Add(target);
            }
            // currently target was always either a position group or a content
            else if ((transport.Target is Content) && !(markedItemForTransport.Contains((transport.Target as Content).Well.Position)))
            {
                markedItemForTransport.Add((transport.Target as Content).Well.Position);
            }

            if ((transport.Source is PositionGroup))
            {
                var source = transport.Source as PositionGroup;
                if (!markedItemForTransport.Contains(source))
                    markedItemForTransport.Add(source);
            }
            // currently source was always either a position group or a content
            else if ((transport.Source is Content) && !(markedItemForTransport.Contains((transport.Source as Content).Well.Position)))
            {
                markedItemForTransport.Add((transport.Source as Content).Well.Position);
            }
            return markedItemForTransport;
        }
    }
}
