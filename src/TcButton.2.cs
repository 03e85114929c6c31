using System;
using System.Windows.Forms;
using TwinCAT.Ads;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;

namespace Privalix.Forms
{
	#region "Enums" (TcButtonType)
	public delegate void TcErrorEventHandler(object sender, string msg, Exception ex);
	public delegate void TcAdsStateChangedEventHandler(AdsState state);
	/// <summary>
	/// Set is 0 and the others follow as 1 to 4.
	/// </summary>
	public enum TcButtonType { Set = 0, Reset, Toggle, PositiveFlank, NegativeFlank };
	#endregion

}
