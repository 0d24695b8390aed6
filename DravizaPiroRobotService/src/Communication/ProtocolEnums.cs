namespace Draviza.Piro.RobotService.Communication
{
    /// <summary>
    /// What a message does; sent in bits 0-3 of a message's first byte.
    /// </summary>
    public enum ActionType : byte
    {
        Get = 0,
        Set = 1,
        /// <summary>
        /// Starts a job; the parameter id is the Job code, the values are its arguments.
        /// </summary>
        Job = 2,
        /// <summary>
        /// The device reports a parameter whose value changed (for instance the lid).
        /// </summary>
        Notification = 3,
        JobFinished = 4,
        ErrorOccured = 5,
        KeepAliveSignal = 6,
    }

    /// <summary>
    /// Kind of message; sent in bits 4-5 of a message's first byte.
    /// </summary>
    public enum TransportProtocollLabel : byte
    {
        Request = 0,
        ACK = 1,
        NACK = 2,
        Event = 3,
    }

    /// <summary>
    /// Type of the parameter data; sent in bits 4-7 of byte 9.
    /// </summary>
    public enum DeviceDataType : byte
    {
        Tp_bool = 0,
        Tp_int8 = 1,
        Tp_uint8 = 2,
        Tp_int16 = 3,
        Tp_uint16 = 4,
        Tp_int32 = 5,
        Tp_uint32 = 6,
        Tp_string = 7,
        Tp_ustring = 8,
    }

    public enum RobotSpeedDef
    {
        Slow,
        Fast,
    }
}
