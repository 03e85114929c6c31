/*
 * Derives a client-level connect signal and state from the system state kept by the base class.
 * The constructor subscribes to the base system event, whose add accessor calls the handler at
 * once with the current state. Start or Run then raises TcClientConnect with Start. Any other
 * state sets the client state to Stop and raises TcClientConnect with Stop. The client state
 * changes only through AdsClientState or that Stop, and each change raises
 * TcAdsClientStateChanged.
 */
using System;
using System.Windows.Forms;
using TwinCAT.Ads;

namespace Privalix.Forms
{
    public class TcAdsClientConnect : TcAdsBase, IDisposable
    {
        public TcAdsClientConnect()
            : this("")
        { }

        public TcAdsClientConnect(string netId)
            : base(netId)
        {
            TcAdsSystemStateChanged += new TcAdsStateChangedEventHandler(TcAdsClientConnect_TcAdsSystemStateChanged);
        }

        /// <summary>
        /// Because the class lists IDisposable again, calls through the interface map to this
        /// method. It keeps its own disposed flag and then runs the base disposal.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;
            base.Dispose();
        }

        #region TC Client state events
        public event TcAdsStateChangedEventHandler TcAdsClientStateChanged
        {
            add
            {
                tcClientStateChanged += value;
                value(AdsClientState); // Call handler method immediately
            }
            remove
            {
                tcClientStateChanged -= value;
            }
        }
        #endregion

        #region TC Client connect/disconnect events
        /// <summary>
        /// A new handler is called at once with the raw system state, so it may receive Config or
        /// Stop. Later calls from the system handler pass only Start or Stop.
        /// </summary>
        public event TcAdsStateChangedEventHandler TcClientConnect
        {
            add
            {
                tcClientConnect += value;
                value(AdsSystemState); // Call handler method immediately
            }
            remove
            {
                tcClientConnect -= value;
            }
        }
        #endregion

        #region PUBLIC
        public override void Reconnect()
        {
            base.Reconnect();
        }
        /// <summary>
        /// Example: with 0 stored, a call with 7 stores 7 and reconnects; a second call with 7 does
        /// nothing.
        /// </summary>
        public void CheckSymbolVersion(Int32 version)
        {
            if (symbolVersion != version)
            {
                symbolVersion = version;
                Reconnect();
            }
        }

        public bool ClientIsConnected
        {
            get { return isConnected; }
            set { isConnected = value; }
        }

        public bool ClientIsRunning { get { return isRunning; } }

        public Int32 SymbolVersion
        {
            get { return symbolVersion; }
            set { symbolVersion = value; }
        }
        
        public AdsState AdsClientState
        {
            get { return adsState; }
            set { SetAdsState(value); }
        }
        #endregion

        #region (PRIVATE)
        private bool disposed = false;
        private bool isConnected = false;
        private bool isRunning = false;
        private AdsState adsState = AdsState.Suspend;
        private Int32 symbolVersion;
        #endregion

        #region (HANDLE TC CONNECT EVENT)
        private event TcAdsStateChangedEventHandler tcClientStateChanged;
        private event TcAdsStateChangedEventHandler tcClientConnect;
        #endregion
        #region (HANDLE TC SYSTEM EVENT)
        void TcAdsClientConnect_TcAdsSystemStateChanged(AdsState state)
        {
            if ((state == AdsState.Start) || (state == AdsState.Run))
                Connect();
            else
                Disconnect();
        }
        #endregion
        #region (HANDLE TC CLIENT)
        /// <summary>
        /// Only signals subscribers; the client state is not changed here.
        /// </summary>
        private void Connect()
        {
            if (tcClientConnect != null)
                tcClientConnect(AdsState.Start);
        }
        /// <summary>
        /// Exceptions are swallowed, including those thrown by subscriber handlers.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                SetAdsState(AdsState.Stop);
                if (tcClientConnect != null)
                    tcClientConnect(AdsState.Stop);
            }
            catch { }
        }

        #region (SET ADS STATE)
        /// <summary>
        /// Only Run counts as running here, whereas the base class also counts Start and Config.
        /// </summary>
        void SetAdsState(AdsState state)
        {
            if (adsState != state)
            {
                adsState = state;
                isRunning = (adsState == AdsState.Run);
                if (tcClientStateChanged != null)
                    tcClientStateChanged(state);
            }
        }
        #endregion
        #endregion
    }
}
