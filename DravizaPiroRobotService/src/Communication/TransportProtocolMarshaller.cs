/*
 * Turns a RobotRequest or RobotResponse into the device's byte frame. Marshal writes a three-byte
 * header, then picks the body by label and action. Error events get an error code, and keep-alive
 * events get the bytes of their event object. ACKs of Set or Notification get no body. All other
 * messages get the object id and parameter id, then either a NACK error code or parameter data
 * from AddParameterData. The checksum goes into byte 2 last, computed over the whole frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Draviza.Common.Utils;

namespace Draviza.Piro.RobotService.Communication
{
    /// <summary>
    /// Writes a message as TransportProtocolUnmarshaller reads it: byte 0 action type (bits 0-3)
    /// and label (bits 4-5), byte 1 transport number, byte 2 checksum, then the body.
    /// </summary>
    public static class TransportProtocolMarshaller
    {
        public static byte[] Marshal(RobotRequest message)
        {
            RobotResponse response = message as RobotResponse;
            // Byte 2 starts at 0, so the checksum sum below counts a zero in its place. For
            // example, Job (2) with label Event (3) gives 2 | (3 << 4) = 50 in byte 0.
            List<byte> bytes = new List<byte> { (byte)((byte)message.ActionType | ((byte)message.Label << 4)), message.TransportNumber, 0 };

            if (message.Label == TransportProtocollLabel.Event && message.ActionType == ActionType.ErrorOccured)
            {
                // response is used here without a null check, as it is in the NACK branch, so
                // these messages must be RobotResponse instances.
                bytes.AddRange(BitConverter.GetBytes(response.ErrorCode));
            }
            else if (message.Label == TransportProtocollLabel.Event && message.ActionType == ActionType.KeepAliveSignal)
            {
                bytes.AddRange(message.RobotEventObject.ToByteArray());
            }
            else if (message.Label != TransportProtocollLabel.ACK ||
                (message.ActionType != ActionType.Set && message.ActionType != ActionType.Notification))
            {
                // Both ids are cast to a single byte, so only values 0 to 255 keep their value.
                bytes.Add((byte)message.DeviceObjectId);
                bytes.Add((byte)message.ParameterId);
                // A NACK carries the int error code after the ids. A RobotResponse with action Set
                // gets no data. Any plain RobotRequest, and any response with another action, gets
                // parameter data.
                if (message.Label == TransportProtocollLabel.NACK)
                    bytes.AddRange(BitConverter.GetBytes(response.ErrorCode));
                else if (response == null || message.ActionType != ActionType.Set)
                    AddParameterData(bytes, message.DeviceDataType, message.ParameterValues, response == null ? null : response.MatrixParameters);
            }

            // Adds every frame byte with byte wraparound, inverts the sum and passes it through
            // SetBit(7, true). For example, a sum of 0x3C inverts to 0xC3.
            byte checksum = 0;
            foreach (byte b in bytes)
                checksum += b;
            bytes[2] = ((byte)~checksum).SetBit(7, true);
            return bytes.ToArray();
        }

        private static void AddParameterData(List<byte> bytes, DeviceDataType dataType, IList<object> values, object[,] matrix)
        {
            List<byte> data = new List<byte>();
            // When a matrix is given, its elements are written in row-major order, the order
            // foreach walks a rectangular array, and the value list is ignored.
            foreach (object value in (IEnumerable)matrix ?? values)
                data.AddRange(ToBytes(value, dataType));
            // Data header: rows (0 without a matrix), then columns or the value count, each cast
            // to one byte. Next come the data length as two BitConverter bytes, then the type in
            // the high nibble. For example, three Tp_int32 values give 0, 3, a length of 12, then
            // 0x50.
            bytes.Add(matrix == null ? (byte)0 : (byte)matrix.GetLength(0));
            bytes.Add(matrix == null ? (byte)values.Count : (byte)matrix.GetLength(1));
            bytes.AddRange(BitConverter.GetBytes((ushort)data.Count));
            bytes.Add((byte)((byte)dataType << 4));
            bytes.AddRange(data);
        }

        private static byte[] ToBytes(object value, DeviceDataType dataType)
        {
            // Multi-byte numbers use BitConverter's machine byte order. Convert throws
            // OverflowException for values outside the type's range, such as 300 for Tp_uint8.
            // Tp_int8 keeps two's complement, so -1 becomes 0xFF. Tp_string is ASCII, and
            // Tp_ustring or any other type falls back to UTF-16 little-endian.
            switch (dataType)
            {
                case DeviceDataType.Tp_bool:
                    return new[] { Convert.ToBoolean(value) ? (byte)1 : (byte)0 };
                case DeviceDataType.Tp_int8:
                    return new[] { (byte)Convert.ToSByte(value) };
                case DeviceDataType.Tp_uint8:
                    return new[] { Convert.ToByte(value) };
                case DeviceDataType.Tp_int16:
                    return BitConverter.GetBytes(Convert.ToInt16(value));
                case DeviceDataType.Tp_uint16:
                    return BitConverter.GetBytes(Convert.ToUInt16(value));
                case DeviceDataType.Tp_int32:
                    return BitConverter.GetBytes(Convert.ToInt32(value));
                case DeviceDataType.Tp_uint32:
                    return BitConverter.GetBytes(Convert.ToUInt32(value));
                case DeviceDataType.Tp_string:
                    return Encoding.ASCII.GetBytes(Convert.ToString(value));
                default:
                    return Encoding.Unicode.GetBytes(Convert.ToString(value));
            }
        }
    }
}
