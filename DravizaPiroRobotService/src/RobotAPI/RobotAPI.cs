/*
 * Exposes the robot's parameters and jobs as typed methods over an imported DeviceService. Reads
 * go through Get and GetValue, which look up the device object of the requested type and return
 * its raw parameter values for each caller to convert. Writes go through Set, and jobs go through
 * RunJob with int arguments in the order each caller builds. Device messages are forwarded as
 * RobotEventNotification once MEF has satisfied the imports, and connection changes are raised
 * from the IsConnected getter. Pump memory keeps dates as yyyyMMdd integers, which ToDate turns
 * into DateTime values for the expiry checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.Communication;
using Draviza.Piro.RobotService.DeviceObjects;
using Draviza.Piro.RobotService.DeviceService;
using Draviza.Piro.RobotService.RobotAPI.Interface;

namespace Draviza.Piro.RobotService.RobotAPI
{
    /// <summary>
    /// The robot's commands over the device service: parameters are read from and written to the
    /// device, jobs block until the device reports them finished (a device error is thrown as the
    /// exception of its error code). Job arguments are sent as int32 values in the order below.
    /// </summary>
    [Export(typeof(IRobotAPI))]
    public class RobotAPI : IRobotAPI, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// The sender passed is this RobotAPI, and the arguments wrap one device message.
        /// </summary>
        public delegate void RobotEventNotificationHandler(object sender, RobotEventNotificationEventArgs e);

        public delegate void RobotConnectionStateChangeHandler(RobotConnectionStateEventArgs e);

        public event RobotEventNotificationHandler RobotEventNotification;

        /// <summary>
        /// Raised only from the IsConnected getter, so a change is reported the next time something
        /// reads IsConnected, not at the moment the link changes.
        /// </summary>
        public event RobotConnectionStateChangeHandler RobotConnectionStateChanged;

        /// <summary>
        /// Mainboard parameters a backup file holds.
        /// </summary>
        private static readonly int[] MainboardBackupParameters =
            { Mainboard.SerialNumber, Mainboard.DeviceType, Mainboard.CalibrationPosition, Mainboard.UpperZPosition };

        /// <summary>
        /// The last state IsConnected saw. It starts false, so a first read that finds the robot
        /// connected raises Connected, while a first read that finds it disconnected raises
        /// nothing.
        /// </summary>
        private bool _wasConnected;

        /// <summary>
        /// Set by MEF composition and null before it, so no member that talks to the device works
        /// until composition has run.
        /// </summary>
        [Import]
        public DeviceService.DeviceService DeviceService { get; private set; }

        /// <summary>
        /// MEF calls this once DeviceService is set; only then can the handler be attached to
        /// DeviceEventReceived.
        /// </summary>
        public void OnImportsSatisfied()
        {
            DeviceService.DeviceEventReceived += message =>
            {
                // With no subscriber the device message is dropped, not queued.
                if (RobotEventNotification != null)
                    RobotEventNotification(this, new RobotEventNotificationEventArgs(message));
            };
        }

        /// <summary>
        /// Resolved from the device service on each access, not cached here.
        /// </summary>
        private Mainboard Mainboard { get { return DeviceService.GetDeviceObject<Mainboard>(); } }

        private RobotPump Pump { get { return DeviceService.GetDeviceObject<RobotPump>(); } }

        /// <summary>
        /// Looks up the device object registered for type T, asks the device service for one
        /// parameter and returns all of its values unconverted.
        /// </summary>
        private IList<object> Get<T>(int parameterId) where T : DeviceObject
        {
            return DeviceService.GetParameter(DeviceService.GetDeviceObject<T>(), parameterId).ParameterValues;
        }

        /// <summary>
        /// Takes only the first value. An empty value list yields null, which Convert turns into 0,
        /// false or an empty string in the callers.
        /// </summary>
        private object GetValue<T>(int parameterId) where T : DeviceObject
        {
            return Get<T>(parameterId).FirstOrDefault();
        }

        private void Set<T>(int parameterId, params object[] values) where T : DeviceObject
        {
            DeviceService.SetParameter(DeviceService.GetDeviceObject<T>(), parameterId, values);
        }

        /// <summary>
        /// Every job goes through here, and the device receives the arguments in exactly the order
        /// the caller built them.
        /// </summary>
        private void RunJob(Job job, params int[] arguments)
        {
            DeviceService.RunJob(job, arguments);
        }

        /// <summary>
        /// Positions (1,2,3) and (4,5,6) become 1,2,3,4,5,6; an empty sequence gives an empty
        /// array.
        /// </summary>
        private static int[] Flatten(IEnumerable<PositionXYZ> positions)
        {
            return positions.SelectMany(p => new[] { p.X, p.Y, p.Z }).ToArray();
        }

        #region Connection and device

        /// <summary>
        /// Reports each change of the connection.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                bool connected = DeviceService.IsConnected;
                // The event fires only when this read differs from the previous read, so a drop
                // and reconnect that both happen between two reads raises nothing.
                if (connected != _wasConnected)
                {
                    _wasConnected = connected;
                    if (RobotConnectionStateChanged != null)
                        RobotConnectionStateChanged(new RobotConnectionStateEventArgs(connected ? RobotConnectionState.Connected : RobotConnectionState.Disconnected));
                }
                return connected;
            }
        }

        public int ConnectedDeviceCount { get { return DeviceService.ConnectedDeviceCount; } }

        public string GetRobotSerialNumber()
        {
            return Convert.ToString(GetValue<Mainboard>(Mainboard.SerialNumber));
        }

        public void SetRobotSerialNumber(string serialNumber)
        {
            Set<Mainboard>(Mainboard.SerialNumber, serialNumber);
        }

        public string GetFirmwareRevision()
        {
            return Convert.ToString(GetValue<Mainboard>(Mainboard.FirmwareRevision));
        }

        /// <summary>
        /// Compatible when the firmware's major and minor version are the software's; a revision
        /// that cannot be read is not compatible.
        /// </summary>
        public bool IsFirmwareCompatible(string currentSoftwareVersion)
        {
            Version firmware, software;
            if (!Version.TryParse(GetFirmwareRevision(), out firmware) || !Version.TryParse(currentSoftwareVersion, out software))
                return false;
            return firmware.Major == software.Major && firmware.Minor == software.Minor;
        }

        public OemBranding GetDeviceType()
        {
            // The stored byte is cast without checking, so any value comes back as an OemBranding,
            // whether it is defined or not.
            return (OemBranding)Convert.ToByte(GetValue<Mainboard>(Mainboard.DeviceType));
        }

        public void SetDeviceType(OemBranding branding)
        {
            // Cast to byte to match the uint8 type that Mainboard declares for this parameter.
            Set<Mainboard>(Mainboard.DeviceType, (byte)branding);
        }

        /// <summary>
        /// Only the device types this program knows are compatible.
        /// </summary>
        public bool IsDeviceTypeCompatible()
        {
            // A stored 1 is ES and compatible; a stored 2 has no member and is not.
            return Enum.IsDefined(typeof(OemBranding), GetDeviceType());
        }

        public int UpperZPosition { get { return Convert.ToInt32(GetValue<Mainboard>(Mainboard.UpperZPosition)); } }

        public PositionXYZ CalibrationPosition
        {
            get
            {
                IList<object> values = Get<Mainboard>(Mainboard.CalibrationPosition);
                // Entries 0, 1 and 2 go to the PositionXYZ constructor in that order, so the
                // parameter must hold at least three values.
                return new PositionXYZ(Convert.ToInt32(values[0]), Convert.ToInt32(values[1]), Convert.ToInt32(values[2]));
            }
        }

        public void CalibrateAtPosition(PositionXYZ position)
        {
            // Storing the result is the separate SaveCalibrationPosition job.
            RunJob(Job.Calibrate, position.X, position.Y, position.Z);
        }

        public void SaveCalibrationPosition()
        {
            RunJob(Job.SaveCalibrationPosition);
        }

        /// <summary>
        /// Writes the mainboard's parameters, as the device holds them, one line each:
        /// parameter id, then its values, separated by ';'.
        /// </summary>
        public void SaveMainboardParametersToFile(string fileNameAndPath, Mainboard mainboard)
        {
            // This job runs before any parameter is read. The lines follow the order of
            // MainboardBackupParameters.
            RunJob(Job.GetAllMainboardParameters);
            // Id 4 with the values 100, 250 and -30 gives the line "4;100;250;-30". The invariant
            // culture keeps the number format independent of the machine's locale.
            File.WriteAllLines(fileNameAndPath, MainboardBackupParameters.Select(id =>
                id + ";" + string.Join(";", DeviceService.GetParameter(mainboard, id).ParameterValues
                    .Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))));
        }

        public void SaveMainboardParametersToRobot(string fileNameAndPath)
        {
            // Each line is split on ';'. The first field is parsed as the parameter id and the
            // remaining fields are sent as strings. An empty or non-numeric first field makes
            // int.Parse throw, which leaves the earlier lines written and the save job not run.
            foreach (string[] line in File.ReadAllLines(fileNameAndPath).Select(l => l.Split(';')))
                DeviceService.SetParameter(Mainboard, int.Parse(line[0]), line.Skip(1).ToArray<object>());
            // Runs only after every line has been set.
            RunJob(Job.SaveAllMainboardParameters);
        }

        public void SetKeepAliveFlag(bool enabled)
        {
            Set<Mainboard>(Mainboard.KeepAlive, enabled);
        }

        public ushort GetCurrentJobID()
        {
            return Convert.ToUInt16(GetValue<Mainboard>(Mainboard.CurrentJobId));
        }

        public byte GetCurrentJobState()
        {
            return Convert.ToByte(GetValue<Mainboard>(Mainboard.CurrentJobState));
        }

        public Job GetCurrentJob()
        {
            // The uint16 id is cast without checking, so an id with no Job member still comes back
            // as a Job value.
            return (Job)GetCurrentJobID();
        }

        public bool IsProcessingJob { get { return DeviceService.IsProcessingJob; } }

        #endregion

        #region Lights, lid, tip

        public bool IsRedLedOn() { return Convert.ToBoolean(GetValue<RobotLights>(RobotLights.RedLed)); }

        public bool IsBlueLedOn() { return Convert.ToBoolean(GetValue<RobotLights>(RobotLights.BlueLed)); }

        public bool IsGreenLedOn() { return Convert.ToBoolean(GetValue<RobotLights>(RobotLights.GreenLed)); }

        public bool IsUVLampOn() { return Convert.ToBoolean(GetValue<RobotLights>(RobotLights.UVLamp)); }

        public void SetUVLampState(bool state) { Set<RobotLights>(RobotLights.UVLamp, state); }

        public bool HepaFilter
        {
            get { return Convert.ToBoolean(GetValue<RobotLights>(RobotLights.HepaFilter)); }
            set { Set<RobotLights>(RobotLights.HepaFilter, value); }
        }

        public bool IsLidOpen() { return Convert.ToBoolean(GetValue<RobotLid>(RobotLid.IsOpen)); }

        public bool IsTipLoaded() { return Convert.ToBoolean(GetValue<RobotTip>(RobotTip.Loaded)); }

        /// <summary>
        /// Write-only; GetTipId reads the same parameter back.
        /// </summary>
        public byte TipId { set { Set<RobotTip>(RobotTip.TipId, value); } }

        public byte TipManufacturerId { set { Set<RobotTip>(RobotTip.ManufacturerId, value); } }

        public byte GetTipId() { return Convert.ToByte(GetValue<RobotTip>(RobotTip.TipId)); }

        public byte GetTipManufacturerId() { return Convert.ToByte(GetValue<RobotTip>(RobotTip.ManufacturerId)); }

        #endregion

        #region Movement

        public void MoveToPosition(IEnumerable<PositionXYZ> positions, RobotSpeedDef speed = RobotSpeedDef.Fast)
        {
            // The speed comes first, then three values for each position. One position (10,20,30)
            // sends the speed then 10,20,30, and two positions send seven values.
            RunJob(Job.MoveToPosition, new[] { (int)speed }.Concat(Flatten(positions)).ToArray());
        }

        public void MoveToPosition(PositionXYZ position, RobotSpeedDef speed = RobotSpeedDef.Fast)
        {
            // The single-position overloads all funnel into the sequence version, so the layout is
            // the same.
            MoveToPosition(new[] { position }, speed);
        }

        public void MoveToPosition(Coordinates3D coordinates, RobotSpeedDef speed = RobotSpeedDef.Fast)
        {
            MoveToPosition(new PositionXYZ(coordinates), speed);
        }

        public void MoveToReference() { RunJob(Job.MoveToReference); }

        public void MoveToArrestor(int arrestorNumber) { RunJob(Job.MoveToArrestor, arrestorNumber); }

        public void MoveRelative(int deltaX, int deltaY, int deltaZ) { RunJob(Job.MoveRelative, deltaX, deltaY, deltaZ); }

        public Coordinates3D GetCurrentCoordinates()
        {
            // Makes three separate parameter reads, one for each axis.
            return new Coordinates3D(GetCurrentXAxisPosition(), GetCurrentYAxisPosition(), GetCurrentZAxisPosition());
        }

        public int GetCurrentXAxisPosition() { return Convert.ToInt32(GetValue<RobotAxes>(RobotAxes.X)); }

        public int GetCurrentYAxisPosition() { return Convert.ToInt32(GetValue<RobotAxes>(RobotAxes.Y)); }

        public int GetCurrentZAxisPosition() { return Convert.ToInt32(GetValue<RobotAxes>(RobotAxes.Z)); }

        /// <summary>
        /// Compares X and Y only; Z is neither read nor compared.
        /// </summary>
        public bool ArePositionsEqualToCurrent(int x, int y)
        {
            return ArePositionsEqualTo(x, y, GetCurrentXAxisPosition(), GetCurrentYAxisPosition());
        }

        public bool ArePositionsEqualTo(int newX, int newY, int currentX, int currentY)
        {
            return newX == currentX && newY == currentY;
        }

        public bool AreCoordinatesEqual(Coordinates newCoords, Coordinates currentCoords)
        {
            return ArePositionsEqualTo(newCoords.X, newCoords.Y, currentCoords.X, currentCoords.Y);
        }

        #endregion

        #region Tips and fluids

        /// <summary>
        /// Job arguments: lower Z boundary, volume (0 when not known), then the positions.
        /// </summary>
        public void DoLevelSensing(IEnumerable<PositionXYZ> positions, int zLowerWellBoundary)
        {
            // A boundary of 500 with positions (1,2,3) and (4,5,6) sends 500,0,1,2,3,4,5,6.
            RunJob(Job.LevelSensing, new[] { zLowerWellBoundary, 0 }.Concat(Flatten(positions)).ToArray());
        }

        public void DoLevelSensing(PositionXYZ positionXYZ, int zLowerWellBoundary)
        {
            DoLevelSensing(new[] { positionXYZ }, zLowerWellBoundary);
        }

        public void DoLevelSensing(PositionXYZ positionXYZ, int zLowerWellBoundary, int volume)
        {
            // Same layout as above with a known volume, for one position only.
            RunJob(Job.LevelSensing, zLowerWellBoundary, volume, positionXYZ.X, positionXYZ.Y, positionXYZ.Z);
        }

        public void DoTipAdjustmentLevelSensing(Coordinates xYCoordinate, IList<int> zStartEndList)
        {
            // X and Y come first, then the Z values exactly as listed, so the list's length
            // decides how many arguments are sent.
            RunJob(Job.TipAdjustmentLevelSensing, new[] { xYCoordinate.X, xYCoordinate.Y }.Concat(zStartEndList).ToArray());
        }

        public void FetchTip(PositionXYZ positionXyz)
        {
            // Sends 0 for tip id and manufacturer id, whereas FetchTip(Tip) sends the tip's own
            // ids.
            RunJob(Job.FetchTip, positionXyz.X, positionXyz.Y, positionXyz.Z, 0, 0);
        }

        /// <summary>
        /// The pump head goes into the tip by its head depth and the extra depth for fetching.
        /// </summary>
        public void FetchTip(Tip tip)
        {
            // The offset is the negated sum: a head depth of 5 and an extra depth of 2 pass -7 to
            // GetRobotUpperEdgeCoordinates.
            Coordinates3D c = tip.GetRobotUpperEdgeCoordinates(-tip.HeadDepth - tip.AdditionalHeadDepthForFetchingTip);
            RunJob(Job.FetchTip, c.X, c.Y, c.Z, tip.Id, tip.ManufacturerId);
        }

        public void DisposeTip(Position wastePosition, Tip tip)
        {
            // Only X and Y of the waste position are sent.
            RunJob(Job.DisposeTip, wastePosition.RobotCoordinates.X, wastePosition.RobotCoordinates.Y);
        }

        public void DisposeTip() { RunJob(Job.DisposeTip); }

        public void AspirateVolume(int volume, int zReachWhileAspirating, int zResetPumpCylinder, bool fluidMonitoring = false, Viscosity viscosity = Viscosity.Normal)
        {
            // Arguments are the volume, the Z reached while aspirating, the Z for the pump reset,
            // monitoring as 1 or 0, and the viscosity as its int value.
            RunJob(Job.AspirateFluid, volume, zReachWhileAspirating, zResetPumpCylinder, fluidMonitoring ? 1 : 0, (int)viscosity);
        }

        /// <summary>
        /// Job arguments: volume, Z to move to (-1: stay), viscosity, 1 when the pump is reset after.
        /// </summary>
        public void DispenseVolumeNoPumpReset(int volume, Viscosity viscosity = Viscosity.Normal)
        {
            RunJob(Job.DispenseFluid, volume, -1, (int)viscosity, 0);
        }

        public void DispenseVolume(int volume, int zPositionToMove, Viscosity viscosity = Viscosity.Normal)
        {
            // Same job as DispenseVolumeNoPumpReset, but with a target Z and the reset flag set to
            // 1.
            RunJob(Job.DispenseFluid, volume, zPositionToMove, (int)viscosity, 1);
        }

        public void DispenseAll() { RunJob(Job.DispenseAll); }

        public void DispenseAll(PositionXYZ positionToResetPump)
        {
            // With a position the job gets X, Y and Z; the parameterless overload sends no
            // arguments.
            RunJob(Job.DispenseAll, positionToResetPump.X, positionToResetPump.Y, positionToResetPump.Z);
        }

        public void CleanTip(Viscosity viscosity = Viscosity.Normal) { RunJob(Job.CleanTip, (int)viscosity); }

        public void Mix(int mixCount, int volumeToMix, int zPumpReset, Viscosity viscosity = Viscosity.Normal)
        {
            // Arguments are the repeat count, the volume, the Z for the pump reset and the
            // viscosity, in that order.
            RunJob(Job.Mix, mixCount, volumeToMix, zPumpReset, (int)viscosity);
        }

        public void PumpReset(PositionXYZ positionToResetPump)
        {
            RunJob(Job.PumpReset, positionToResetPump.X, positionToResetPump.Y, positionToResetPump.Z);
        }

        public void PumpReference() { RunJob(Job.PumpReference); }

        #endregion

        #region Pump memory

        public void UpdatePumpEeprom() { RunJob(Job.UpdatePumpMemory); }

        public int GetPumpVolume() { return Convert.ToInt32(GetValue<RobotPump>(RobotPump.Volume)); }

        public string GetPumpSerialNumber() { return Convert.ToString(GetValue<RobotPump>(RobotPump.SerialNumber)); }

        public void SetPumpSerialNumber(string serialNumber) { Set<RobotPump>(RobotPump.SerialNumber, serialNumber); }

        public int PumpResolution { get { return GetPumpResolution(); } }

        public int GetPumpResolution() { return Convert.ToInt32(GetValue<RobotPump>(RobotPump.Resolution)); }

        public void SetPumpResolution(int resolution) { Set<RobotPump>(RobotPump.Resolution, resolution); }

        /// <summary>
        /// Dates in pump memory are yyyyMMdd numbers; 0 is no date.
        /// </summary>
        public int GetPumpCalibrationDate() { return Convert.ToInt32(GetValue<RobotPump>(RobotPump.CalibrationDate)); }

        /// <summary>
        /// In months from the calibration date.
        /// </summary>
        public int GetPumpServiceCycle() { return Convert.ToInt32(GetValue<RobotPump>(RobotPump.ServiceCycle)); }

        /// <summary>
        /// The first call on a pump without a first usage date records today as that date.
        /// </summary>
        public DateTime GetPumpFirstUsageDate()
        {
            int date = Convert.ToInt32(GetValue<RobotPump>(RobotPump.FirstUsageDate));
            // A stored 0 means the pump has no first usage date yet.
            if (date != 0)
                return ToDate(date);
            // Writes today to the pump before returning, so the first call changes device state.
            // GetPumpMaxUsageEndDate and the checks built on it can do the same.
            SetPumpFirstUsageDate(DateTime.Today);
            return DateTime.Today;
        }

        public void SetPumpFirstUsageDate(DateTime firstUsageDate)
        {
            // The yyyyMMdd format gives eight digits, which are parsed into the int the pump
            // parameter holds.
            Set<RobotPump>(RobotPump.FirstUsageDate, int.Parse(firstUsageDate.ToString("yyyyMMdd")));
        }

        /// <summary>
        /// In months from the first usage date.
        /// </summary>
        public int GetPumpMaxUsageTime() { return Convert.ToInt32(GetValue<RobotPump>(RobotPump.MaxUsageTime)); }

        public void SetPumpMaxUsageTime(ushort usagePeriod) { Set<RobotPump>(RobotPump.MaxUsageTime, usagePeriod); }

        public DateTime GetPumpMaxUsageEndDate()
        {
            // A max usage time of 24 ends 24 months after the first usage date.
            return GetPumpFirstUsageDate().AddMonths(GetPumpMaxUsageTime());
        }

        public DateTime GetPumpServiceCycleEndDate()
        {
            // With no calibration date ToDate gives DateTime.MinValue, and the end date is that
            // many months after it.
            return ToDate(GetPumpCalibrationDate()).AddMonths(GetPumpServiceCycle());
        }

        public bool IsPumpCalibrated() { return GetPumpCalibrationDate() != 0; }

        /// <summary>
        /// A pump that is not calibrated counts as expired.
        /// </summary>
        public bool IsPumpServiceCycleDateExpired()
        {
            // The || short-circuits, so an uncalibrated pump returns true without computing the
            // end date.
            return !IsPumpCalibrated() || GetPumpServiceCycleEndDate() < DateTime.Today;
        }

        /// <summary>
        /// The comparison is strict, so with a usage time of 0 the pump counts as expired only from
        /// the day after its first usage date.
        /// </summary>
        public bool IsPumpMaxUsageTimeExpired() { return GetPumpMaxUsageEndDate() < DateTime.Today; }

        public bool IsPumpMaxUsageTimeBehindServiceCycleDate()
        {
            // True when the usage end is strictly later than the service end. For an uncalibrated
            // pump the service end lies in year 1, so this is then true for any first usage date
            // near today.
            return GetPumpMaxUsageEndDate() > GetPumpServiceCycleEndDate();
        }

        private static DateTime ToDate(int yyyyMMdd)
        {
            // Non-zero values are parsed with the exact eight-digit pattern; a number that is not
            // a valid calendar date throws FormatException.
            return yyyyMMdd == 0 ? DateTime.MinValue : DateTime.ParseExact(yyyyMMdd.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public byte GetPumpMemoryVersion() { return Convert.ToByte(GetValue<RobotPump>(RobotPump.MemoryVersion)); }

        public void SetPumpMemoryVersion(byte memoryVersion) { Set<RobotPump>(RobotPump.MemoryVersion, memoryVersion); }

        public byte GetPumpType() { return Convert.ToByte(GetValue<RobotPump>(RobotPump.PumpType)); }

        public void SetPumpType(byte type) { Set<RobotPump>(RobotPump.PumpType, type); }

        public byte GetPumpGeneration() { return Convert.ToByte(GetValue<RobotPump>(RobotPump.Generation)); }

        public void SetPumpGeneration(byte generation) { Set<RobotPump>(RobotPump.Generation, generation); }

        public byte GetPumpMotorType() { return Convert.ToByte(GetValue<RobotPump>(RobotPump.MotorType)); }

        public void SetPumpMotorType(byte motorType) { Set<RobotPump>(RobotPump.MotorType, motorType); }

        public uint GetPumpShaftInclination() { return Convert.ToUInt32(GetValue<RobotPump>(RobotPump.ShaftInclination)); }

        public void SetPumpShaftInclination(uint shaftInclination) { Set<RobotPump>(RobotPump.ShaftInclination, shaftInclination); }

        /// <summary>
        /// Each value is converted separately, so the list has one entry per value the device
        /// returned.
        /// </summary>
        public List<int> GetPumpAxesOffsets() { return Get<RobotPump>(RobotPump.AxesOffsets).Select(Convert.ToInt32).ToList(); }

        public void SetPumpAxesOffsets(List<int> offsets) { Set<RobotPump>(RobotPump.AxesOffsets, offsets.Cast<object>().ToArray()); }

        public List<ushort> GetPumpReferencePositions() { return Get<RobotPump>(RobotPump.ReferencePositions).Select(Convert.ToUInt16).ToList(); }

        public void SetPumpReferencePositions(List<ushort> positions) { Set<RobotPump>(RobotPump.ReferencePositions, positions.Cast<object>().ToArray()); }

        public ushort[,] GetPumpCorrectionValuesForArea() { return GetMatrix(RobotPump.CorrectionValuesForArea); }

        public void SetPumpCorrectionValuesForArea(ushort[,] matrix) { SetMatrix(RobotPump.CorrectionValuesForArea, matrix); }

        public ushort[,] GetPumpCorrectionValuesForVolume() { return GetMatrix(RobotPump.CorrectionValuesForVolume); }

        public void SetPumpCorrectionValuesForVolume(ushort[,] matrix) { SetMatrix(RobotPump.CorrectionValuesForVolume, matrix); }

        /// <summary>
        /// The device answers a correction table as a matrix.
        /// </summary>
        private ushort[,] GetMatrix(int parameterId)
        {
            // A parameter without matrix data gives a 0 by 0 matrix instead of null.
            object[,] values = DeviceService.GetParameter(Pump, parameterId).MatrixParameters ?? new object[0, 0];
            ushort[,] matrix = new ushort[values.GetLength(0), values.GetLength(1)];
            for (int m = 0; m < values.GetLength(0); m++)
                for (int a = 0; a < values.GetLength(1); a++)
                    matrix[m, a] = Convert.ToUInt16(values[m, a]);
            return matrix;
        }

        /// <summary>
        /// A correction table is written as its row and column count followed by its values row by row.
        /// </summary>
        private void SetMatrix(int parameterId, ushort[,] matrix)
        {
            // Cast<object> walks the array row by row: a 2 by 3 matrix sends 2, 3, then [0,0],
            // [0,1], [0,2], [1,0], [1,1], [1,2].
            Set<RobotPump>(parameterId, new object[] { matrix.GetLength(0), matrix.GetLength(1) }.Concat(matrix.Cast<object>()).ToArray());
        }

        public bool IsPumpWarmupSupported() { return Convert.ToBoolean(GetValue<RobotPump>(RobotPump.WarmupSupported)); }

        #endregion
    }
}
