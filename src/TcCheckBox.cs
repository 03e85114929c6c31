using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using TwinCAT.Ads;

namespace Privalix.Forms
{
	/// <summary>
	/// Represent a CheckBox that enables the user to select or clear the associated option.
	/// The current state is read from a Boolean PLC variable via ADS. 
	/// The state of this component is checked and the Boolean PLC variable is updated via ADS.
	/// </summary>
	[ToolboxBitmap(typeof(TcCheckBox), "Images.TcCheckBox.bmp")]
	[Description("Enables the user to select or clear the associated option.")]
	public class TcCheckBox : System.Windows.Forms.CheckBox, IAdsPlcConnect
	{
		private System.ComponentModel.IContainer components;
		
		
		/// <summary>
		/// Local variables for Attributes
		/// </summary>
		private TcAdsPlcServer adsPlcServer;
		private TcAdsPlcClient adsPlc;
		
		private string plcVariableName;
		private int plcVariableCycleTime;
		private AdsTransMode plcVariableTransMode;

		private bool isConnected;
		private object plcConnectionTag;

		/// <summary>
		/// Local variable ValueChangedHandler is used to register this class object at Ads
		/// </summary>
		private TcPlcValueChangedEventHandler	ValueChangedHandler;
		/// <summary>
		/// Local variable ValueChangedHandlerExternal is a reference to the external executing method
		/// </summary>
		private TcPlcValueChangedEventHandler	ValueChangedHandlerExternal;


		/// <summary>
		/// initializes a new instance of the TcCheckBox class with default settings
		/// </summary>
		public TcCheckBox()
		{
			// The defaults match the DefaultValue attributes, 120 ms and OnChange, so the designer
			// does not serialize them.
			InitializeComponent();

			//Initialise default values
			this.plcVariableCycleTime = 120;
			this.plcVariableTransMode = AdsTransMode.OnChange;
	
			this.isConnected = false;
			// A change of Checked by the user writes to the PLC. AdsNotificationHandler detaches
			// this handler while it shows the PLC's value, so that value is never written back.
			this.CheckedChanged+=new EventHandler(TcCheckBox_CheckedChanged);
		}
		
		/// <summary>
		/// Gets or sets the Ads server. Connection to the Ads.
		/// </summary>
		[Description("Gets or sets the Ads server. Connection to the Ads.")]
		[Category("TcAds")]
		public TcAdsPlcServer AdsPlcServer
		{
			get{return this.adsPlcServer;}
			set
			{
				// Disconnect must run before the server is replaced, so the notification is
				// deleted on the client it was added to. Connect then registers with the new
				// server if a name is set.
				this.Disconnect();
				this.adsPlcServer = value;
				this.adsPlc = null;
				if (this.adsPlcServer!=null)
				{
					adsPlc = adsPlcServer.PlcClient;
				}
				this.Connect();
			}
		}

		/// <summary>
		/// Gets or sets the name of the PLC variable.
		/// </summary>
		[Description("Gets or sets the name of the PLC variable.")]
		[Category("TcAds")]
		public string PlcVariableName
		{
			set
            {
				this.Disconnect();
				// The old name must still be stored while disconnecting, because the notification
				// is deleted by name.
				this.plcVariableName = value;
				this.Connect();
            }
			get
			{
				return this.plcVariableName;

			}
		}
		/// <summary>
		/// The ADS server checks whether the variable has changed after this time interval. Unit is in ms.
		/// </summary>
		[Description("The ADS server checks whether the variable has changed after this time interval. Unit is in ms.")]
		[Category("TcAds")]
		[DefaultValue(120)]
		public int CycleTime
		{
			get
			{
				return this.plcVariableCycleTime;

			}
			set
			{
				this.Disconnect();
				this.plcVariableCycleTime = value;
				this.Connect();
			}
		}
		/// <summary>
		/// Specifies if the event should be fired cyclically or only if the variable has changed.
		/// </summary>
		[Description("Specifies if the event should be fired cyclically or only if the variable has changed.")]
		[Category("TcAds")]
		[DefaultValue(typeof(AdsTransMode), "OnChange")]
		public AdsTransMode TransMode
		{
			get
			{
				return this.plcVariableTransMode; 
			}
			set
			{
				// The notification is re-registered only when the mode really changes. CycleTime
				// re-registers even when given the same value.
				if (this.plcVariableTransMode!=value)
				{
					this.Disconnect();
					this.plcVariableTransMode = value;
					this.Connect();
				}
			}
		}
		/// <summary>
		/// Occurs when the value of the connected PLC variable has changed.
		/// </summary>
		[Description("Occurs when the value of the connected PLC variable has changed.")]
		[Category("TcAds")]
		public event TcPlcValueChangedEventHandler ValueChanged
		{
			add{ValueChangedHandlerExternal += value;}
			remove{ValueChangedHandlerExternal -= value;}
		}
		/// <summary>
		/// Gets or sets the object that contains user specific data.
		/// </summary>
		[Description("Gets or sets the object that contains user specific data.")]
		[Category("TcAds")]
		public object ConnectionTag
		{
			// This never returns null, only an empty string when unset. Connect passes the raw
			// field, which may be null.
			get{return (this.plcConnectionTag==null)?(""):(this.plcConnectionTag);}
			set{this.plcConnectionTag = value;}
		}


		/// <summary>
		/// connects to the Ads.
		/// </summary>
		private void Connect()
		{
			// A server and a non-empty name are required. The isConnected flag stops a second
			// registration for the same control.
			if(
				this.adsPlcServer != null &&
				this.plcVariableName != null &&
				this.plcVariableName != ""&&
				!this.isConnected)
			{
				// The delegate is kept so that Disconnect can remove exactly the one that was
				// added.
				this.ValueChangedHandler = new TcPlcValueChangedEventHandler(this.AdsNotificationHandler);
				adsPlcServer.PlcClient.AddPlcDeviceNotification(
					this,
					plcVariableName,
					ValueChangedHandler,
					plcVariableCycleTime,
					plcVariableTransMode,
					plcConnectionTag);

				this.isConnected = true;
			}
		}

		/// <summary>
		/// disconnects from the ads.
		/// </summary>
		private void Disconnect()
		{
			if(
				this.adsPlcServer != null &&
				this.plcVariableName != null &&
				this.plcVariableName != ""&&
				this.isConnected)
			{
				adsPlcServer.PlcClient.DeletePlcDeviceNotification(
					this.plcVariableName,
					this.ValueChangedHandler);

				this.isConnected = false;
			}
		}

		/// <summary>
		/// The function will be call when a Plc variable has changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="notificationItem">TwinCAT Ads notification item.</param>
		private void AdsNotificationHandler(
			object sender,
			TcAdsNotificationItem notificationItem)
		{
			object val = notificationItem.PlcObject;

			// A null PlcObject leaves the check box unchanged, but the external handler still
			// fires. Types not listed give false.
			bool newState = false;
			if (val!=null)
			{
				switch(notificationItem.Symbol.Datatype)
				{
					// For integer types only exactly 1 checks the box, so 2 or -1 clear it.
					case AdsDatatypeId.ADST_INT8:
						newState = ((sbyte) val == 1)?true:false;
						break;
					case AdsDatatypeId.ADST_INT16:
						newState = ((short) val == 1)?true:false;
						break;
					case AdsDatatypeId.ADST_INT32:
						newState = ((int) val == 1)?true:false;
						break;
					case AdsDatatypeId.ADST_INT64:
						newState = ((long) val == 1)?true:false;
						break;
					case AdsDatatypeId.ADST_UINT8:
						newState = ((byte) val == 1)?true:false;
						break;
					case AdsDatatypeId.ADST_UINT16:
						newState = ((ushort) val == 1)?true:false;
						break;
					case AdsDatatypeId.ADST_UINT32:
						newState = ((uint) val == 1)?true:false;
						break;
					case AdsDatatypeId.ADST_UINT64:
						newState = ((ulong) val == 1)?true:false;
						break;
					// For real types any non-zero value checks the box, for example 0.5 gives
					// checked.
					case AdsDatatypeId.ADST_REAL32:
						newState = ((float) val == 0)?false:true;
						break;
					case AdsDatatypeId.ADST_REAL64:
						newState = ((double) val == 0)?false:true;
						break;
					case AdsDatatypeId.ADST_BIT:
						newState = ((bool) val)?true:false;
						break;
				}
				
				// The write handler is detached while the state is set, so a value such as 2 or
				// 0.5 is not overwritten with 0 or 1.
				if(this.Checked != newState)
				{
					this.CheckedChanged-=new EventHandler(TcCheckBox_CheckedChanged);
					this.Checked = newState;//Value changed event will be fired
					this.CheckedChanged+=new EventHandler(TcCheckBox_CheckedChanged);
				}
			}

			//fire external event handler
			if(this.ValueChangedHandlerExternal!=null)
			{
				this.ValueChangedHandlerExternal(sender, notificationItem);
			}
		}

		/// <summary>
		/// The function will be call when the CheckBox state has changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">EventArgs</param>
		private void TcCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox cb = (CheckBox) sender;
			if(this.adsPlc != null)
			{
				try
				{
					// A null name skips the write without any error.
					if(this.plcVariableName != null)
					{
						ITcAdsSymbol symbol = this.adsPlc.FindSymbol(this.plcVariableName);
						if(symbol != null)
						{
							// A BIT variable gets a bool, and every other type gets the int 1 or
							// 0.
							if(symbol.Datatype == AdsDatatypeId.ADST_BIT)
								this.adsPlc.WriteSymbol(this.plcVariableName, cb.Checked);
							else
								this.adsPlc.WriteSymbol(this.plcVariableName, (cb.Checked == true)?(1):(0));
						}
						else
						{
							this.adsPlc.FireError(this, "Symbol not found! PLC variable: " + plcVariableName);
						}
					}
				}
				catch(Exception ex)
				{
					this.adsPlc.FireError(this, ex);
				}
			}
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
				this.Disconnect();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
