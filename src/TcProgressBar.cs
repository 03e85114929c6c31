using System;
using System.ComponentModel;
using System.Windows.Forms;
using TwinCAT.Ads;
using System.Drawing;

namespace Privalix.Forms
{
    /// <summary>
    /// Displays the progress of an operation.
    /// </summary>
    [Description("Displays the progress of an operation.")]
    [ToolboxBitmap(typeof(TcProgressBar), "Images.TcProgressBar.bmp")]
    public class TcProgressBar : UserControl, IAdsPlcConnect
    {

        #region Members

        // private fields
        private TcAdsPlcServer adsPlcServer;
        private string plcVariableName;
        private int plcVariableCycleTime;
        private AdsTransMode plcVariableTransMode;
        private bool isConnected;
        private object plcConnectionTag;
        private TcPlcValueChangedEventHandler ValueChangedHandler;
        /// <summary>
        /// Kept apart from the registered handler, so subscribing to ValueChanged needs no
        /// reconnect.
        /// </summary>
        private TcPlcValueChangedEventHandler ValueChangedHandlerExternal;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TcProgressBar"/> class.
        /// </summary>
        public TcProgressBar()
        {
            // init components
            InitializeComponent();
            // This default matches the DefaultValue attribute on CycleTime, so the designer does
            // not serialize it.
            plcVariableCycleTime = 120;
            plcVariableTransMode = AdsTransMode.OnChange;
            isConnected = false;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the Ads server. Connection to the Ads.
        /// </summary>
		[Description("Gets or sets the Ads server. Connection to the Ads.")]
        [Category("TcAds")]
        public TcAdsPlcServer AdsPlcServer
        {
			get
			{
				return adsPlcServer;
			}
            // Disconnect runs before the assignment so the old registration is removed with the
            // old values, and Connect then registers with the new ones.
            set
            {

                // disconnect from ads if connected
                this.Disconnect();

                // assign field
                adsPlcServer = value;

                // connect to ads if necessary
                this.Connect();
            }
        }

        /// <summary>
        /// Name of the PLC variable
        /// </summary>
		[Description("Name of the PLC variable")]
        [Category("TcAds")]
		public string PlcVariableName
		{
			get
			{
				return plcVariableName;
			}
            set
            {

                // disconnect from ads if connected
                this.Disconnect();

                // assign field
                plcVariableName = value;

                // connect to ads if necessary
                this.Connect();
            }
        }

        /// <summary>
        /// Specifies the minimum update interval the connection handler is updated with
        /// </summary>
		[Description("Specifies the minimum update interval the connection handler is updated with")]
		[DefaultValue(120)]
		[Category("TcAds")]
		public int CycleTime
		{
            get
            {
                return plcVariableCycleTime;
            }
            set
            {

                // disconnect from ads if connected
                this.Disconnect();

                // assign field
                plcVariableCycleTime = value;

                // connect to ads if necessary
                this.Connect();
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="TwinCAT.Ads.AdsTransMode"/>
        /// <para>
        /// Specifies if the event should be fired cyclically or only if the variable has changed.
        /// </para>
        /// </summary>
        [Category("TcAds")]
        [Description("Specifies if the event should be fired cyclically or only if the variable has changed.")]
        [DefaultValue(AdsTransMode.OnChange)]
        public AdsTransMode TransMode
        {
            get { return plcVariableTransMode; }
            set
            {
                // Unlike the other setters, an unchanged value causes no reconnect.
                if (plcVariableTransMode != value)
                {

                    // disconnect from ads if connected
                    this.Disconnect();

                    // assign field
                    plcVariableTransMode = value;

                    // connect to ads if necessary
                    this.Connect();

                }
            }
        }

        /// <summary>
        /// Occurs when the value of the connected PLC variable has changed.
        /// </summary>
        [Category("TcAds")]
        [Description("Occurs when the value of the connected PLC variable has changed.")]
        public event TcPlcValueChangedEventHandler ValueChanged
        {
            add
            {
                this.ValueChangedHandlerExternal += value;
            }
            remove
            {
                this.ValueChangedHandlerExternal -= value;
            }
        }

        /// <summary>
        /// Gets or sets the object that contains user specific data.
        /// </summary>
        /// <value>The tag outgoing value.</value>
		[Category("TcAds")]
		[Description("Gets or sets the object that contains user specific data.")]
		public object ConnectionTag
		{
			get
			{
				if (this.plcConnectionTag == null)
				{
					// Readers get an empty string for a missing tag, but Connect passes the raw
					// field, so the registration receives null.
					return "";
				}
				return this.plcConnectionTag;
			}
			set
			{
				this.plcConnectionTag = value;
			}
		}

        #endregion

        #region Methods

        /// <summary>
        /// Handles NotificationItemChanged events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="notificationItem"></param>
        private void AdsNotificationHandler(object sender, TcAdsNotificationItem notificationItem)
        {

            // get the plc object from the notification item
            object newValue = notificationItem.PlcObject;
            int iValue = 0;

            if (newValue == null)
            {
                progressBar1.Value = 0;
            }
            else
            {

                // convert the value by the underlying datatype to int
                AdsDatatypeId datatype = notificationItem.Symbol.Datatype;
                switch (datatype)
                {
                    case AdsDatatypeId.ADST_INT8:
                        iValue = (SByte)newValue;
                        break;
                    case AdsDatatypeId.ADST_INT16:
                        iValue = (Int16)newValue;
                        break;
                    case AdsDatatypeId.ADST_INT32:
                        iValue = (Int32)newValue;
                        break;
                    case AdsDatatypeId.ADST_INT64:
                        // The cast keeps only the low 32 bits unless the build uses checked
                        // arithmetic, so 4294967396 (2^32 + 100) arrives as 100 before clamping.
                        // The same holds for the UINT32 and UINT64 cases.
                        iValue = (int)(Int64)newValue;
                        break;
                    case AdsDatatypeId.ADST_UINT8:
                        iValue = (Byte)newValue;
                        break;
                    case AdsDatatypeId.ADST_UINT16:
                        iValue = (UInt16)newValue;
                        break;
                    case AdsDatatypeId.ADST_UINT32:
                        iValue = (int)(UInt32)newValue;
                        break;
                    case AdsDatatypeId.ADST_UINT64:
                        iValue = (int)(UInt64)newValue;
                        break;
                    case AdsDatatypeId.ADST_REAL32:
                        // The cast truncates toward zero, so 42.9 becomes 42 and -0.7 becomes 0.
                        iValue = (int)(Single)newValue;
                        break;
                    case AdsDatatypeId.ADST_REAL64:
                        iValue = (int)(Double)newValue;
                        break;
                    default:
                        // Only BIT is handled here; any other datatype leaves iValue at 0, which
                        // is then clamped like any other value.
                        if (datatype == TwinCAT.Ads.AdsDatatypeId.ADST_BIT)
                        {
                            iValue = ((bool)newValue) ? 1 : 0;
                        }
                        break;
                }

                // Errors from updating the bar are reported through the client's error event
                // instead of leaving the notification handler.
                try
                {
                    // ProgressBar.Value throws ArgumentOutOfRangeException outside
                    // Minimum..Maximum, so the value is clamped first. With a range of 0..100, 150
                    // shows as 100 and -5 shows as 0.
                    if (iValue < progressBar1.Minimum)
                    {
                        iValue = progressBar1.Minimum;
                    }
                    if (iValue > progressBar1.Maximum)
                    {
                        iValue = progressBar1.Maximum;
                    }

                    // Assigning only on a real change avoids redrawing the bar on every cyclic
                    // notice.
                    if (progressBar1.Value != iValue)
                    {
                        progressBar1.Value = iValue;
                    }

                }
                catch (Exception error)
                {

                    // fire TcAdsErrorEvent
                    adsPlcServer.PlcClient.FireError(error);

                }

            }

            // fire TcPlcValueChangedEvent if it is registered
            if (this.ValueChangedHandlerExternal != null)
            {
                // External subscribers are notified even for a null value, after the bar has been
                // updated, with the original sender and item.
                this.ValueChangedHandlerExternal(sender, notificationItem);
            }
        }

        /// <summary>
        /// Connects this instance.
        /// </summary>
        private void Connect()
        {
            // Without a server or a non-empty name, nothing is registered.
            if (adsPlcServer != null && plcVariableName != null && plcVariableName != "")
            {
                // The delegate is stored in a field because Disconnect must pass this same
                // instance to remove the notification.
                this.ValueChangedHandler = new TcPlcValueChangedEventHandler(AdsNotificationHandler);
                adsPlcServer.PlcClient.AddPlcDeviceNotification(this, plcVariableName, ValueChangedHandler, plcVariableCycleTime, plcVariableTransMode, plcConnectionTag);
                // The flag is set only after the registration returns, so a throwing registration
                // leaves the control marked as not connected.
                isConnected = true;
            }
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        private void Disconnect()
        {
            // The current server and name are used for removal, so callers must disconnect before
            // changing either field.
            if (isConnected && adsPlcServer != null && plcVariableName != null && plcVariableName != "" && this.ValueChangedHandler != null)
            {
                adsPlcServer.PlcClient.DeletePlcDeviceNotification(plcVariableName, ValueChangedHandler);
                isConnected = false;
            }
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			if (disposing) {
				// Removes the device notification so the server no longer calls back into a
				// disposed control.
				this.Disconnect();
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form Designer generated code

        private System.Windows.Forms.ProgressBar progressBar1;
        private System.ComponentModel. IContainer components;

        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressBar1.Location = new System.Drawing.Point(0, 0);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(257, 20);
            this.progressBar1.TabIndex = 0;
            // 
            // UserControl1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.progressBar1);
            this.Name = "UserControl1";
            this.Size = new System.Drawing.Size(257, 20);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
