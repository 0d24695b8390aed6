/*
 * Decodes one received robot transport frame, held as a byte array, into a RobotResponse or a
 * RobotRequest. Both public methods first run Unmarshal. It reads the header from bytes 0 and 1.
 * Then, depending on label and action type, it reads an error code, a keep-alive event, or an
 * object id, a parameter id, dimensions, a size and a data type followed by scalar, string or
 * matrix values from byte 10 on. Last, it checks the checksum in byte 2. Parsed parts live in
 * instance fields that the public methods copy onto the result, so the state belongs to the last
 * frame decoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Draviza.Common.Utils;
using Draviza.Piro.RobotService.DeviceObjects;
using Draviza.Piro.RobotService.DeviceService;

namespace Draviza.Piro.RobotService.Communication
{
    public class TransportProtocolUnmarshaller
    {
        /// <summary>
        /// Holds the caller's array itself, not a copy, so the checksum step's write of zero into
        /// byte 2 is visible to the caller afterwards.
        /// </summary>
        private byte[] _protocolBytes;
        private ActionType _actionType;
        private byte _transportNumber;
        private TransportProtocollLabel _label;
        private List<object> _parameterValues;
        private object[,] _parameterMatrixValues;
        private DeviceService.DeviceService _deviceService;
        private DeviceObject _deviceObject;
        private int _parameterId;
        private int _deviceObjectId;
        private DeviceDataType _dataType;
        /// <summary>
        /// Size of one element in bytes, set by RetrieveParameterDataSize from _dataType;
        /// _parameterDataSizeInt instead holds the total data length read from bytes 7 and 8.
        /// </summary>
        private int _parameterDataSizeByte;
        /// <summary>
        /// Frame bytes 5 and 6: a value of 0 in the first sends data to the flat list parser, any
        /// larger value to the matrix parser with that many rows of _dim_a entries.
        /// </summary>
        private byte _dim_m;
        private byte _dim_a;
        /// <summary>
        /// Set only while UnmarshalResponse runs; ProcessBody reads it to skip the data section of
        /// Set responses.
        /// </summary>
        private bool _isResponse;
        private int _parameterDataSizeInt;
        /// <summary>
        /// Stays 0 unless an error event or NACK frame was decoded; UnmarshalResponse copies it
        /// only when it is nonzero.
        /// </summary>
        private int _errorCode;
        private RobotEventBase _robotEventObject;


        public TransportProtocolUnmarshaller(byte[] protocolBytes, DeviceService.DeviceService deviceService)
        {
            _protocolBytes = protocolBytes;
            _deviceService = deviceService;
        }

        public ActionType ActionType { get { return _actionType; } }

        public byte TransportNumber { get { return _transportNumber; } }

        public IEnumerable<Object> ParameterValues { get { return _parameterValues; } }

        public DeviceObject DeviceObject { get { return _deviceObject; } }

        public DeviceDataType DeviceDataType { get { return _dataType; } }

        public int ParameterId { get { return _parameterId; } }

        public RobotEventBase RobotEventObject { get { return _robotEventObject; } }

        /// <summary>
        /// Builds the response from the decoded fields: a single value goes through
        /// SetParameterValue, zero or several values through SetParameterValueList.
        /// </summary>
        public virtual RobotResponse UnmarshalResponse()
        {
            _isResponse = true;
            Unmarshal();

            RobotResponse respnse = new RobotResponse();
            respnse.ActionType = _actionType;
            respnse.TransportNumber = _transportNumber;
            respnse.Label = _label;
            if(_errorCode != 0)
                respnse.ErrorCode = _errorCode;
            if (_parameterValues != null)
            {
                if (_parameterValues.Count == 1)
                    respnse.SetParameterValue(_parameterValues[0]);
                else
                    respnse.SetParameterValueList(_parameterValues);
            }
            if (_parameterMatrixValues != null)
                respnse.MatrixParameters = _parameterMatrixValues;

            respnse.ResponseObject = this.DeviceObject;
            respnse.ParameterId = ParameterId;
            respnse.DeviceDataType = DeviceDataType;
            respnse.ParameterDataSize = _parameterDataSizeInt;

            _isResponse = false;
            return respnse;
        }

        /// <summary>
        /// Unlike the response path, this does not set _isResponse, so Set frames still have their
        /// data parsed, and it carries no error code, matrix values or data size onto the request.
        /// </summary>
        public virtual RobotRequest UnmarshalRequest()
        {
            Unmarshal();

            RobotRequest request = new RobotRequest();
            request.ActionType = _actionType;
            request.Label = _label;
            request.TransportNumber = _transportNumber;

            if (_parameterValues != null)
            {
                if (_parameterValues.Count == 1)
                    request.SetParameterValue(_parameterValues[0]);
                else
                    request.SetParameterValueList(_parameterValues);
            }

            request.RequestObject = this.DeviceObject;
            request.DeviceObjectId = this._deviceObjectId;
            request.ParameterId = this.ParameterId;
            request.DeviceDataType = this.DeviceDataType;
            request.RobotEventObject = this._robotEventObject;
            return request;
        }

        /// <summary>
        /// The checksum is checked only after the body has been parsed, so a frame too short for
        /// its declared layout fails with an indexing exception before any checksum mismatch can be
        /// reported.
        /// </summary>
        private void Unmarshal()
        {
            ProcessHeader();
            //ACK doesnt support Set so we dont need to unserialize the lables ect, because we have structure: label, dataSIze
            if (_label != TransportProtocollLabel.ACK ||
                (_actionType != ActionType.Set && _actionType != ActionType.Notification))
                ProcessBody();

            //befor calculate bytechecksum, we need to set the checksum value =0 
            byte checksumReceived = _protocolBytes[2];
            _protocolBytes[2] = 0;

            byte checksumCalculated = 0x00;
            // The byte sum wraps modulo 256 in the default unchecked context; e.g. bytes 0x40,
            // 0x10, 0x00, 0x40 sum to 0x90, which inverts to 0x6F before SetBit(7, true) is
            // applied and the result is compared with the received byte.
            for (int i = 0; i < _protocolBytes.Length; i++)
            {
                checksumCalculated += _protocolBytes[i];
            }
            checksumCalculated = (byte)~checksumCalculated;
            checksumCalculated = checksumCalculated.SetBit(7, true);
            if (checksumCalculated != checksumReceived)
                throw new InvalidDataException("The checksum of the received message does not match its bytes.");
        }

        /// <summary>
        /// Frame layout for the data case: byte 3 object id, byte 4 parameter id, bytes 5 and 6
        /// dimensions, bytes 7 and 8 data size, byte 9 data type, values from byte 10.
        /// </summary>
        private void ProcessBody()
        {
            //if error event ->Request error canncel
            if (_label == TransportProtocollLabel.Event && _actionType == ActionType.ErrorOccured)
            {
                // The error code is read as four bytes in the platform's byte order; error events
                // take it from offset 3, NACKs from offset 5.
                _errorCode = BitConverter.ToInt32(_protocolBytes, 3);
                return;
            }
            if (_label == TransportProtocollLabel.NACK)
            {
                _errorCode = BitConverter.ToInt32(_protocolBytes, 5);
                return;
            }
            if (_label == TransportProtocollLabel.Event && _actionType == ActionType.KeepAliveSignal)
            {
                // Removes the two header bytes and the checksum byte so the keep-alive parser
                // receives the payload starting at index 0.
                List<byte> tempBytes = new List<byte>(_protocolBytes);
                tempBytes.RemoveRange(0, 3);
                _robotEventObject = KeepAliveEvent.CreateFromByteArray(tempBytes.ToArray());
                return;
            }
            
            byte objectId = _protocolBytes[3];
            _parameterId = _protocolBytes[4];

            int dataSize = 0;
            // Set responses carry no data section, so dimensions, size and data type are not read
            // and keep their previous values.
            if (_isResponse && ActionType == RobotService.Communication.ActionType.Set)
            { }
            else
            {
                _dim_m = _protocolBytes[5];

                _dim_a = _protocolBytes[6];

                dataSize = BitConverter.ToUInt16(_protocolBytes, 7);
                _parameterDataSizeInt = dataSize;

                int dataType = _protocolBytes[9].GetBitRange(4, 4);
                // Enum.Parse accepts the numeric string even for a number that names no
                // DeviceDataType member, yielding an unnamed enum value.
                _dataType = (DeviceDataType)Enum.Parse(typeof(DeviceDataType), dataType.ToString());
                if (_dim_m < 1)
                    ProcessParameterData(dataSize);
                else
                    ProcessMatrixParameterData(dataSize);
            }

            // Falls back to the raw id byte when the device service knows no object for it, so
            // DeviceObjectId is set in either case.
            _deviceObject = _deviceService.GetDeviceObjectForId(objectId);
            if (_deviceObject != null)
            {
                _deviceObjectId = this._deviceObject.ObjectId;
            }
            else
            {
                _deviceObjectId = objectId;
            }
        }

        /// <summary>
        /// Reads _dim_m times _dim_a elements row by row; e.g. 2 rows of 3 Tp_int16 values come
        /// from offsets 10, 12, 14, 16, 18 and 20.
        /// </summary>
        private void ProcessMatrixParameterData(int dataSize)
        {
            RetrieveParameterDataSize();
            int offset = 10;
            int byteOffset = _parameterDataSizeByte;


            _parameterMatrixValues = new object[_dim_m, _dim_a];

            for (int m = 0; m < _dim_m; m++)
            {
                for (int a = 0; a < _dim_a; a++)
                {
                    Object tempValue = 0;
                    // Types without a case here, such as the string types, leave the boxed int 0
                    // in the cell while the offset still advances.
                    switch (_dataType)
                    {
                        case DeviceDataType.Tp_bool:
                            // Any nonzero byte becomes true here, whereas the flat list parser
                            // treats only 1 as true.
                            tempValue = Convert.ToBoolean(_protocolBytes[offset]); break;
                        case DeviceDataType.Tp_int16:
                            tempValue = BitConverter.ToInt16(_protocolBytes, offset); break;
                        case DeviceDataType.Tp_int32:
                            tempValue = BitConverter.ToInt32(_protocolBytes, offset); break;
                        case DeviceDataType.Tp_int8:
                            tempValue = (sbyte)_protocolBytes[offset]; break;
                        case DeviceDataType.Tp_uint16:
                            tempValue = BitConverter.ToUInt16(_protocolBytes, offset); break;
                        case DeviceDataType.Tp_uint32:
                            tempValue = BitConverter.ToUInt32(_protocolBytes, offset); break;
                        case DeviceDataType.Tp_uint8:
                            tempValue = Convert.ToByte(_protocolBytes[offset]); break;
                    }
                    _parameterMatrixValues[m, a] = tempValue;


                    offset += byteOffset;
                }
            }
        }

        /// <summary>
        /// Splits the data section into dataSize / element-size values, dropping any remainder;
        /// e.g. Tp_int32 with size 8 yields two ints from bytes 10 to 13 and 14 to 17.
        /// </summary>
        private void ProcessParameterData(int dataSize)
        {
            RetrieveParameterDataSize();
            int parameterDataSize = _parameterDataSizeByte;
            int byteCount = dataSize;
            int offset = 10;
            _parameterValues = new List<Object>();
            if (_dataType == DeviceDataType.Tp_string || _dataType == DeviceDataType.Tp_ustring
                )
            {
                // With _dim_m of 0, a string takes the whole data section as one element, so it
                // yields a single string.
                if (_dim_m > 0)
                    parameterDataSize = (_dim_a) * _parameterDataSizeByte;
                else
                    parameterDataSize = dataSize;
            }
            // A type that RetrieveParameterDataSize does not handle leaves the element size at 0;
            // this return avoids dividing by zero and leaves an empty list.
            if (parameterDataSize == 0) return;
            for (int i = 0; i < byteCount / parameterDataSize; i++)
            {
                int tempOffset = i * parameterDataSize + offset;
                byte[] tempBytes = new byte[parameterDataSize];
                Array.Copy(_protocolBytes, tempOffset, tempBytes, 0, parameterDataSize);
                if (_dataType == DeviceDataType.Tp_bool)
                {
                    _parameterValues.Add((tempBytes[0] == 1) ? true : false);
                    continue;
                }
                if (_dataType == DeviceDataType.Tp_int8)
                {
                    _parameterValues.Add((sbyte)tempBytes[0]);
                    continue;
                }
                if (_dataType == DeviceDataType.Tp_int16)
                {
                    _parameterValues.Add(BitConverter.ToInt16(tempBytes, 0));
                    continue;
                }
                if (_dataType == DeviceDataType.Tp_int32)
                {
                    _parameterValues.Add(BitConverter.ToInt32(tempBytes, 0));
                    continue;
                }
                if (_dataType == DeviceDataType.Tp_string)
                {
                    String stringData = "";
                    // Each byte becomes one char of the same code, and reading stops at the first
                    // zero byte.
                    for (int i2 = 0; i2 < tempBytes.Length; i2++)
                    {
                        if (tempBytes[i2] == 0)
                            break;
                        stringData = stringData + (char)tempBytes[i2];
                    }
                    _parameterValues.Add(stringData);
                    continue;
                }
                if (_dataType == DeviceDataType.Tp_ustring)
                {
                    String uStringData = "";
                    // Reads two bytes per char in the platform's byte order and keeps zero chars,
                    // as there is no stop at a terminator.
                    for (int i2 = 0; i2 < tempBytes.Length; i2 += 2)
                    {
                        char readChar = BitConverter.ToChar(tempBytes, i2);
                        uStringData = uStringData + (readChar);
                    }
                    _parameterValues.Add(uStringData);
                    continue;
                }
                if (_dataType == DeviceDataType.Tp_uint8)
                {

                    _parameterValues.Add(tempBytes[0]);
                    continue;
                }
                if (_dataType == DeviceDataType.Tp_uint16)
                {
                    _parameterValues.Add(BitConverter.ToUInt16(tempBytes, 0));
                    continue;

                }

                if (_dataType == DeviceDataType.Tp_uint32)
                {
                    _parameterValues.Add(BitConverter.ToUInt32(tempBytes, 0));
                    continue;
                }
            }
        }

        /// <summary>
        /// Byte 0 packs action type and label, byte 1 is the transport number; the casts accept any
        /// bit value, named in the enums or not.
        /// </summary>
        private void ProcessHeader()
        {
            /**
             Bit 0,1,2,3 action type
             Bit 4,5 transport protocoll label
             */
            byte actionTypeAndLabel = _protocolBytes[0];
            byte transportNumber = _protocolBytes[1];

            byte labelbyte = actionTypeAndLabel.GetBitRange(4, 5);
            _label = (TransportProtocollLabel)labelbyte;

            byte actionTypebyte = actionTypeAndLabel.GetBitRange(0, 4);
            _actionType = (ActionType)actionTypebyte;

            _transportNumber = transportNumber;
        }

        private void RetrieveParameterDataSize()
        {
            // Element sizes in bytes; string types count one char here, 1 byte for Tp_string and 2
            // for Tp_ustring. Types not listed keep the previous value.
            switch (_dataType)
            {
                case DeviceDataType.Tp_bool:
                    _parameterDataSizeByte = 1;
                    break;
                case DeviceDataType.Tp_int16:
                    _parameterDataSizeByte = 2;
                    break;
                case DeviceDataType.Tp_int32:
                    _parameterDataSizeByte = 4;
                    break;
                case DeviceDataType.Tp_int8:
                    _parameterDataSizeByte = 1;
                    break;
                case DeviceDataType.Tp_string:
                    _parameterDataSizeByte = 1;
                    break;
                case DeviceDataType.Tp_uint8:
                    _parameterDataSizeByte = 1;
                    break;
                case DeviceDataType.Tp_uint16:
                    _parameterDataSizeByte = 2;
                    break;
                case DeviceDataType.Tp_uint32:
                    _parameterDataSizeByte = 4;
                    break;
                case DeviceDataType.Tp_ustring:
                    _parameterDataSizeByte = 2;
                    break;

                default:
                    break;
            }
        }
    }
}
