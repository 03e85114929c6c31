/*
 * Binds a TrackBar to a numeric or boolean PLC variable in both directions. Notifications arrive
 * in AdsNotificationHandler, which converts the value to an int according to its ADS data type,
 * clamps it into Minimum..Maximum, moves the slider and then raises PlcVarValueChanged. User
 * scrolling goes the other way: TcTrackBar_Scroll writes the slider position to the variable.
 * Connect and Disconnect share the isConnected flag and the stored delegate. Each connection
 * property setter runs Disconnect with the old settings before storing the new value and calling
 * Connect. Lookup and write failures are reported through the client's FireError.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using TwinCAT.Ads;

namespace Privalix.Forms
{
    /// <summary>
    ///		Represents a Windows track bar with a Ads interface.
    ///	</summary>	
    [ToolboxBitmap(typeof(TcTrackBar), "Images.TcTrackBar.bmp"), Description("Enables the user to choose between a range of values by sliding a small bar along another bar.")]
    public class TcTrackBar : System.Windows.Forms.TrackBar, IAdsPlcConnect
    {
        
        /// <summary>
        /// Required designer variable.
        /// </summary>		
        private System.ComponentModel.Container components = null;
        
        /// <summary>
        /// Used to register and delete notifications; its PlcClient also receives the FireError
        /// reports.
        /// </summary>
        private TcAdsPlcServer adsPlcServer;
        /// <summary>
        /// Cached client used for writes. It is null whenever no server is set, and then
        /// TcTrackBar_Scroll does nothing.
        /// </summary>
        private TcAdsPlcClient adsPlc;

        private string plcVariableName;
        private int plcVariableCycleTime;
        private TwinCAT.Ads.AdsTransMode plcVariableTransMode;
        /// <summary>
        /// Prevents a second registration, and prevents deleting a registration that does not
        /// exist.
        /// </summary>
        private bool isConnected;

        private object plcConnectionTag;

        /// <summary>
        /// The delegate instance given to the server, kept so that Disconnect removes exactly that
        /// registration.
        /// </summary>
        private TcPlcValueChangedEventHandler ValueChangedHandler;
        private TcPlcValueChangedEventHandler ValueChangedHandlerExternal;
        #region Constructor/Destructor
        /// <summary>
        /// Constructor of the class
        /// </summary>
        public TcTrackBar() : base()
        {
            InitializeComponent();

            // Range is 0..100 with a tick every 10. Incoming PLC values are clamped to whatever
            // range is set when each notification arrives.
            this.Maximum = 100;
            this.TickFrequency = 10;
            
            plcVariableCycleTime = 120;
            plcVariableTransMode = AdsTransMode.OnChange;

            isConnected = false;
            // Scroll is raised by mouse or keyboard moves, not when Value is set in code, so
            // slider updates from notifications are not written back to the PLC.
            this.Scroll += new EventHandler(TcTrackBar_Scroll);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // Deletes the device notification, so the server no longer calls back into a
                // disposed control.
                Disconnect();
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        ///	</summary>		
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

        #region Props:
        /// <summary>
        ///		Gets or sets the Ads server. Connection to the Ads.
        ///	</summary>	
        [Category("TcAds"),	Description("Gets or sets the Ads server. Connection to the Ads.")]
        public TcAdsPlcServer AdsPlcServer
        {
            get { return this.adsPlcServer;  }
            set 
            { 
                // Disconnect runs while the old server is still stored; adsPlc is then refreshed
                // from the new one.
                Disconnect();
                adsPlcServer = value; 
                adsPlc = null;
                if (adsPlcServer != null)
                {
                    adsPlc = adsPlcServer.PlcClient;
                }
                Connect();
            }
        }
        /// <summary>
        ///		Gets or sets the name of the PLC variable.
        ///	</summary>	
        [Category("TcAds"),	Description("Gets or sets the name of the PLC variable.")]
        public string PlcVariableName
        {
            get { return plcVariableName;  }
            set { 
                // The old name must still be in place when Disconnect deletes the registration by
                // name.
                Disconnect();
                plcVariableName = value;
                Connect();
            }
        }
        /// <summary>
        ///		The ADS server checks whether the variable has changed after this time interval. Unit is in ms.
        ///	</summary>	
        [Category("TcAds"), DefaultValue(120), Description("The ADS server checks whether the variable has changed after this time interval. Unit is in ms.")]
        public int CycleTime
        {
            get { return plcVariableCycleTime;  }
            set 
            {
                // Reconnects on every assignment, even when the value is the same.
                Disconnect();
                plcVariableCycleTime = value;
                Connect();
            }
        }
        /// <summary>
        /// Specifies if the event should be fired cyclically or only if the variable has changed.
        /// </summary>
        [Category("TcAds"), DefaultValue(AdsTransMode.OnChange), Description("Specifies if the event should be fired cyclically or only if the variable has changed.")]
        public TwinCAT.Ads.AdsTransMode TransMode
        {
            get { return plcVariableTransMode;  }
            set 
            {
                // Only a real change re-registers the notification.
                if (plcVariableTransMode != value)
                {
                    Disconnect();
                    plcVariableTransMode = value;
                    Connect();   
                }
            }
        }
        /// <summary>
        ///		Occurs when the value of the connected PLC variable has changed.
        ///	</summary>	
        [Category("TcAds"),	Description("Occurs when the value of the connected PLC variable has changed.")]
        public event Privalix.Forms.TcPlcValueChangedEventHandler PlcVarValueChanged 
        {
            add { this.ValueChangedHandlerExternal += value; }
            remove { this.ValueChangedHandlerExternal -= value; }
        }
        /// <summary>
        ///		Gets or sets the object that contains user specific data.
        ///	</summary>	
        [Category("TcAds"),	Description("Gets or sets the object that contains user specific data.")]
        public object ConnectionTag
        {
            get 
            {
                // Returns an empty string for display, while Connect passes the raw field, which
                // may be null. A new tag takes effect only at the next Connect.
                if (null == plcConnectionTag)
                {
                    return "";
                }
                else
                {
                    return plcConnectionTag;
                }
            }
            set 
            {
                plcConnectionTag = value;
            }
        }
        #endregion
        #region Ads Notifications
        private void Connect()
        {
            // Registers only when a server is set, the variable name is non-empty and nothing is
            // registered yet.
            if (adsPlcServer != null && plcVariableName != null && plcVariableName != "" && isConnected == false)
            {
                ValueChangedHandler = new TcPlcValueChangedEventHandler(AdsNotificationHandler);
                adsPlcServer.PlcClient.AddPlcDeviceNotification(this, plcVariableName, ValueChangedHandler, plcVariableCycleTime, plcVariableTransMode, plcConnectionTag);
                isConnected = true;
            }
        }
        private void Disconnect()
        {
            if (adsPlcServer != null && plcVariableName != null && plcVariableName != "" && isConnected == true)
            {
                adsPlcServer.PlcClient.DeletePlcDeviceNotification(plcVariableName, ValueChangedHandler);
                isConnected = false;
            }
        }
        private void AdsNotificationHandler(object sender, TcAdsNotificationItem notificationItem)
        {
            object plcObject = notificationItem.PlcObject;
            // Stays 0 for data types the switch does not list. Such a value is then clamped, for
            // example to 10 when Minimum is 10.
            int newValue = 0;

            if (plcObject != null)
            {
                // Each case unboxes to the exact CLR type of its ADS type, because unboxing to any
                // other type throws.
                switch (notificationItem.Symbol.Datatype)
                {
                    case TwinCAT.Ads.AdsDatatypeId.ADST_INT8: newValue = (SByte)plcObject;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_INT16: newValue = (Int16)plcObject;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_INT32: newValue = (Int32)plcObject;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_INT64: newValue = (int)(Int64)plcObject;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_UINT8: newValue = (Byte)plcObject;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_UINT16: newValue = (UInt16)plcObject;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_UINT32: newValue = (int)(UInt32)plcObject;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_UINT64: newValue = (int)(UInt64)plcObject;
                        break;
                    // Floating-point values are truncated toward zero: 42.9 becomes 42 and -0.5
                    // becomes 0.
                    case TwinCAT.Ads.AdsDatatypeId.ADST_REAL32: newValue = (int)(float)plcObject;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_REAL64: newValue = (int)(double)plcObject;
                        break;
                    // A BIT maps to 1 for true and 0 for false.
                    case TwinCAT.Ads.AdsDatatypeId.ADST_BIT: newValue = (Boolean)plcObject ? 1 : 0;
                        break;
                }
                // The TrackBar setter throws outside Minimum..Maximum (0..100 by default), so the
                // value is clamped first: 150 shows as 100. The comparison skips redundant sets.
                newValue = Math.Max(this.Minimum, Math.Min(this.Maximum, newValue));
                if (this.Value != newValue)
                    this.Value = newValue;
            }
            // Subscribers are raised even when the value was null and the slider did not move.
            if (ValueChangedHandlerExternal != null)
            {
                ValueChangedHandlerExternal(sender, notificationItem);
            }
        }
        private void TcTrackBar_Scroll(object sender, System.EventArgs e)
        {
            // The handler is attached only to this control's own Scroll event, so sender is this
            // control.
            System.Windows.Forms.TrackBar trackBar = (System.Windows.Forms.TrackBar)sender;
            if (adsPlc != null)
            {
                try
                {
                    // FindSymbol confirms the variable exists and supplies its data type, which
                    // decides the type that is written.
                    if (plcVariableName != null)
                    {
                        ITcAdsSymbol varSym = adsPlc.FindSymbol(plcVariableName);
                        if (varSym != null)
                        {
                            // A BIT variable gets false only at position 0 and true at any other
                            // position. Other variables receive the position as an int.
                            if (varSym.Datatype == AdsDatatypeId.ADST_BIT)
                                adsPlc.WriteSymbol(plcVariableName, trackBar.Value == 0 ? false : true);
                            else
                                adsPlc.WriteSymbol(plcVariableName, trackBar.Value);
                        }
                        else
                        {
                            // A missing symbol is reported as an error event instead of an
                            // exception.
                            adsPlcServer.PlcClient.FireError(this, "Symbol not found! PLC variable: " + plcVariableName);
                        }
                    }
                }
                catch (System.Exception eAds)
                {
                    // Write failures go to the client's error reporting, so they do not propagate
                    // out of the event handler.
                    adsPlcServer.PlcClient.FireError(eAds);
                }
            }
        }
        #endregion
    }
}
