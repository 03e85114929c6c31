/*
 * Declares the contract between PLC-bound controls and an ADS client. IAdsPlcConnect holds what a
 * control needs to subscribe to one variable: server, variable name, cycle time, transmission mode
 * and a user tag. IAdsPlcClient offers notification registration, reads and writes addressed by
 * symbol name or by index group and offset, and symbol lookup. A control registers a
 * TcPlcValueChangedEventHandler through AddPlcDeviceNotification and removes it with
 * DeletePlcDeviceNotification, passing the same variable name and handler instance.
 */
using System;
using System.Collections;

using TwinCAT.Ads;

namespace Privalix.Forms
{
	#region "Delegates"
	/// <summary>
	/// Callback signature for value changes; TcText reads the new value from PlcObject and the
	/// datatype from Symbol on the notification item.
	/// </summary>
	public delegate void TcPlcValueChangedEventHandler(object sender, TcAdsNotificationItem notificationItem);
	#endregion

	#region "Interfaces"
	/// <summary>
	/// Settings a control exposes for its subscription; in TcText, setting the server, variable
	/// name, cycle time or transmission mode removes and re-adds the notification.
	/// </summary>
	public interface IAdsPlcConnect
	{
		TcAdsPlcServer AdsPlcServer { get; set; }
		String PlcVariableName { get; set; }
		int CycleTime { get; set; }
		AdsTransMode TransMode { get; set; }
		object ConnectionTag { get; set; }
	}

	public interface IAdsPlcClient
	{
		/// <summary>
		/// userControl is passed as the owner of the subscription, and connectionTag is user data
		/// handed over with the registration.
		/// </summary>
		bool AddPlcDeviceNotification(object userControl, string plcVariableName, TcPlcValueChangedEventHandler handler, int cycleTime, AdsTransMode transMode, object connectionTag);
		/// <summary>
		/// Callers pass the same name and handler instance they registered, which is why TcText
		/// keeps its handler in a field.
		/// </summary>
		bool DeletePlcDeviceNotification(string plcVariableName, TcPlcValueChangedEventHandler plcVariableHandler);

		object ReadSymbol(string plcVariableName);
		object ReadSymbol(string plcVariableName, out ITcAdsSymbol symbol);
		object ReadSymbol(string plcVariableName, Type type, bool reloadSymbolInfo);
		object ReadAny(string plcVariableName, Type type);
		object ReadAny(string plcVariableName, Type type, int[] args);
		object ReadAny(long indexGroup, long indexOffset, Type type, int[] args);
		int Read(string plcVariableName, ref AdsStream dataStream);
		int Read(long indexGroup, long indexOffset, ref AdsStream dataStream);
		int Read(long indexGroup, long indexOffset, ref AdsStream dataStream, int offset, int length);

		void WriteSymbol(string plcVariableName, object val);
		void WriteSymbol(string plcVariableName, string valueString);
		void WriteSymbol(string plcVariableName, object value, bool reloadSymbolInfo);
		void Write(string plcVariableName, AdsStream dataStream);
		void Write(ITcAdsSymbol symbol, AdsStream dataStream);
		void Write(long indexGroup, long indexOffset, AdsStream dataStream);
		void WriteAny(string plcVariableName, object value);
		void WriteAny(long indexGroup, long indexOffset, object value);
		void WriteAny(long indexGroup, long indexOffset, object value, int[] args);

		ITcAdsSymbol ReadSymbolInfo(string plcVariableName);
		TcAdsSymbolInfo FindSymbol(string plcVariableName);
		IEnumerator GetEnumerator();
		TcAdsSymbolInfo GetFirstSymbol(bool forceReload);
		int GetSymbolCount(bool forceReload);
		TcAdsSymbolInfoCollection GetSymbols(bool forceReload);
	}
	#endregion
}
