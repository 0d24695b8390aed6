/*
 * Converts a Z position between the lower end of a tip and the pump head, using the tip's length,
 * head depth and Z adjustment offset.
 */
namespace Draviza.Piro.RobotService.PathFinder.Commands
{
    using Draviza.Piro.Domain;

    public class ZAxisCalculationHelper
    {
        
        public static int GetPumpHeadPosForTipEndPos(int zTipLowerPos, Tip tip)
        {
            // For example, length 50000, head depth 8000, offset 0 and tip end 10000 give 52000.
            // GetTipEndPosForPumpHeadPos maps 52000 back to 10000.
            return tip.Length - tip.HeadDepth + zTipLowerPos - tip.AdjustmentOffsetDeltaZ;
        }


        public static int GetTipEndPosForPumpHeadPos(int zPumpHeadPos, Tip tip)
        {
            return zPumpHeadPos - tip.Length + tip.HeadDepth + tip.AdjustmentOffsetDeltaZ;
        }
    }
}
