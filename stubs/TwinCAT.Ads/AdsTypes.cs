// Stand-in for Beckhoff's TwinCAT.Ads library (not served here): the enums, values, events and
// exceptions that the library in src/ uses, written from its calls.
using System;
using System.IO;

namespace TwinCAT.Ads
{
    /// <summary>
    /// Only part of the library's states are here. Config and Suspend get other numbers than in the
    /// library.
    /// </summary>
    public enum AdsState { Invalid, Idle, Reset, Init, Start, Run, Stop, Config, Suspend }

    public enum AdsTransMode { Cyclic, OnChange }

    public enum AmsRouterState { Start, Stop, Removed }

    /// <summary>
    /// Numbered 0 upward here, while the library gives these members the ADS type numbers
    /// (ADST_INT16 is 2, ADST_BIT 33). Numeric values do not match.
    /// </summary>
    public enum AdsDatatypeId
    {
        ADST_BIT, ADST_INT8, ADST_INT16, ADST_INT32, ADST_INT64, ADST_UINT8, ADST_UINT16, ADST_UINT32,
        ADST_UINT64, ADST_REAL32, ADST_REAL64, ADST_STRING, ADST_BIGTYPE
    }

    /// <summary>
    /// Beyond NoError, these codes are numbered 1 upward here, while in the library each member
    /// carries its ADS error number.
    /// </summary>
    public enum AdsErrorCode
    {
        NoError, ClientSyncTimeOut, PortDisabled, TargetMachineNotFound, TargetPortNotFound,
        DeviceInvalidGroup, DeviceInvalidOffset, DeviceSymbolNotFound, DeviceNotifyHandleInvalid
    }

    public class AdsErrorException : Exception
    {
        public AdsErrorException(string message, AdsErrorCode errorCode)
            : base(message + " (" + errorCode + ")")
        {
            ErrorCode = errorCode;
        }

        public AdsErrorCode ErrorCode { get; private set; }
    }

    public class AdsDatatypeNotSupportedException : Exception
    {
        public AdsDatatypeNotSupportedException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// A memory stream of fixed length whose buffer the client fills and reads.
    /// </summary>
    public class AdsStream : MemoryStream
    {
        public AdsStream(int length)
            : base(new byte[length], 0, length, true, true)
        { }
    }

    public struct StateInfo
    {
        public AdsState AdsState { get; set; }
    }

    public struct AdsVersion
    {
        public int Version { get; set; }
        public int Revision { get; set; }
        public int Build { get; set; }
    }

    public struct DeviceInfo
    {
        public string Name { get; set; }
        public AdsVersion Version { get; set; }
    }

    public delegate void AdsNotificationEventHandler(object sender, AdsNotificationEventArgs e);
    public delegate void AdsStateChangedEventHandler(object sender, AdsStateChangedEventArgs e);
    public delegate void AmsRouterNotificationEventHandler(object sender, AmsRouterNotificationEventArgs e);

    public class AdsNotificationEventArgs : EventArgs
    {
        public AdsNotificationEventArgs(int notificationHandle, object userData, AdsStream dataStream, int offset)
        {
            NotificationHandle = notificationHandle;
            UserData = userData;
            DataStream = dataStream;
            Offset = offset;
        }

        public int NotificationHandle { get; private set; }
        public object UserData { get; private set; }
        public AdsStream DataStream { get; private set; }
        public int Offset { get; private set; }
    }

    public class AdsStateChangedEventArgs : EventArgs
    {
        public AdsStateChangedEventArgs(StateInfo state)
        {
            State = state;
        }

        public StateInfo State { get; private set; }
    }

    public class AmsRouterNotificationEventArgs : EventArgs
    {
        public AmsRouterNotificationEventArgs(AmsRouterState state)
        {
            State = state;
        }

        public AmsRouterState State { get; private set; }
    }
}
