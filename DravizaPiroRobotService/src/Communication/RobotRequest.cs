using System.Collections.Generic;
using Draviza.Piro.RobotService.DeviceObjects;

namespace Draviza.Piro.RobotService.Communication
{
    /// <summary>
    /// A message to or from the device, as TransportProtocolMarshaller writes it and
    /// TransportProtocolUnmarshaller reads it.
    /// </summary>
    public class RobotRequest
    {
        private List<object> _parameterValues = new List<object>();

        public ActionType ActionType { get; set; }

        public TransportProtocollLabel Label { get; set; }

        public byte TransportNumber { get; set; }

        public DeviceObject RequestObject { get; set; }

        public int DeviceObjectId { get; set; }

        public int ParameterId { get; set; }

        public DeviceDataType DeviceDataType { get; set; }

        public RobotEventBase RobotEventObject { get; set; }

        public IList<object> ParameterValues { get { return _parameterValues; } }

        public void SetParameterValue(object value)
        {
            _parameterValues = new List<object> { value };
        }

        public void SetParameterValueList(IEnumerable<object> values)
        {
            _parameterValues = new List<object>(values);
        }
    }

    /// <summary>
    /// The answer of the device (or its event); ErrorCode is set for a NACK or an error event.
    /// </summary>
    public class RobotResponse : RobotRequest
    {
        public int ErrorCode { get; set; }

        public object[,] MatrixParameters { get; set; }

        public DeviceObject ResponseObject
        {
            get { return RequestObject; }
            set { RequestObject = value; }
        }

        public int ParameterDataSize { get; set; }
    }
}
