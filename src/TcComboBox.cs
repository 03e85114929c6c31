using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TwinCAT.Ads;

namespace Privalix.Forms
{
	/// <summary>
	/// Represents a ComboBox that enables the user to write a selected list item to the Plc.
	/// </summary>
	[ToolboxBitmap(typeof(TcRadioButton), "Images.TcComboBox.bmp")]
	[Description("Enables the user to write a selected option to the Plc.")]
	public class TcComboBox : System.Windows.Forms.ComboBox, IAdsPlcConnect
	{
		/// <summary>
		/// The PLC integer is the zero-based selected index. Changes in either direction are
		/// mirrored to the other side.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Local variables for Attributes
		/// </summary>
		private TcAdsPlcServer adsPlcServer;
		private TcAdsPlcClient adsPlc;
		
		private string plcVariableName;
		private int plcVariableCycleTime;
		private TwinCAT.Ads.AdsTransMode plcVariableTransMode;
		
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
		/// initializes a new instance of the TcComboBox class with default settings
		/// </summary>
		public TcComboBox()
		{
			// The defaults match the DefaultValue attributes, 120 ms and OnChange.
			InitializeComponent();

			//Initialise default values
			this.plcVariableCycleTime = 120;
			this.plcVariableTransMode = AdsTransMode.OnChange;
	
			this.isConnected = false;
			// An index change by the user writes to the PLC. AdsNotificationHandler detaches this
			// handler while it shows the PLC's number, so that number is never written back.
			this.SelectedIndexChanged+=new EventHandler(TcComboBox_SelectedIndexChanged);
		}

		/// <summary>
		/// Get or set the Ads server. Connection to the Ads.
		/// </summary>
		[Description("Gets or sets the Ads server. Connection to the Ads.")]
		[Category("TcAds")]
		public TcAdsPlcServer AdsPlcServer
		{
			get{return this.adsPlcServer;}
			set
			{
				// Disconnect must run before the server is replaced, so the notification is
				// deleted on the client that added it.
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
		/// Get or set the name of the PLC variable
		/// </summary>
		[Description("Gets or sets the name of the PLC variable.")]
		[Category("TcAds")]
		public string PlcVariableName
		{
			set
            {
				this.Disconnect();
				// The old name must still be stored while disconnecting, because deletion is by
				// name.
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
				// Re-registering happens only on a real change of mode. CycleTime re-registers on
				// every set.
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
			// field.
			get{return (this.plcConnectionTag==null)?(""):(this.plcConnectionTag);}
			set{this.plcConnectionTag = value;}
		}


		/// <summary>
		/// connects to the Ads.
		/// </summary>
		private void Connect()
		{
			// A server and a non-empty name are required. The isConnected flag prevents a double
			// registration.
			if(
				this.adsPlcServer != null &&
				this.plcVariableName != null &&
				this.plcVariableName != ""&&
				!this.isConnected)
			{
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
            
			// A null PlcObject leaves the selection unchanged, but the external handler still
			// fires. Types not listed give index 0.
			int newIndex = 0;
			if (val!=null)
			{
				switch (notificationItem.Symbol.Datatype)
				{
					case AdsDatatypeId.ADST_INT8:
						newIndex = (sbyte) val;
						break;
					case AdsDatatypeId.ADST_INT16:
						newIndex = (short) val;
						break;
					case AdsDatatypeId.ADST_INT32:
						newIndex = (int) val;
						break;
					case AdsDatatypeId.ADST_INT64:
						newIndex = (int) ((long) val);
						break;
					case AdsDatatypeId.ADST_UINT8:
						newIndex = (byte) val;
						break;
					case AdsDatatypeId.ADST_UINT16:
						newIndex = (ushort) val;
						break;
					case AdsDatatypeId.ADST_UINT32:
						newIndex = (int) ((uint) val);
						break;
					case AdsDatatypeId.ADST_UINT64:
						newIndex = (int) ((ulong) val);
						break;
					// Reals are truncated toward zero, for example 2.7 gives index 2.
					case AdsDatatypeId.ADST_REAL32:
						newIndex = (int) ((float) val);
						break;
					case AdsDatatypeId.ADST_REAL64:
						newIndex = (int) ((double) val);
						break;
					// A BIT variable selects item 0 for false and item 1 for true.
					case AdsDatatypeId.ADST_BIT:
						newIndex = ((bool) val)?1:0;
						break;
				}

				// An index outside -1 to Items.Count-1 throws. The error is reported and the
				// selection is left as it was. -1 clears the selection.
				try
				{
					// The write handler is detached while the index is set, so a real such as
					// 2.7 is not overwritten with the index 2. The finally attaches it again.
					this.SelectedIndexChanged-=new EventHandler(TcComboBox_SelectedIndexChanged);
					if(this.SelectedIndex != newIndex)
					{
						this.SelectedIndex = newIndex;//Value changed event will be fired
					}
				}
				catch (Exception ex)
				{
					adsPlcServer.PlcClient.FireError(ex);
				}
				finally
				{
					this.SelectedIndexChanged+=new EventHandler(TcComboBox_SelectedIndexChanged);
				}
			}
			//fire external event handler
			if(this.ValueChangedHandlerExternal!=null)
			{
				this.ValueChangedHandlerExternal(sender, notificationItem);
			}
		}

		/// <summary>
		/// The function will be call when the selected index has changed .
		/// </summary>
		/// <param name="sender">ComboBox calling the event handler</param>
		/// <param name="e">EventArgs</param>
		private void TcComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ComboBox cb = (ComboBox) sender;

			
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
							// The int index is written whatever the variable's type, and -1 is
							// written when nothing is selected.
							this.adsPlc.WriteSymbol(this.plcVariableName, cb.SelectedIndex);
						}
						else
						{							
							adsPlcServer.PlcClient.FireError(this, "Symbol not found! PLC variable: " + plcVariableName);
						}
					}
				}
				catch(Exception ex)
				{
                   this.adsPlcServer.PlcClient.FireError(ex);
				}
			}
		}

		/// <summary>
		/// Get or set an array of strings to the list of items for a TcComboBox
		/// </summary>
		[Description("Gets or sets an array of strings to the list of items for a TcComboBox.")]
		[Category("TcAds")]
		public string[] ItemStrings
		{
			get
			{
				// The getter returns ToString of each item, so objects that are not strings come
				// back as their text.
				string[] strList = new string[this.Items.Count];
				for (int i=0; i<this.Items.Count; i++)
				{
					strList[i] = this.Items[i].ToString();
				}
				return strList;
			}
			set 
			{
				// The setter replaces all items. A null array throws after the list has already
				// been cleared.
				Items.Clear();
				Items.AddRange(value);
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
