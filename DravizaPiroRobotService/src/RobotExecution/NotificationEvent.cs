/*
 * Defines the fixed events as static instances whose identity is their integer Value. Equality,
 * hashing and the == and != operators all compare Value alone, so two instances are equal when
 * their values match, even if their types or names differ. The explicit int conversion lets code
 * switch on (int)event against the constants in Enum, and ToString returns the stored name.
 */
namespace Draviza.Piro.RobotService.RobotExecution
{
    /// <summary>
    /// An event that the handler, the workflows and the jobs send each other: an enumeration as a
    /// class, so that workflows can add events of their own in subclasses (values from 1 in their
    /// nested Enum class). The base values start at 100 so that they never equal a subclass value
    /// in one switch.
    /// </summary>
    public class NotificationEvent
    {
        /// <summary>
        /// The values as constants, for case labels. Subclasses derive their own constants class
        /// from it, as C# does not support inheritance of enumerations.
        /// </summary>
        public class Enum
        {
            /// <summary>
            /// The base values run without gaps from 100 to 124. Each must stay unique, because two
            /// events with the same value compare as equal.
            /// </summary>
            public const int IsStart = 100;
            public const int IsExecute = 101;
            public const int IsVirtualMode = 102;
            public const int IsExecuted = 103;
            public const int IsFinished = 104;
            public const int IsPause = 105;
            public const int IsResume = 106;
            public const int IsStop = 107;
            public const int IsStopped = 108;
            public const int IsError = 109;
            public const int IsDispose = 110;
            public const int IsCancel = 111;
            public const int IsExecutionBroken = 112;
            public const int IsMoveToTarget = 113;
            public const int IsExecuteOnlyMix = 114;
            public const int IsClean = 115;
            public const int IsCleanTip = 116;
            public const int IsDip = 117;
            public const int IsAspiration = 118;
            public const int IsDispensation = 119;
            public const int IsSourceWellEmpty = 120;
            public const int IsResumeUvProgram = 121;
            public const int IsDispenseAllAndParkOnHoodOpen = 122;
            public const int IsRecreateTransportListBasedOnRemainingVolume = 123;
            public const int IsTransportFinishedForRunTimeEvaluation = 124;
        }

        /// <summary>
        /// Each static instance pairs a constant with a name string. That string is what ToString
        /// returns, and only writing it the same way ties it to the field name.
        /// </summary>
        public static readonly NotificationEvent IsStart = new NotificationEvent(Enum.IsStart, "IsStart");
        public static readonly NotificationEvent IsExecute = new NotificationEvent(Enum.IsExecute, "IsExecute");
        public static readonly NotificationEvent IsVirtualMode = new NotificationEvent(Enum.IsVirtualMode, "IsVirtualMode");
        public static readonly NotificationEvent IsExecuted = new NotificationEvent(Enum.IsExecuted, "IsExecuted");
        public static readonly NotificationEvent IsFinished = new NotificationEvent(Enum.IsFinished, "IsFinished");
        public static readonly NotificationEvent IsPause = new NotificationEvent(Enum.IsPause, "IsPause");
        public static readonly NotificationEvent IsResume = new NotificationEvent(Enum.IsResume, "IsResume");
        public static readonly NotificationEvent IsStop = new NotificationEvent(Enum.IsStop, "IsStop");
        public static readonly NotificationEvent IsStopped = new NotificationEvent(Enum.IsStopped, "IsStopped");
        public static readonly NotificationEvent IsError = new NotificationEvent(Enum.IsError, "IsError");
        public static readonly NotificationEvent IsDispose = new NotificationEvent(Enum.IsDispose, "IsDispose");
        public static readonly NotificationEvent IsCancel = new NotificationEvent(Enum.IsCancel, "IsCancel");
        public static readonly NotificationEvent IsExecutionBroken = new NotificationEvent(Enum.IsExecutionBroken, "IsExecutionBroken");
        public static readonly NotificationEvent IsMoveToTarget = new NotificationEvent(Enum.IsMoveToTarget, "IsMoveToTarget");
        public static readonly NotificationEvent IsExecuteOnlyMix = new NotificationEvent(Enum.IsExecuteOnlyMix, "IsExecuteOnlyMix");
        public static readonly NotificationEvent IsClean = new NotificationEvent(Enum.IsClean, "IsClean");
        public static readonly NotificationEvent IsCleanTip = new NotificationEvent(Enum.IsCleanTip, "IsCleanTip");
        public static readonly NotificationEvent IsDip = new NotificationEvent(Enum.IsDip, "IsDip");
        public static readonly NotificationEvent IsAspiration = new NotificationEvent(Enum.IsAspiration, "IsAspiration");
        public static readonly NotificationEvent IsDispensation = new NotificationEvent(Enum.IsDispensation, "IsDispensation");
        public static readonly NotificationEvent IsSourceWellEmpty = new NotificationEvent(Enum.IsSourceWellEmpty, "IsSourceWellEmpty");
        public static readonly NotificationEvent IsResumeUvProgram = new NotificationEvent(Enum.IsResumeUvProgram, "IsResumeUvProgram");
        public static readonly NotificationEvent IsDispenseAllAndParkOnHoodOpen = new NotificationEvent(Enum.IsDispenseAllAndParkOnHoodOpen, "IsDispenseAllAndParkOnHoodOpen");
        public static readonly NotificationEvent IsRecreateTransportListBasedOnRemainingVolume =
            new NotificationEvent(Enum.IsRecreateTransportListBasedOnRemainingVolume, "IsRecreateTransportListBasedOnRemainingVolume");
        public static readonly NotificationEvent IsTransportFinishedForRunTimeEvaluation =
            new NotificationEvent(Enum.IsTransportFinishedForRunTimeEvaluation, "IsTransportFinishedForRunTimeEvaluation");

        /// <summary>
        /// Protected, so events can only be created by this class and its subclasses.
        /// </summary>
        protected NotificationEvent(int value, string name)
        {
            Value = value;
            Name = name;
        }

        public int Value { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Explicit, so an event never becomes an int silently. It makes switch ((int)e) with case
        /// labels taken from Enum possible.
        /// </summary>
        public static explicit operator int(NotificationEvent notificationEvent)
        {
            return notificationEvent.Value;
        }

        /// <summary>
        /// Calls the static object.Equals: two nulls are equal and one null is not; otherwise the
        /// instance Equals below decides. This does not call == again, so there is no recursion.
        /// </summary>
        public static bool operator ==(NotificationEvent left, NotificationEvent right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(NotificationEvent left, NotificationEvent right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Compares Value only, so a subclass event with value 101 equals IsExecute whatever its
        /// Name or type.
        /// </summary>
        public override bool Equals(object obj)
        {
            var notificationEvent = obj as NotificationEvent;
            return notificationEvent != null && notificationEvent.Value == Value;
        }

        /// <summary>
        /// Returns Value so that events that are equal under Equals share a hash code; for example,
        /// IsExecute hashes to 101.
        /// </summary>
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
