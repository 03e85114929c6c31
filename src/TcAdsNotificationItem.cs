using TwinCAT.Ads;

namespace Privalix.Forms
{
	/// <summary>
	/// Stores Ads configuration
	/// </summary>
	public class TcAdsNotificationItem
	{
		/// <summary>
		/// Ads notification handle.
		/// </summary>
		public int NotificationHandle;
		/// <summary>
		/// Name of the PLC variable bound to the control
		/// </summary>
		public string Name;
		/// <summary>
		/// The ADS server checks whether the variable has changed after this time interval.
		/// </summary>
		public int CycleTime;
		/// <summary>
		/// Specifies if the event should be fired cyclically or only if the variable
		/// has changed.
		/// </summary>
		public AdsTransMode TransMode;
		/// <summary>
		/// Reference to a TcPlcValueChangedEventHandler, which will be called
		/// when the PLC variable has changed.
		/// </summary>
		public TcPlcValueChangedEventHandler ValueChangedEvent;
		/// <summary>
		/// User specific object.
		/// </summary>
		public object ConnectionTag;
		/// <summary>
		/// Current content of the PLC variable.
		/// </summary>
		public object PlcObject;
		/// <summary>
		/// The user control, which controls the PLC variable.
		/// </summary>
		public object UserControl;
		/// <summary>
		/// Symbol information of the PLC variable.
		/// </summary>
		public ITcAdsSymbol Symbol;
		/// <summary>
		/// The TwinCAT.Ads.AdsNotificationEventArgs passed to the
		/// TcAdsClient.AdsNotificationEx handler.
		/// </summary>
		public AdsNotificationEventArgs NotificationEventArgs;

		/// <summary>
		/// initializes a new instance of the TcAdsNotificationItem class with default settings
		/// </summary>
		public TcAdsNotificationItem()
		{
		}
		/// <summary>
		/// initializes a new instance of the TcAdsNotificationItem class with the given parameters
		/// </summary>
		/// <param name="userControl">the specified user control</param>
		/// <param name="plcVarName">the name of the PLC variable</param>
		/// <param name="plcVarHandler">the event handler for the PLC variable</param>
		/// <param name="cycleTime">the cycle time of the PLC variable</param>
		/// <param name="transMode">the transmit mode for the PLC variable</param>
		/// <param name="plcConnectionTag">the connectionTag for a plc notification</param>
		public TcAdsNotificationItem(
			object userControl,
			string plcVarName,
			TcPlcValueChangedEventHandler plcVarHandler,
			int cycleTime,
			AdsTransMode transMode,
			object plcConnectionTag)
		{
			// NotificationHandle stays 0 here, and Symbol, PlcObject and NotificationEventArgs
			// stay null. The controls' handlers read Symbol.Datatype whenever PlcObject is not
			// null, so Symbol must be filled before such an item is delivered.
			this.UserControl = userControl;
			this.Name = plcVarName;
			this.ValueChangedEvent = plcVarHandler;
			this.CycleTime = cycleTime;
			this.TransMode = transMode;
			this.ConnectionTag = plcConnectionTag;
		}
		/// <summary>
		/// initializes a new instance of the TcAdsNotificationItem class with the given parameters
		/// </summary>
		/// <param name="userControl">the specified user control</param>
		/// <param name="plcVarName">the name of the PLC variable</param>
		/// <param name="plcVarHandler">the event handler for the PLC variable</param>
		/// <param name="cycleTime">the cycle time of the PLC variable</param>
		/// <param name="transMode">the transmit mode for the PLC variable</param>
		/// <param name="plcVarHandle">the notification handle for the plc variable</param>
		/// <param name="plcVarSymbol">the symbol for the plc variable</param>
		/// <param name="plcConnectionTag">the connectionTag for a plc notification</param>
		public TcAdsNotificationItem(
			object userControl,
			string plcVarName,
			TcPlcValueChangedEventHandler plcVarHandler,
			int cycleTime,
			AdsTransMode transMode,
			int plcVarHandle,
			ITcAdsSymbol plcVarSymbol,
			object plcConnectionTag)
		{
			// This constructor also takes the handle and symbol. PlcObject and
			// NotificationEventArgs are still null and must be set before delivery. The fields are
			// public and are not validated.
			this.UserControl = userControl;
			this.Name = plcVarName;
			this.ValueChangedEvent = plcVarHandler;
			this.CycleTime = cycleTime;
			this.TransMode = transMode;
			this.NotificationHandle = plcVarHandle;
			this.Symbol = plcVarSymbol;
			this.ConnectionTag = plcConnectionTag;
		}
	}
}
