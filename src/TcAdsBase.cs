/*
 * Keeps an ADS client open to the system service port of the target named by the net id, follows
 * that system's state and reports each change. The constructor builds a Windows Forms timer and
 * calls Connect. Connect creates the client once, hooks router notifications and reads the state
 * through GetAdsState. GetAdsState enables the timer, whose ticks keep polling and reconnect when
 * the state is Invalid. Every stored state update goes through SetAdsState, which raises the
 * change event only when the state differs. Failures in Connect and Disconnect, and ADS errors in
 * GetAdsState, go to the Error event instead of being thrown.
 */
using System;
using System.Windows.Forms;
using TwinCAT.Ads;

namespace Privalix.Forms
{
    public class TcAdsBase : IDisposable
    {
        public TcAdsBase()
            : this("")
        { }

        /// <summary>
        /// Connect runs here, before any derived constructor body. Subscribers added later
        /// therefore learn the state through the immediate call in the event's add accessor, not
        /// through a change notification.
        /// </summary>
        public TcAdsBase(string netId)
        {
            ClientNetId = netId;            
            // The timer stays disabled until GetAdsState enables it. Its interval starts at 3000
            // ms, and GetAdsState stretches it on client timeouts.
            timerRemoteControl = new Timer();
            timerRemoteControl.Tick += new EventHandler(timerRemoteControl_Tick);
            timerRemoteControl.Interval = TimerRemoteControlInterval;
            Connect();
        }
        
        #region TC SYSTEM STATE
        /// <summary>
        /// Adding a handler invokes it at once with the current state, so a subscriber does not
        /// wait for the next change to get in sync.
        /// </summary>
        public event TcAdsStateChangedEventHandler TcAdsSystemStateChanged
        {
            add
            {
                tcAdsSystemStateChanged += value;
                value(AdsSystemState); // Call handler method immediately
            }
            remove
            {
                tcAdsSystemStateChanged -= value;
            }
        }
        #endregion

        #region TC Event Handlers
        private event TcAdsStateChangedEventHandler tcAdsSystemStateChanged;
        public event TcErrorEventHandler Error;
        #endregion

        #region PUBLIC
        /// <summary>
        /// The client is disposed and rebuilt only when the net id has changed since it was
        /// created. With the same net id the existing client is kept, and Connect only re-reads the
        /// state and re-enables the timer. Either way the state first drops to Stop, so subscribers
        /// see Stop followed by any different fresh state.
        /// </summary>
        public virtual void Reconnect()
        {
            Disconnect((systemNetId != clientNetId));
            Connect();
        }
        /// <summary>
        /// Unlike ReadDeviceInfoString, exceptions from the client reach the caller here.
        /// </summary>
        public DeviceInfo ReadDeviceInfo()
        {
            return adsSystemClient.ReadDeviceInfo();
        }
        /// <summary>
        /// For example, name PLC, version 3, revision 1 and build 4024 give "PLC V3.1 (Build
        /// 4024)". Any exception yields an empty string.
        /// </summary>
        public string ReadDeviceInfoString()
        {
            string systemInfoString = "";
            try
            {
                DeviceInfo systemInfo = adsSystemClient.ReadDeviceInfo();
                systemInfoString = systemInfo.Name + " V" + systemInfo.Version.Version.ToString() + "." + systemInfo.Version.Revision + " (Build " + systemInfo.Version.Build + ")";
            }
            catch { }
            return systemInfoString;
        }

        public AdsState AdsSystemState
        {
            get { return adsState; }
        }

        public TcAdsClient TcAdsSystemClient
        {
            get { return adsSystemClient; }
        }

        /// <summary>
        /// Only stores the values; nothing reconnects until Reconnect is called. The system client
        /// always connects to SystemPortNr, so the port only matters to the check in the timer
        /// tick.
        /// </summary>
        public void ClientPort(Int32 portNr, string netId)
        {
            ClientPortNr = portNr;
            ClientNetId = netId;
        }

        public Int32 ClientPortNr
        {
            get { return clientPortNr; }
            set
            {
                clientPortNr = value;
            }
        }
        public string ClientNetId
        {
            get { return clientNetId; }
            set
            {
                clientNetId = value;
            }
        }
        public string SystemVersionString()
        {
            return systemVersionString;
        }

        /// <summary>
        /// Indicates if the TcSystemClient is connected to the local or a remote system located Router.
        /// </summary>
        /// <returns>True if connected to a local router.</returns>
        public bool IsLocal()
        {
            return adsSystemClient.IsLocal;
        }

        /// <summary>
        /// A local client is judged by its IsConnected flag. A remote one counts as connected only
        /// while a state read reports Run or Config. The return code of TryReadState is ignored,
        /// and any exception counts as not connected.
        /// </summary>
        public bool IsConnected()
        {
            if (adsSystemClient.IsLocal)
                return adsSystemClient.IsConnected;
            try
            {
                StateInfo state;
                adsSystemClient.TryReadState(out state);
                if ((state.AdsState == AdsState.Run) || (state.AdsState == AdsState.Config))
                    return true;
                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// Current state information of the ADS Router.
        /// </summary>
        public AmsRouterState RouterState()
        {
            return adsSystemClient.RouterState;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The disposed flag makes repeat calls no-ops. Disconnect(true) stops the timer, reports
        /// Stop to subscribers and disposes the client.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;
            Disconnect(true);
        }
        #endregion

        #region (PRIVATE) - timerRemoteControl
        private Timer timerRemoteControl;

        /// <summary>
        /// Polling is skipped while the net id is empty or the port is 0, unless the state is
        /// already Stop. For example, an empty net id with state Run returns at once, while the
        /// same setup in Stop still polls, so a return to Run or Config is picked up.
        /// </summary>
        private void timerRemoteControl_Tick(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(clientNetId) || (clientPortNr == 0))
                if (AdsSystemState != AdsState.Stop)
                    return;
            try
            {
                StateInfo state;
                adsSystemClient.TryReadState(out state);
                // Run, Stop and Config are mirrored. Invalid is reported as Stop and forces a full
                // Reconnect. The listed transitional states, and any value not listed, leave the
                // stored state unchanged. Exceptions are swallowed, so a failed read does not stop
                // the timer.
                switch (state.AdsState)
                {
                    case AdsState.Run:
                        SetAdsState(AdsState.Run);
                        break;
                    case AdsState.Stop:
                        SetAdsState(AdsState.Stop);
                        break;
                    case AdsState.Config:
                        SetAdsState(AdsState.Config);
                        break;
                    case AdsState.Invalid:
                        SetAdsState(AdsState.Stop);
                        Reconnect();
                        break;
                    case AdsState.Idle:
                        break;
                    case AdsState.Reset:
                        break;
                    case AdsState.Init:
                        break;
                    case AdsState.Start:
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true for Run and Config, and stores the device info string on Run. Start and
        /// Stop are mirrored, and every other state is reported as Stop.
        /// </summary>
        private bool GetAdsState()
        {
            bool running = false;
            try
            {
                StateInfo state;
                AdsErrorCode errorCode = adsSystemClient.TryReadState(out state);
                switch (state.AdsState)
                {
                    case AdsState.Run:
                        systemVersionString = ReadDeviceInfoString();
                        SetAdsState(AdsState.Run);
                        running = true;
                        break;
                    case AdsState.Start:
                        SetAdsState(AdsState.Start);
                        break;
                    case AdsState.Stop:
                        SetAdsState(AdsState.Stop);
                        break;
                    case AdsState.Config:
                        SetAdsState(AdsState.Config);
                        running = true;
                        break;
                    default:
                        SetAdsState(AdsState.Stop);
                        break;
                }
                // Each client sync timeout adds 3000 ms to the interval, up to 20000: 3000, 6000,
                // and so on to 18000, then 21000 is clamped to 20000. Any other result, success
                // included, resets the interval to 3000.
                if (errorCode == AdsErrorCode.ClientSyncTimeOut) //Exception by Client
                {
                    timerRemoteControl.Interval += TimerRemoteControlInterval;
                    if (timerRemoteControl.Interval >= TimerRemoteTimeoutMax)
                        timerRemoteControl.Interval = TimerRemoteTimeoutMax;
                }
                else
                { timerRemoteControl.Interval = TimerRemoteControlInterval; }
            }
            catch (AdsErrorException ex)
            { FireError(this, ex); }
            // Also reached after an ADS error, so polling resumes after each Connect or router
            // Start.
            timerRemoteControl.Enabled = true;
            return running;
        }
        private const Int32 TimerRemoteTimeoutMax = 20000;
        private const Int32 TimerRemoteControlInterval = 3000;
        #endregion
        #region (PRIVATE)
        private bool disposed = false;
        private bool systemIsRunning = false;
        private Int32 clientPortNr = 0;
        private string clientNetId = "";
        /// <summary>
        /// Net id the current client was connected with. Reconnect compares it with clientNetId to
        /// decide whether to rebuild the client.
        /// </summary>
        private string systemNetId = "";
        /// <summary>
        /// SetAdsState is never given Suspend by this class, so its first call always counts as a
        /// change and raises the event.
        /// </summary>
        private AdsState adsState = AdsState.Suspend;
        private string systemVersionString = "";
        #endregion

        public bool SystemIsRunning { get { return systemIsRunning; } }
        public Int32 SystemPortNr { get { return 10000; } }//TwinCAT System Service

        #region (HANDLE TC SYSTEM)
        /// <summary>
        /// A router Start triggers a full re-read through GetAdsState, which also re-enables the
        /// timer. Stop and Removed only mark the system stopped and leave the timer as it is.
        /// </summary>
        private void TcSystemClient_AmsRouterNotification(object sender, AmsRouterNotificationEventArgs e)
        {
            switch (e.State)
            {
                case AmsRouterState.Start:
                    GetAdsState();
                    break;
                case AmsRouterState.Stop:
                    SetAdsState(AdsState.Stop);
                    break;
                case AmsRouterState.Removed:
                    //TC System Service removed
                    SetAdsState(AdsState.Stop);
                    break;
            }
        }
        private TcAdsClient adsSystemClient;
        #endregion
        #region (HANDLE TC)
        /// <summary>
        /// The client is created only when none exists. It connects to SystemPortNr on systemNetId,
        /// and its 500 ms timeout is set after connecting. The router handler is attached only to a
        /// new client, so reusing the client does not add it twice.
        /// </summary>
        private void Connect()
        {
            try
            {
                if (adsSystemClient == null)
                {
                    adsSystemClient = new TcAdsClient();
                    systemNetId = clientNetId;
                    adsSystemClient.Connect(systemNetId, SystemPortNr);
                    adsSystemClient.Timeout = 500;
                    adsSystemClient.AmsRouterNotification += new AmsRouterNotificationEventHandler(TcSystemClient_AmsRouterNotification);
                }
                GetAdsState();
            }
            catch (Exception ex)
            { FireError(this, "Error connecting to TwinCAT system port (10000)! ", ex); }
        }
        /// <summary>
        /// Passing false keeps the client and its router subscription alive, while still stopping
        /// polling and reporting Stop.
        /// </summary>
        private void Disconnect(bool disconnectAdsClient)
        {
            try
            {
                timerRemoteControl.Enabled = false;
                SetAdsState(AdsState.Stop);
                if (adsSystemClient != null)
                {
                    if (disconnectAdsClient)
                    {
                        adsSystemClient.Dispose();
                        adsSystemClient = null;
                    }
                }
            }
            catch (Exception ex)
            { FireError(this, "Error disconnecting from TwinCAT system port (10000)! ", ex); }
        }
        /// <summary>
        /// Start, Run and Config count as running. The event fires, and true is returned, only when
        /// the state differs: Run followed by Run returns false and raises nothing.
        /// </summary>
        private bool SetAdsState(AdsState state)
        {
            if (adsState != state)
            {
                adsState = state;

                if ((adsState == AdsState.Start) || (adsState == AdsState.Run) || (adsState == AdsState.Config))
                    systemIsRunning = true;
                else
                    systemIsRunning = false;

                if (tcAdsSystemStateChanged != null)
                    tcAdsSystemStateChanged(state);
                return true;
            }
            return false;
        }
        #endregion

        #region (ERROR HANDLING)
        public void FireError(string msg)
        {
            if (Error != null)
                Error(this, msg, null);
        }
        public void FireError(object sender, string msg)
        {
            if (Error != null)
                Error(sender, msg, null);
        }
        public void FireError(object sender, Exception ex)
        {
            if (Error != null)
                Error(sender, ex.Message, ex);
        }
        public void FireError(Exception ex)
        {
            if (Error != null)
                Error(this, ex.Message, ex);
        }
        public void FireError(object sender, string msg, Exception ex)
        {
            if (Error != null)
                Error(sender, msg, ex);
        }
        #endregion

        #region (HELPERS)
        /// <summary>
        /// For example, "ab\0cd" gives "ab", and "abc" gives an empty string.
        /// </summary>
        public string GetString(string tmp)
        {
            int i = tmp.IndexOf('\0');
            if (i != -1)
                return tmp.Substring(0, i);
            else
                return "";	// No terminating '\0' found
        }
        #endregion
    }
}
