using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using TwinCAT.Ads;


namespace Privalix.Forms
{
	/// <summary>
	///		Represents a Windows radio button with a Ads interface.
	///	</summary>	
	[ToolboxBitmap(typeof(TcRadioButton), "Images.TcRadioButton.bmp"), Description("Enables the user to select a single option from a group of choices when paired with other TcRadioButtons.")]
    public class TcRadioButton : System.Windows.Forms.RadioButton, IAdsPlcConnect
	{
        
        /// <summary>
        /// Required designer variable.
        /// </summary>		
        private System.ComponentModel.Container components = null;
        
        private TcAdsPlcServer adsPlcServer;
        /// <summary>
        /// Cached client of adsPlcServer, or null when there is no server. The write path tests
        /// this field.
        /// </summary>
        private TcAdsPlcClient adsPlc;

        private string plcVariableName;
        private int plcVariableCycleTime;
        private TwinCAT.Ads.AdsTransMode plcVariableTransMode;
        private bool isConnected;

        private object plcConnectionTag;

        private TcPlcValueChangedEventHandler ValueChangedHandler;
        private TcPlcValueChangedEventHandler ValueChangedHandlerExternal;
        #region Constructor/Destructor
        /// <summary>
        /// Constructor of the class
        /// </summary>
        public TcRadioButton()
        {
            InitializeComponent();

            // These match the DefaultValue attributes on CycleTime and TransMode.
            plcVariableCycleTime = 120;
            plcVariableTransMode = AdsTransMode.OnChange;

            isConnected = false;
            // CheckedChanged fires for changes made in code too, so unchecking through another
            // radio button in the same container writes false or 0. AdsNotificationHandler
            // detaches this handler while it shows the PLC's value, so that value is not written
            // back.
            this.CheckedChanged += new EventHandler(TcRadioButton_CheckedChanged);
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
                Disconnect();
                adsPlcServer = value; 
                // Reset first so that a null server never leaves a client from the previous server
                // behind.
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
        public event Privalix.Forms.TcPlcValueChangedEventHandler ValueChanged 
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
                // A null tag is reported as an empty string. Connect passes the field, not this
                // property, so null still reaches the client.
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
            // Registers only with a server and a non-empty name, and only once until Disconnect.
            if (adsPlcServer != null && plcVariableName != null && plcVariableName != "" && isConnected == false)
            {
                ValueChangedHandler = new TcPlcValueChangedEventHandler(AdsNotificationHandler);
                adsPlcServer.PlcClient.AddPlcDeviceNotification(this, plcVariableName, ValueChangedHandler, plcVariableCycleTime, plcVariableTransMode, plcConnectionTag);
                isConnected = true;
            }
        }
        private void Disconnect()
        {
            // Uses the current name and the stored delegate, so callers run it before changing
            // either.
            if (adsPlcServer != null && plcVariableName != null && plcVariableName != "" && isConnected == true)
            {
                adsPlcServer.PlcClient.DeletePlcDeviceNotification(plcVariableName, ValueChangedHandler);
                isConnected = false;
            }
        }
        /// <summary>
        /// Converts the PLC value to the checked state. Any data type not listed leaves false.
        /// </summary>
        private void AdsNotificationHandler(object sender, TcAdsNotificationItem notificationItem)
        {
            object plcObject = notificationItem.PlcObject;
            bool newValue = false;
            if (plcObject != null)
            {
                // Integer types count as checked only when exactly 1, so 2 gives false. Real types
                // count as checked for any nonzero value, so 0.5 gives true.
                switch (notificationItem.Symbol.Datatype)
                {
                    case TwinCAT.Ads.AdsDatatypeId.ADST_INT8: newValue = ((SByte)plcObject == 1) ? true : false;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_INT16: newValue = ((Int16)plcObject == 1) ? true : false;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_INT32: newValue = ((Int32)plcObject == 1) ? true : false;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_INT64: newValue = ((Int64)plcObject == 1) ? true : false;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_UINT8: newValue = ((Byte)plcObject == 1) ? true : false;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_UINT16: newValue = ((UInt16)plcObject == 1) ? true : false;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_UINT32: newValue = ((UInt32)plcObject == 1) ? true : false;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_UINT64: newValue = ((UInt64)plcObject == 1) ? true : false;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_REAL32: newValue = ((float)plcObject == 0) ? false : true;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_REAL64: newValue = ((double)plcObject == 0) ? false : true;
                        break;
                    case TwinCAT.Ads.AdsDatatypeId.ADST_BIT: newValue = (Boolean)plcObject ? true : false;
                        break;
                }
                // Setting Checked only on a real change avoids raising CheckedChanged. The write
                // handler is detached meanwhile, so a value such as 2 or 0.5 is not overwritten.
                if (this.Checked != newValue)
                {
                    this.CheckedChanged -= new EventHandler(TcRadioButton_CheckedChanged);
                    this.Checked = newValue;
                    this.CheckedChanged += new EventHandler(TcRadioButton_CheckedChanged);
                }
            }
            // The external handler runs after the control is updated, and also for notifications
            // with a null value.
            if (ValueChangedHandlerExternal != null)
            {
                ValueChangedHandlerExternal(sender, notificationItem);
            }
        }
        /// <summary>
        /// Writes the checked state. The symbol is looked up on each call to choose the write type,
        /// and errors go to FireError instead of being thrown.
        /// </summary>
        private void TcRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            System.Windows.Forms.RadioButton rButton = (System.Windows.Forms.RadioButton)sender;
            if (adsPlc != null)
            {
                try
                {
                    if (plcVariableName != null)
                    {
                        ITcAdsSymbol varSym = adsPlc.FindSymbol(plcVariableName);
                        if (varSym != null)
                        {
                            // A BOOL variable gets the bool itself. Other types get the int 1 or
                            // 0.
                            if (varSym.Datatype == AdsDatatypeId.ADST_BIT)
                                adsPlc.WriteSymbol(plcVariableName, rButton.Checked);
                            else
                                adsPlc.WriteSymbol(plcVariableName, rButton.Checked ? 1 : 0);
                        }
                        else
                        {
                            adsPlcServer.PlcClient.FireError(this, "Symbol not found! PLC variable: " + plcVariableName);
                        }
                    }
                }
                catch (Exception eAds)
                {
                    adsPlcServer.PlcClient.FireError(eAds);
                }
            }
        }
        #endregion
    }
}
