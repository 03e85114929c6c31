// Stand-in for Beckhoff's TwinCAT.Ads library (not served here): the ADS client, talking to the
// stand-in device in this process (AdsDevice). The net id "" (local) reaches the device; any other
// finds no target. Events are raised on the thread that created the client, from its message loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TwinCAT.Ads
{
    public class TcAdsClient : IDisposable
    {
        private class Notification
        {
            public long IndexGroup, IndexOffset;
            public AdsStream Stream;
            public int Offset, Length, CycleTime;
            public AdsTransMode TransMode;
            public object UserData;
            public byte[] LastData;
            public DateTime LastSent;
        }

        /// <summary>Last handle given out; notification and variable handles count on from it.</summary>
        private static int lastHandle;

        private string netId = "";
        private int port;
        private bool connected;
        private AdsState lastState;
        private bool systemRunning;
        private readonly Timer timer = new Timer();
        private readonly Dictionary<int, Notification> notifications = new Dictionary<int, Notification>();
        private readonly Dictionary<int, ITcAdsSymbol> variableHandles = new Dictionary<int, ITcAdsSymbol>();

        public event AdsNotificationEventHandler AdsNotification;
        public event AdsStateChangedEventHandler AdsStateChanged;
#pragma warning disable 67 // the stand-in's symbol table never changes on its own
        public event EventHandler AdsSymbolVersionChanged;
#pragma warning restore 67
        public event AmsRouterNotificationEventHandler AmsRouterNotification;

        public TcAdsClient()
        {
            timer.Interval = 20;
            timer.Tick += new EventHandler(timer_Tick);
        }

        public int Timeout { get; set; }

        public bool IsLocal
        {
            get { return netId == ""; }
        }

        public bool IsConnected
        {
            get { return connected; }
        }

        public AmsRouterState RouterState
        {
            get { return AmsRouterState.Start; }
        }

        public void Connect(string netId, int port)
        {
            this.netId = netId ?? "";
            this.port = port;
            connected = true;
            StateInfo state;
            TryReadState(out state);
            lastState = state.AdsState;
            systemRunning = AdsDevice.SystemState == AdsState.Run;
            timer.Enabled = true;
        }

        public void Dispose()
        {
            timer.Dispose();
            notifications.Clear();
            connected = false;
        }

        #region State
        /// <summary>
        /// The system service answers while the client is connected to the local device; the PLC
        /// runtime only while the system runs.
        /// </summary>
        private AdsErrorCode Target()
        {
            if (!connected || netId != "")
                return AdsErrorCode.TargetMachineNotFound;
            if (port == AdsDevice.SystemPort || (port == AdsDevice.PlcPort && AdsDevice.SystemState == AdsState.Run))
                return AdsErrorCode.NoError;
            return AdsErrorCode.TargetPortNotFound;
        }

        private void Check()
        {
            AdsErrorCode code = Target();
            if (code != AdsErrorCode.NoError)
                throw new AdsErrorException("No ADS target at " + netId + ":" + port + ".", code);
        }

        public AdsErrorCode TryReadState(out StateInfo state)
        {
            AdsErrorCode code = Target();
            state = new StateInfo();
            if (code != AdsErrorCode.NoError)
                state.AdsState = AdsState.Invalid;
            else
                state.AdsState = port == AdsDevice.SystemPort ? AdsDevice.SystemState : AdsDevice.PlcState;
            return code;
        }

        public StateInfo ReadState()
        {
            Check();
            StateInfo state;
            TryReadState(out state);
            return state;
        }

        public DeviceInfo ReadDeviceInfo()
        {
            Check();
            return new DeviceInfo { Name = "TwinCAT stand-in", Version = new AdsVersion { Version = 2, Revision = 11, Build = 2300 } };
        }
        #endregion

        #region Symbols
        public TcAdsSymbolInfoLoader CreateSymbolInfoLoader()
        {
            Check();
            return new TcAdsSymbolInfoLoader();
        }

        /// <summary>The symbol of that name, or null.</summary>
        public ITcAdsSymbol ReadSymbolInfo(string name)
        {
            return CreateSymbolInfoLoader().FindSymbol(name);
        }

        private ITcAdsSymbol FindSymbol(string name)
        {
            ITcAdsSymbol symbol = ReadSymbolInfo(name);
            if (symbol == null)
                throw new AdsErrorException("Symbol not found: " + name, AdsErrorCode.DeviceSymbolNotFound);
            return symbol;
        }

        public object ReadSymbol(ITcAdsSymbol symbol)
        {
            return AdsDevice.Decode(symbol, Read(symbol.IndexGroup, symbol.IndexOffset, symbol.Size));
        }

        public object ReadSymbol(string name, Type type, bool reloadSymbolInfo)
        {
            ITcAdsSymbol symbol = FindSymbol(name);
            return AdsDevice.Decode(Read(symbol.IndexGroup, symbol.IndexOffset, symbol.Size), type, type.IsArray ? AdsDevice.SizeOf(type.GetElementType()) : 0);
        }

        /// <summary>
        /// Writes a value converted to the symbol's type, an array element by element, or the
        /// bytes of a stream as they are.
        /// </summary>
        public void WriteSymbol(ITcAdsSymbol symbol, object value)
        {
            if (value is AdsStream)
                value = ((AdsStream)value).ToArray();
            byte[] data = new byte[symbol.Size];
            AdsDevice.Encode(value is Array ? value : Convert.ChangeType(value, AdsDevice.SymbolType(symbol)), data, 0, data.Length);
            Write(symbol.IndexGroup, symbol.IndexOffset, data);
        }

        public void WriteSymbol(string name, object value, bool reloadSymbolInfo)
        {
            WriteSymbol(FindSymbol(name), value);
        }

        public int CreateVariableHandle(string name)
        {
            ITcAdsSymbol symbol = FindSymbol(name);
            variableHandles.Add(++lastHandle, symbol);
            return lastHandle;
        }

        public void DeleteVariableHandle(int handle)
        {
            if (!variableHandles.Remove(handle))
                throw new AdsErrorException("Variable handle not valid.", AdsErrorCode.DeviceSymbolNotFound);
        }
        #endregion

        #region Read and write by index group and offset
        private byte[] Read(long indexGroup, long indexOffset, int length)
        {
            Check();
            return AdsDevice.Read(indexGroup, indexOffset, length);
        }

        private void Write(long indexGroup, long indexOffset, byte[] data)
        {
            Check();
            AdsDevice.Write(indexGroup, indexOffset, data);
        }

        /// <summary>Fills the stream's buffer from its start and leaves Position at 0.</summary>
        public int Read(long indexGroup, long indexOffset, AdsStream dataStream)
        {
            return Read(indexGroup, indexOffset, dataStream, 0, (int)dataStream.Length);
        }

        public int Read(long indexGroup, long indexOffset, AdsStream dataStream, int offset, int length)
        {
            byte[] data = Read(indexGroup, indexOffset, length);
            Array.Copy(data, 0, dataStream.GetBuffer(), offset, length);
            dataStream.Position = 0;
            return length;
        }

        public void Write(long indexGroup, long indexOffset, AdsStream dataStream)
        {
            Write(indexGroup, indexOffset, dataStream.ToArray());
        }

        public void Write(int variableHandle, AdsStream dataStream)
        {
            ITcAdsSymbol symbol;
            if (!variableHandles.TryGetValue(variableHandle, out symbol))
                throw new AdsErrorException("Variable handle not valid.", AdsErrorCode.DeviceSymbolNotFound);
            Write(symbol.IndexGroup, symbol.IndexOffset, dataStream);
        }

        public object ReadAny(long indexGroup, long indexOffset, Type type)
        {
            return ReadAny(indexGroup, indexOffset, type, null);
        }

        /// <summary>
        /// Reads a primitive, a string of length args[0], or a one-dimensional array of args[0]
        /// elements (strings of length args[1]).
        /// </summary>
        public object ReadAny(long indexGroup, long indexOffset, Type type, int[] args)
        {
            Type element = type.IsArray ? type.GetElementType() : type;
            int length = element == typeof(string) ? args[type.IsArray ? 1 : 0] + 1 : AdsDevice.SizeOf(element);
            int count = type.IsArray ? args[0] : 1;
            return AdsDevice.Decode(Read(indexGroup, indexOffset, count * length), type, length);
        }

        public void WriteAny(long indexGroup, long indexOffset, object value)
        {
            WriteAny(indexGroup, indexOffset, value, null);
        }

        /// <summary>Writes a value as ReadAny reads it; args give a string's length.</summary>
        public void WriteAny(long indexGroup, long indexOffset, object value, int[] args)
        {
            Array array = value as Array;
            Type element = array != null ? value.GetType().GetElementType() : value.GetType();
            int length = element == typeof(string) ? args[array != null ? 1 : 0] + 1 : AdsDevice.SizeOf(element);
            byte[] data = new byte[length * (array != null ? array.Length : 1)];
            AdsDevice.Encode(value, data, 0, data.Length);
            Write(indexGroup, indexOffset, data);
        }
        #endregion

        #region Notifications
        /// <summary>
        /// Watches length bytes at the index group and offset; their value is copied into the
        /// stream at offset when the notification is raised, so the stream must hold them.
        /// </summary>
        public int AddDeviceNotification(long indexGroup, long indexOffset, AdsStream dataStream, int offset, int length, AdsTransMode transMode, int cycleTime, int maxDelay, object userData)
        {
            if (offset + length > dataStream.Length)
                throw new ArgumentOutOfRangeException("length", "The stream cannot hold " + length + " bytes at offset " + offset + ".");
            Read(indexGroup, indexOffset, length);
            notifications.Add(++lastHandle, new Notification { IndexGroup = indexGroup, IndexOffset = indexOffset, Stream = dataStream, Offset = offset, Length = length, TransMode = transMode, CycleTime = cycleTime, UserData = userData });
            return lastHandle;
        }

        public void DeleteDeviceNotification(int notificationHandle)
        {
            if (!notifications.Remove(notificationHandle))
                throw new AdsErrorException("Notification handle not valid.", AdsErrorCode.DeviceNotifyHandleInvalid);
        }

        /// <summary>
        /// For the local net id, raises AmsRouterNotification as the local router does: Stop when the
        /// system leaves Run, Start when it is back in Run. Then raises AdsStateChanged when the
        /// target's state changed, then each notification that is due: the first time, on a change
        /// of its bytes (OnChange) or after its cycle time (Cyclic).
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            bool running = AdsDevice.SystemState == AdsState.Run;
            if (IsLocal && running != systemRunning)
            {
                systemRunning = running;
                if (AmsRouterNotification != null)
                    AmsRouterNotification(this, new AmsRouterNotificationEventArgs(running ? AmsRouterState.Start : AmsRouterState.Stop));
            }
            StateInfo state;
            TryReadState(out state);
            if (state.AdsState != lastState)
            {
                lastState = state.AdsState;
                if (AdsStateChanged != null)
                    AdsStateChanged(this, new AdsStateChangedEventArgs(state));
            }
            if (Target() != AdsErrorCode.NoError)
                return;
            foreach (KeyValuePair<int, Notification> pair in new List<KeyValuePair<int, Notification>>(notifications))
            {
                Notification n = pair.Value;
                if (!notifications.ContainsKey(pair.Key))
                    continue;
                byte[] data = AdsDevice.Read(n.IndexGroup, n.IndexOffset, n.Length);
                bool due = n.LastData == null || (n.TransMode == AdsTransMode.Cyclic
                    ? (DateTime.Now - n.LastSent).TotalMilliseconds >= n.CycleTime
                    : !((IStructuralEquatable)data).Equals(n.LastData, StructuralComparisons.StructuralEqualityComparer));
                if (!due)
                    continue;
                n.LastData = data;
                n.LastSent = DateTime.Now;
                Array.Copy(data, 0, n.Stream.GetBuffer(), n.Offset, data.Length);
                if (AdsNotification != null)
                    AdsNotification(this, new AdsNotificationEventArgs(pair.Key, n.UserData, n.Stream, n.Offset));
            }
        }
        #endregion
    }
}
