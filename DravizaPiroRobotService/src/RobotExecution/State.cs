namespace Draviza.Piro.RobotService.RobotExecution
{
    /// <summary>
    /// The state of a workflow, handler or job: an enumeration as a class, so that workflows can
    /// add states of their own in subclasses (values from 1 in their nested Enum class). The base
    /// values start at 100 so that they never equal a subclass value in one switch.
    /// </summary>
    public class State
    {
        /// <summary>
        /// The values as constants, for case labels. Subclasses derive their own constants class
        /// from it, as C# does not support inheritance of enumerations.
        /// </summary>
        public class Enum
        {
            public const int Idling = 100;
            public const int Executing = 101;
            public const int MovingToTarget = 102;
            public const int Aspirating = 103;
            public const int Dispensing = 104;
            public const int Mixing = 105;
            public const int CleaningTip = 106;
            public const int Dipping = 107;
            public const int Pausing = 108;
            public const int PausingInHomePosition = 109;
            public const int Stopping = 110;
            public const int ProcessingError = 111;
            public const int Finished = 112;
            public const int RecreatingTransportListBasedOnRemainingVolume = 113;
        }

        public static readonly State Idling = new State(Enum.Idling, "Idling");
        public static readonly State Executing = new State(Enum.Executing, "Executing");
        public static readonly State MovingToTarget = new State(Enum.MovingToTarget, "MovingToTarget");
        public static readonly State Aspirating = new State(Enum.Aspirating, "Aspirating");
        public static readonly State Dispensing = new State(Enum.Dispensing, "Dispensing");
        public static readonly State Mixing = new State(Enum.Mixing, "Mixing");
        public static readonly State CleaningTip = new State(Enum.CleaningTip, "CleaningTip");
        public static readonly State Dipping = new State(Enum.Dipping, "Dipping");
        public static readonly State Pausing = new State(Enum.Pausing, "Pausing");
        public static readonly State PausingInHomePosition = new State(Enum.PausingInHomePosition, "PausingInHomePosition");
        public static readonly State Stopping = new State(Enum.Stopping, "Stopping");
        public static readonly State ProcessingError = new State(Enum.ProcessingError, "ProcessingError");
        public static readonly State Finished = new State(Enum.Finished, "Finished");
        public static readonly State RecreatingTransportListBasedOnRemainingVolume =
            new State(Enum.RecreatingTransportListBasedOnRemainingVolume, "RecreatingTransportListBasedOnRemainingVolume");

        protected State(int value, string name)
        {
            Value = value;
            Name = name;
        }

        public int Value { get; private set; }

        public string Name { get; private set; }

        public static explicit operator int(State state)
        {
            return state.Value;
        }

        public static bool operator ==(State left, State right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(State left, State right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            var state = obj as State;
            return state != null && state.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
