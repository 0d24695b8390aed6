using System;

namespace Draviza.Piro.RobotService.Communication
{
    /// <summary>
    /// An event the device sends on its own.
    /// </summary>
    public abstract class RobotEventBase
    {
        public abstract byte[] ToByteArray();
    }

    /// <summary>
    /// Sent by the device while keep-alive is on: the job it runs and that job's state.
    /// </summary>
    public class KeepAliveEvent : RobotEventBase
    {
        public ushort JobId { get; set; }

        public byte JobState { get; set; }

        public static KeepAliveEvent CreateFromByteArray(byte[] bytes)
        {
            return new KeepAliveEvent { JobId = BitConverter.ToUInt16(bytes, 0), JobState = bytes[2] };
        }

        public override byte[] ToByteArray()
        {
            byte[] jobId = BitConverter.GetBytes(JobId);
            return new[] { jobId[0], jobId[1], JobState };
        }
    }
}
