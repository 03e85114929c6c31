using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using TwinCAT.Ads;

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

	/// <summary>
	/// A Button class to write PLC variables
	/// </summary>
	[ToolboxBitmap(typeof(TcButton), "Images.TcButton.bmp")]
	[Description("Writes a boolean value to the Plc variable when the user clicks it.")]
	public class TcButton : System.Windows.Forms.Button
	{
		/// <summary>
		/// This button has no notifications, so the control never follows the PLC value. Only
		/// Toggle reads it.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Local variables for Attributes
		/// </summary>
		private TcAdsPlcServer adsPlcServer;
		private TcAdsPlcClient adsPlc;

		private string plcVariableName;
		private TcButtonType buttonType;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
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

		/// <summary>
		/// initializes a new instance of the TcButton class with default settings
		/// </summary>
		public TcButton()
		{
			InitializeComponent();
		}

		/// <summary>
		/// initializes a new instance of the TcButton class inside a container
		/// </summary>
		/// <param name="container">Instance of an associated container that supports component sharing</param>
		public TcButton(IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}


		/// <summary>
		/// Get or set the Ads server. Connection to the Ads.
		/// </summary>
		[Description("Gets or sets the Ads server. Connection to the Ads.")]
		[Category("TcAds")]
		public TcAdsPlcServer AdsPlcServer
		{
			get {return this.adsPlcServer;}
			set 
			{
				// No registration happens here, so setting the server only picks up its client.
				// The name and type can be set in any order.
				this.adsPlcServer = value;
				this.adsPlc = null;
				if (this.adsPlcServer!=null)
				{
					adsPlc = adsPlcServer.PlcClient;
				}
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
				this.plcVariableName = value;
			
			}
			get
			{
				return this.plcVariableName;

			}
		}
		/// <summary>
		/// Gets or sets the type of the button.
		/// </summary>
		[Description("Gets or sets the type of the button.")]
		[Category("TcAds")]
		[DefaultValue(typeof(Privalix.Forms.TcButtonType), "Set")]
		public TcButtonType ButtonType
		{
			get{return buttonType;}
			set{buttonType = value;}
		}

		/// <summary>
		/// Will be called when a button has been pressed
		/// </summary>
		/// <param name="e">event argument</param>
		protected override void OnClick(EventArgs e)
		{
			// Only Set, Reset and Toggle act on click. The flank types are handled in the down and
			// up overrides and are ignored here.
			switch(this.buttonType)
			{
				case TcButtonType.Set:
					WriteSymbol(true);
					break;
				case TcButtonType.Reset:
					WriteSymbol(false);
					break;
				case TcButtonType.Toggle:
					bool canRead;
					// Toggle reads first, and if the read fails nothing is written.
					bool val = ReadSymbol(out canRead);
					if (canRead) WriteSymbol(!val);
					break;
			}
			base.OnClick (e);
		}

		/// <summary>
		/// Will be called when the mouse button has been pressed
		/// </summary>
		protected override void OnMouseDown (MouseEventArgs e)
		{
			// PositiveFlank holds true while pressed and writes false on release. NegativeFlank
			// does the reverse.
			if (this.buttonType == TcButtonType.PositiveFlank) WriteSymbol(true);
			if (this.buttonType == TcButtonType.NegativeFlank) WriteSymbol(false);
			base.OnMouseDown (e);
		}

		/// <summary>
		/// Will be called when the mouse button has been released
		/// </summary>
		protected override void OnMouseUp (MouseEventArgs e)
		{
			if (this.buttonType == TcButtonType.PositiveFlank) WriteSymbol(false);
			if (this.buttonType == TcButtonType.NegativeFlank) WriteSymbol(true);
			base.OnMouseUp (e);
		}

		/// <summary>
		/// Will be called when a key has been pressed
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Space mirrors the mouse, so a key press holds the level too. Key repeat sends the
			// same value again while the key is held.
			if (e.KeyCode == Keys.Space)
			{
				if (this.buttonType == TcButtonType.PositiveFlank) WriteSymbol(true);
				if (this.buttonType == TcButtonType.NegativeFlank) WriteSymbol(false);
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Will be called when a key has been released
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Space)
			{
				if (this.buttonType == TcButtonType.PositiveFlank) WriteSymbol(false);
				if (this.buttonType == TcButtonType.NegativeFlank) WriteSymbol(true);
			}
			base.OnKeyUp(e);
		}


		/// <summary>
		/// Read a boolean value from the Plc variable
		/// </summary>
		/// <param name="canRead">Set to true if the Plc variable has been read successfully</param>
		/// <returns>the value of the plc variable</returns>
		private bool ReadSymbol(out bool canRead)
		{
			canRead = false;
			// The server is checked but adsPlc is used. The AdsPlcServer setter keeps the two in
			// step.
			if (adsPlcServer!=null)
			{
				try
				{
						
					// A variable that is not a bool makes the cast throw. The error is reported
					// and canRead stays false.
					bool val = (bool) adsPlc.ReadSymbol(plcVariableName);
					canRead = true;
					return val;
				}
				catch (Exception ex)
				{
					this.adsPlcServer.PlcClient.FireError(this,"",ex);
				}
			}
			// False is also returned on failure, so callers must check canRead before using the
			// value.
			return false;
		}
		/// <summary>
		/// Write a boolean value to the Plc variable
		/// </summary>
		/// <param name="val">the value to write</param>
		private void WriteSymbol(bool val)
		{
			if (this.adsPlcServer!=null)
			{
				try
				{
					adsPlc.WriteSymbol(plcVariableName, val);
				}
				catch(Exception ex)
				{
					this.adsPlcServer.PlcClient.FireError(this,"",ex);
				}
			}
		}
	}
}
