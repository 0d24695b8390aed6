using System;
using System.Collections.Generic;
using System.Linq;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    /// <summary>
    /// The parameters held in the pump memory, as read from the robot or from a pump parameter
    /// Excel file and written back to the pump.
    /// </summary>
    public class PumpParameters
    {
        public byte MemoryVersion { get; set; }
        public byte PumpType { get; set; }
        public byte PumpGeneration { get; set; }
        public string PumpSerialnumber { get; set; }
        public byte MotorType { get; set; }
        public uint MotorMmPerStep { get; set; }
        public ushort MotorNlPerStep { get; set; }

        public List<int> OffsetAxes { get; set; }
        public List<ushort> PositionsReferencePositions { get; set; }

        /// <summary>
        /// One row per correction column pair of the pump, one column per table entry.
        /// </summary>
        public ushort[,] CorrectionValuesForArea { get; set; }
        public ushort[,] CorrectionValuesForVolume { get; set; }

        public void ParseOffsetAxesArray(string[] values)
        {
            OffsetAxes = values.Select(Int32.Parse).ToList();
        }

        public void ParseReferencePositionsArray(string[] values)
        {
            PositionsReferencePositions = values.Select(UInt16.Parse).ToList();
        }

        public void ParseCorrectionValuesForArea(string[,] values)
        {
            CorrectionValuesForArea = ParseCorrectionValues(values);
        }

        public void ParseCorrectionValuesForVolume(string[,] values)
        {
            CorrectionValuesForVolume = ParseCorrectionValues(values);
        }

        /// <summary>
        /// The table ends at the first entry of the first row that is empty or was not read; every
        /// row must hold a number up to there.
        /// </summary>
        private static ushort[,] ParseCorrectionValues(string[,] values)
        {
            int count = 0;
            while (count < values.GetLength(1) && !String.IsNullOrEmpty(values[0, count]))
            {
                count++;
            }
            var result = new ushort[values.GetLength(0), count];
            for (int row = 0; row < values.GetLength(0); row++)
            {
                for (int entry = 0; entry < count; entry++)
                {
                    result[row, entry] = UInt16.Parse(values[row, entry]);
                }
            }
            return result;
        }
    }
}
