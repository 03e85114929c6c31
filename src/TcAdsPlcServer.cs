/*
 * Wraps a TcAdsPlcClient as a designer component, exposing its port and net id as properties and
 * its two state events as this component's own. Each constructor creates the client and subscribes
 * to its system and client state changes. The handlers mirror those changes in SystemIsRunning and
 * PlcIsRunning and forward them to TcSystemStateChanged and TcPlcStateChanged. A port change
 * reconnects the client at once. A net id change is only marked in mustReconnect and takes effect
 * at the next port set or an explicit Reconnect.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Privalix.Forms
{
    [DescriptionAttribute("Server to handle ADS connections to the PLC.")]
    [ToolboxBitmap(typeof(TcAdsPlcServer), "Images.TcAdsPlcServer.bmp")]
    public class TcAdsPlcServer : Component, IDisposable
    {
        public TcAdsPlcServer()
        {
            InitializeComponent();
            PlcClient = new TcAdsPlcClient();
            PlcClient.TcAdsSystemStateChanged += new TcAdsStateChangedEventHandler(PlcClient_TcAdsSystemStateChanged);
            PlcClient.TcAdsClientStateChanged += new TcAdsStateChangedEventHandler(PlcClient_TcAdsClientStateChanged);
        }

        /// <summary>
        /// A port of -1 keeps this component's port at 801, but the -1 itself is still passed to
        /// the client constructor.
        /// </summary>
        public TcAdsPlcServer(Int32 portNr, string netId)
        {
            InitializeComponent();
            if (portNr != -1)
                clientPortNr = portNr;//PLC Port Nr. Runtime: 801, 811, 821, 831
            clientNetId = netId;
            PlcClient = new TcAdsPlcClient(portNr, netId);
            PlcClient.TcAdsSystemStateChanged += new TcAdsStateChangedEventHandler(PlcClient_TcAdsSystemStateChanged);
            PlcClient.TcAdsClientStateChanged += new TcAdsStateChangedEventHandler(PlcClient_TcAdsClientStateChanged);
        }

        /// <summary>
        /// Adding the component to the container lets the container dispose it when the container
        /// itself is disposed.
        /// </summary>
        public TcAdsPlcServer(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
            PlcClient = new TcAdsPlcClient();
            PlcClient.TcAdsSystemStateChanged += new TcAdsStateChangedEventHandler(PlcClient_TcAdsSystemStateChanged);
            PlcClient.TcAdsClientStateChanged += new TcAdsStateChangedEventHandler(PlcClient_TcAdsClientStateChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            
            // PlcClient is disposed only on an explicit Dispose. A finalizer must not touch it,
            // because it may already be finalized, and its timers belong to the UI thread.
            if (disposing)
                PlcClient.Dispose();
            
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        #region TC CLient
        /// <summary>
        /// Pushes the stored port and net id to the client before reconnecting, so a net id set
        /// earlier without a reconnect takes effect here. mustReconnect is not cleared here.
        /// </summary>
        public void Reconnect()
        {
            PlcClient.ClientPort(clientPortNr, clientNetId);
            PlcClient.Reconnect();
        }
        #endregion

        #region TC System state events
        [Description("Occurs when the ADS System state changes.")]
        [Category("TcAds")]
        public event TcAdsStateChangedEventHandler TcSystemStateChanged
        {
            // The new handler receives the client's current system state at once, so it starts in
            // sync without waiting for a change.
            add
            {
                tcAdsSystemStateChanged += value;
                value(PlcClient.AdsSystemState); // Call handler method immediately
            }
            remove
            {
                tcAdsSystemStateChanged -= value;
            }
        }
        #endregion

        #region TC PLC Client state event 
        [Description("Occurs when the ADS Plc state changes.")]
        [Category("TcAds")]
        public event TcAdsStateChangedEventHandler TcPlcStateChanged
        {
            // As with the system event, the new handler is called at once, here with the client's
            // current client state.
            add
            {
                tcAdsClientStateChanged += value;
                value(PlcClient.AdsClientState); // Call handler method immediately
            }
            remove
            {
                tcAdsClientStateChanged -= value;
            }
        }
        #endregion

        #region TC Client port and net id
        [Description("Port number for ADS connection to the PLC. PLC Port Nr Runtime: 801, 811, 821, 831. Port disabled: 0")]
        [Category("TcAds")]
        public Int32 ClientPortNr
        {
            get { return clientPortNr; }
            // Example: changing 801 to 811 differs from the client's port, so the client is
            // updated and reconnected. Setting 811 again reconnects only if an earlier net id
            // change left mustReconnect true. The flag is cleared before reconnecting.
            set
            {
                clientPortNr = value;
                if (PlcClient.ClientPortNr != clientPortNr)
                    mustReconnect = true;
                PlcClient.ClientPortNr = clientPortNr;
                if (mustReconnect)
                {
                    mustReconnect = false;
                    PlcClient.Reconnect();
                }
            }
        }
        [Description("Server NetId for ADS connection to the PLC port. Use empty property \"\" for local access.")]
        [Category("TcAds")]
        public string ClientNetId
        {
            get { return clientNetId; }
            set
            {
                clientNetId = value;
                //Do not reconnect with every property set, because in designner 
                //mode the properties are also set and the plc connection will be closed immediately.
                if (PlcClient.ClientNetId != clientNetId)
                    mustReconnect = true;
                PlcClient.ClientNetId = clientNetId;
            }
        }
        /// <summary>
        /// Shared by both setters: set by a differing port or net id, and cleared only by the port
        /// setter when it reconnects.
        /// </summary>
        private bool mustReconnect = false;
        #endregion

        #region (PRIVATE)
        private IContainer components;
        private Int32 clientPortNr = 801;
        private string clientNetId = "";
        public TcAdsPlcClient PlcClient;
        /// <summary>
        /// Updated only by the state handlers below, so both flags stay false until the client
        /// reports a state.
        /// </summary>
        public bool SystemIsRunning = false;
        public bool PlcIsRunning = false;
        #endregion

        #region (TC System State Events)
        private event TcAdsStateChangedEventHandler tcAdsSystemStateChanged;
        private event TcAdsStateChangedEventHandler tcAdsClientStateChanged;
        #endregion

        #region (TC System State)
        private void PlcClient_TcAdsSystemStateChanged(TwinCAT.Ads.AdsState state)
        {
            if ((state == TwinCAT.Ads.AdsState.Run) || (state == TwinCAT.Ads.AdsState.Start) || (state == TwinCAT.Ads.AdsState.Config))
                SystemIsRunning = true;
            else
                SystemIsRunning = false;

            if (tcAdsSystemStateChanged != null)
                tcAdsSystemStateChanged(state);
        }
        private void PlcClient_TcAdsClientStateChanged(TwinCAT.Ads.AdsState state)
        {
            // Only Run and Start count as running for the PLC. A Config state therefore clears
            // PlcIsRunning, while it still sets SystemIsRunning.
            if ((state == TwinCAT.Ads.AdsState.Run) || (state == TwinCAT.Ads.AdsState.Start))
                PlcIsRunning = true;
            else
                PlcIsRunning = false;


            if (tcAdsClientStateChanged != null)
                tcAdsClientStateChanged(state);
        }
        #endregion

        /// <summary>
        /// Calls through the interface land here and follow the same Dispose(true) path as
        /// Component.Dispose, disposing the client before finalization is suppressed.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
