/*
 * Declares the high-level robot operations: reading and writing device identity, pump and tip
 * data, moving axes, handling tips and fluids, and raising robot events and connection changes. It
 * exposes the DeviceService it builds on and reuses its Job enum, so callers can also make raw
 * parameter and job requests.
 */
using System;
using System.Collections.Generic;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.Communication;
using Draviza.Piro.RobotService.DeviceService;

namespace Draviza.Piro.RobotService.RobotAPI.Interface
{
    public interface IRobotAPI
    {
        /// <summary>
        /// Both events use delegate types declared on the RobotAPI class.
        /// </summary>
        event RobotAPI.RobotEventNotificationHandler RobotEventNotification;
        event RobotAPI.RobotConnectionStateChangeHandler RobotConnectionStateChanged;

        string GetRobotSerialNumber();
        void SetRobotSerialNumber(string serialNumber);

        int UpperZPosition { get; }

        bool IsConnected { get; }

        string GetFirmwareRevision();

        void UpdatePumpEeprom();

        int GetPumpVolume();

        string GetPumpSerialNumber();
        void SetPumpSerialNumber(string serialNumber);

        int PumpResolution { get; }

        /// <summary>
        /// The job id comes back as a ushort here, while GetCurrentJob returns the current job as
        /// the DeviceService Job enum.
        /// </summary>
        ushort GetCurrentJobID();

        byte GetCurrentJobState();

        bool IsRedLedOn();
        bool IsBlueLedOn();
        bool IsGreenLedOn();
        bool IsLidOpen();

        //UV lamp
        bool IsUVLampOn();

        /// <summary>
        /// TipId and TipManufacturerId can only be written; they are read through GetTipId and
        /// GetTipManufacturerId.
        /// </summary>
        byte TipId { set; }
        byte TipManufacturerId { set; }

        byte GetTipId();
        byte GetTipManufacturerId();

        int ConnectedDeviceCount { get; }

        void SetUVLampState(bool state);

        DeviceService.Job GetCurrentJob();

        bool IsProcessingJob { get; }

        PositionXYZ CalibrationPosition { get; }

        bool HepaFilter { get; set; }

        bool IsFirmwareCompatible(string currentSoftwareVersion);

        /// <summary>
        /// SaveMainboardParametersToFile takes the Mainboard device object to write out, while
        /// SaveMainboardParametersToRobot takes only a path.
        /// </summary>
        void SaveMainboardParametersToFile(string fileNameAndPath, Mainboard mainboard);

        void SaveMainboardParametersToRobot(string fileNameAndPath);

        OemBranding GetDeviceType();
        void SetDeviceType(OemBranding branding);

        bool IsDeviceTypeCompatible();


        /// <summary>
        /// There are three overloads: many positions, one position, and one position with a volume;
        /// each takes the lower well boundary in z.
        /// </summary>
        void DoLevelSensing(IEnumerable<PositionXYZ> positions, int zLowerWellBoundary);

        void DoLevelSensing(PositionXYZ positionXYZ, int zLowerWellBoundary);

        void DoLevelSensing(PositionXYZ positionXYZ, int zLowerWellBoundary, int volume);

        void DoTipAdjustmentLevelSensing(Coordinates xYCoordinate, IList<int> zStartEndList);

        /// <summary>
        /// The three overloads take a list of positions, one position or plain 3D coordinates; each
        /// uses RobotSpeedDef.Fast when no speed is given.
        /// </summary>
        void MoveToPosition(IEnumerable<PositionXYZ> positions, RobotSpeedDef speed = RobotSpeedDef.Fast);
        void MoveToPosition(PositionXYZ position, RobotSpeedDef speed = RobotSpeedDef.Fast);
        void MoveToPosition(Coordinates3D coordinates, RobotSpeedDef speed = RobotSpeedDef.Fast);

        void CalibrateAtPosition(PositionXYZ position);

        void DisposeTip(Position wastePosition, Tip tip);
        void DisposeTip();

        void FetchTip(PositionXYZ positionXyz);

        void FetchTip(Tip tip);

        void MoveToReference();

        Coordinates3D GetCurrentCoordinates();

        int GetCurrentXAxisPosition();

        int GetCurrentYAxisPosition();

        int GetCurrentZAxisPosition();

        bool ArePositionsEqualToCurrent(int x, int y);

        bool ArePositionsEqualTo(int newX, int newY, int currentX, int currentY);

        bool AreCoordinatesEqual(Coordinates newCoords, Coordinates currentCoords);

        void MoveToArrestor(int arrestorNumber);

        void MoveRelative(int deltaX, int deltaY, int deltaZ);

        void SaveCalibrationPosition();

        /// <summary>
        /// Optional arguments default to no fluid monitoring and Viscosity.Normal; the dispense,
        /// clean and mix calls use the same Viscosity default.
        /// </summary>
        void AspirateVolume(int volume, int zReachWhileAspirating, int zResetPumpCylinder, bool fluidMonitoring = false, Viscosity viscosity = Viscosity.Normal);

        /// <summary>
        /// Unlike DispenseVolume, this method takes no z position.
        /// </summary>
        void DispenseVolumeNoPumpReset(int volume, Viscosity viscosity = Viscosity.Normal);

        void DispenseVolume(int volume, int zPositionToMove, Viscosity viscosity = Viscosity.Normal);

        void DispenseAll();

        void DispenseAll(PositionXYZ positionToResetPump);

        void CleanTip(Viscosity viscosity = Viscosity.Normal);

        void Mix(int mixCount, int volumeToMix, int zPumpReset, Viscosity viscosity = Viscosity.Normal);

        bool IsTipLoaded();

        void PumpReset(PositionXYZ positionToResetPump);

        void PumpReference();

        int GetPumpCalibrationDate();

        int GetPumpServiceCycle();

        /// <summary>
        /// Pump dates are returned as DateTime, except the calibration date, which is an int.
        /// </summary>
        DateTime GetPumpFirstUsageDate();

        void SetPumpFirstUsageDate(DateTime firstUsageDate);

        int GetPumpMaxUsageTime();

        /// <summary>
        /// The usage period is set as a ushort, but GetPumpMaxUsageTime reads it back as an int.
        /// </summary>
        void SetPumpMaxUsageTime(ushort usagePeriod);

        DateTime GetPumpMaxUsageEndDate();

        DateTime GetPumpServiceCycleEndDate();

        /// <summary>
        /// GetPumpResolution and SetPumpResolution sit beside the read-only PumpResolution
        /// property.
        /// </summary>
        int GetPumpResolution();
        void SetPumpResolution(int resolution);

        bool IsPumpCalibrated();

        bool IsPumpServiceCycleDateExpired();

        bool IsPumpMaxUsageTimeExpired();

        bool IsPumpMaxUsageTimeBehindServiceCycleDate();

        byte GetPumpMemoryVersion();
        void SetPumpMemoryVersion(byte memoryVersion);

        byte GetPumpType();
        void SetPumpType(byte type);


        byte GetPumpGeneration();
        void SetPumpGeneration(byte generation);

        byte GetPumpMotorType();
        void SetPumpMotorType(byte motorType);

        uint GetPumpShaftInclination();
        void SetPumpShaftInclination(uint shaftInclination);

        List<int> GetPumpAxesOffsets();
        void SetPumpAxesOffsets(List<int> offsets);

        List<ushort> GetPumpReferencePositions();
        void SetPumpReferencePositions(List<ushort> positions);

        /// <summary>
        /// Correction values are two-dimensional ushort arrays, matching the matrix that a
        /// GetParameter answer can carry.
        /// </summary>
        ushort[,] GetPumpCorrectionValuesForArea();
        void SetPumpCorrectionValuesForArea(ushort[,] matrix);

        ushort[,] GetPumpCorrectionValuesForVolume();
        void SetPumpCorrectionValuesForVolume(ushort[,] matrix);

        bool IsPumpWarmupSupported();

        void SetKeepAliveFlag(bool enabled);
        /// <summary>
        /// Gives direct access to the underlying DeviceService, bypassing the higher-level calls of
        /// this interface.
        /// </summary>
        DeviceService.DeviceService DeviceService { get; }
    }
}
