using System.ComponentModel;
using System.Drawing;

using TwinCAT.Ads;

namespace Privalix.Forms
{
	/// <summary>
	/// Component that holds one ADS device notification for a PLC variable. It is registered only
	/// while a server, a non-empty variable name and at least one ValueChanged handler are all
	/// present.
	/// </summary>
	[ToolboxBitmap(typeof(TcPlcConnect),"Images.TcPlcConnect.bmp")]
	[Description("Establishes an ADS connection to a PLC variable.")]
	/// <summary>
	/// Establishes an ADS connection to a PLC variable
	/// </summary>
	public class TcPlcConnect : System.ComponentModel.Component, IAdsPlcConnect
	{
		// PLC
		private TcAdsPlcServer adsServerPlc;
		private string plcVariableName;
		private int plcVariableCycleTime;
		private AdsTransMode plcVariableTransMode;
		private bool isConnected;
		private object plcConnectionTag;
		private TcPlcValueChangedEventHandler ValueChangedHandler;

		private System.ComponentModel.IContainer components;

		public TcPlcConnect()
		{
			InitializeComponent();

			// Set default values
			plcVariableCycleTime = 120;
			// These defaults match the DefaultValue attributes of CycleTime and TransMode, so the
			// designer does not write them into generated code.
			plcVariableTransMode = AdsTransMode.OnChange;
			isConnected = false;
		}

		public TcPlcConnect(IContainer container)
		{
			// Adding to the container lets the container's disposal reach Dispose, which removes
			// the notification.
			container.Add(this);

			InitializeComponent();
			
			// Set default values
			plcVariableCycleTime = 120;
			plcVariableTransMode = AdsTransMode.OnChange;
			isConnected = false;
		}

		#region Control properties
		[Category("TcAds")]
        [Description("Gets or sets the Ads server. Connection to the Ads.")]
		/// <summary>
		/// Gets or sets the Ads server. Connection to the Ads
		/// </summary>
		public TcAdsPlcServer AdsPlcServer
		{
			set 
			{ 
				// Disconnect must run before the field changes, because it deletes the
				// notification by the current server and variable name.
				Disconnect();

				// set new acs server
				adsServerPlc = value;

				Connect();
			}
			get 
			{ 
				return adsServerPlc; 
			}
		}


		[Description("Name of the PLC variable")]
		[Category("TcAds")]
		/// <summary>
		/// Name of the PLC variable
		/// </summary>
		public string PlcVariableName
		{
			set 
			{
				Disconnect();

				// Set new variable name
				plcVariableName = value;

				Connect();
			}
			get 
			{
				return plcVariableName; 
			}
		}

		[DefaultValue(120)]
		[Category("TcAds")]
		[Description("Specifies the minimum update interval the connection handler is updated with")]
		/// <summary>
		/// Specifies the minimum update interval the connection handler is updated with
		/// </summary>
		public int CycleTime
		{
			set 
			{
				Disconnect();

				// The notification is re-registered even when the same cycle time is set again.
				plcVariableCycleTime = value;

				Connect();
			}
			get 
			{ 
				return plcVariableCycleTime; 
			}
		}

		[Description("Specifies if the event should be fired cyclically or only if the variable has changed.")]
		[DefaultValue(AdsTransMode.OnChange)]
		[Category("TcAds")]
		/// <summary>
		/// Specifies if the event should be fired cyclically or only if the variable has changed
		/// </summary>
		public TwinCAT.Ads.AdsTransMode TransMode
		{
			set 
			{
				// Unlike CycleTime, an unchanged mode does not re-register.
				if (plcVariableTransMode != value)
				{
					Disconnect();

					plcVariableTransMode = value;

					Connect();
				}
			}
			get { return plcVariableTransMode; }
		}

		#endregion Control properties

		#region Control events
		[Description("Occurs when the value of the connected PLC variable has changed.")]
		[Category("TcAds")]
		public event TcPlcValueChangedEventHandler ValueChanged
		{
			add
			{
				// The registration holds the combined delegate, so it is removed and added again
				// with the new handler included.
				Disconnect();

				ValueChangedHandler += value;

				Connect();
			}
			remove
			{
				// As with add, the registration is made again for the handlers that remain.
				Disconnect();

				ValueChangedHandler -= value;

				Connect();
			}
		}

		[Description("Gets or sets the object that contains user specific data.")]
		[Category("TcAds")]
		public object ConnectionTag
		{
			set { plcConnectionTag = value; }
			get 
			{ 
				// A null tag reads as an empty string, but Connect passes the stored field. A new
				// tag takes effect only at the next Connect.
				if (plcConnectionTag == null)
					return "";
				else
					return plcConnectionTag; 
			}
		}
		#endregion control events

		private void Connect()
		{
			// Any missing piece skips registration silently. A later setter or handler add
			// retries.
			if ((adsServerPlc != null) && (plcVariableName != null) &&
				(plcVariableName != "") && (ValueChangedHandler != null))
			{
				adsServerPlc.PlcClient.AddPlcDeviceNotification(this, plcVariableName, ValueChangedHandler,
					plcVariableCycleTime, plcVariableTransMode, plcConnectionTag);

				isConnected = true;
			}
		}

		private void Disconnect()
		{
			if ((isConnected) && (adsServerPlc != null) && (plcVariableName != null) && 
				(plcVariableName != "") && (ValueChangedHandler != null))
			{
				adsServerPlc.PlcClient.DeletePlcDeviceNotification(plcVariableName, ValueChangedHandler);

				isConnected = false;
			}
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The notification is removed only on explicit disposal, not from a finalizer.
			if(disposing)
				Disconnect();

			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
	}
}
