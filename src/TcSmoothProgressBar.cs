/*
 * Shows a 0–100-style bar, horizontal or vertical, whose value can follow a PLC variable over ADS.
 * Setting AdsPlcServer and a non-empty PlcVariableName registers AdsNotificationHandler with the
 * server's PlcClient. Each notification converts the PLC value to int and writes it to Value, then
 * forwards the notification to subscribers of ValueChanged. Value repaints only the strip between
 * the old and new bar ends, plus the text area that OnPaint last measured. Changing any connection
 * property removes the old registration before adding a new one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using TwinCAT.Ads;

namespace Privalix.Forms
{
	/// <summary>
	/// ProgressBar
	/// </summary>
	[ToolboxBitmap(typeof(TcSmoothProgressBar),"Images.TcSmoothProgressBar.bmp")]
	[Description("Displays the progress of an operation.")]
	public class TcSmoothProgressBar : System.Windows.Forms.UserControl, IAdsPlcConnect
	{
		private bool style3D = true;
		private int max = 100;
		private int min = 0;
		private int val =0;
		/// <summary>
		/// Holds val as it was before the current Value assignment; the setter uses it to size the
		/// strip to repaint.
		/// </summary>
		private int oldValue = -1;
		private Color barColor = Color.RoyalBlue;
		private string barText = "";
		private SmoothProgressBarType barType = SmoothProgressBarType.Horizontal;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Text bounds measured by the last OnPaint. Value invalidates this area so the number is
		/// redrawn even when the bar end moves elsewhere.
		/// </summary>
		private Rectangle updateTextRect;

		// PLC
		private TcAdsPlcServer adsPlcServer;
		private string plcVariableName;
		private int plcVariableCycleTime;
		private AdsTransMode plcVariableTransMode;
		private bool isConnected;
		private object plcConnectionTag;
		private TcPlcValueChangedEventHandler ValueChangedHandler;
		/// <summary>
		/// Subscribers of the public ValueChanged event. They are kept apart from
		/// ValueChangedHandler, which is the delegate registered with the PLC client.
		/// </summary>
		private TcPlcValueChangedEventHandler ValueChangedHandlerExternal;

		public TcSmoothProgressBar()
		{
			InitializeComponent();
			updateTextRect = ClientRectangle;

			// Set default values
			plcVariableCycleTime = 120;
			plcVariableTransMode = AdsTransMode.OnChange;
			isConnected = false;
		}
		
		protected override void Dispose(bool disposing)
		{
			// Removes the PLC notification before the control is torn down, so no further
			// notifications are routed to AdsNotificationHandler.
			if(disposing)
				Disconnect();

			if(disposing && components!=null)
			{
				components.Dispose();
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
			this.SuspendLayout();
			// 
			// TcSmoothProgressBar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;

			this.Name = "TcSmoothProgressBar";
			this.Size = new System.Drawing.Size(220, 20);
			this.ResumeLayout(false);
		}
		#endregion

		protected override void OnResize(System.EventArgs e) 
		{
			// The bar length scales with the client size, so the whole control is repainted.
			Invalidate();
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			SolidBrush brBar = new SolidBrush(barColor);
			// Fraction of the range filled. With min 0, max 100 and val 25, pc is 0.25, so a
			// 220-pixel-wide bar fills 55 pixels.
			float pc = ((float)(val-min)/(float)(max-min));
			
			Rectangle r = this.ClientRectangle;

			if (barType == SmoothProgressBarType.Horizontal)
			{	
				r.Width = (int)(r.Width*pc);
			}
			else
			{
				int h = r.Height;
				r.Height = (int)(r.Height*pc);
				// The vertical bar grows upward from the bottom edge. With height 20 and pc 0.25,
				// r.Height is 5 and r.Y is 15.
				r.Y = h-r.Height;
			}		
			
			g.FillRectangle(brBar, r);
			
			if (barText != null && barText.Length > 0)
			{
				// BarText is applied as a numeric format string for val, not drawn literally.
				string txt = val.ToString (barText);
				// The width is measured on the format string plus two extra characters, which
				// leaves margin around the formatted number.
				SizeF sf = g.MeasureString (barText+"XX", this.Font);
				float tx, ty;
			
				tx = (this.ClientRectangle.Width-sf.Width)/2;
				ty = (this.ClientRectangle.Height-sf.Height)/2;

				updateTextRect = ClientRectangle;
				updateTextRect.X = (int)tx;
				updateTextRect.Y = (int)ty;
				updateTextRect.Width = (int)sf.Width;
				updateTextRect.Height = (int)sf.Height;
				
				SolidBrush brText = new SolidBrush(this.ForeColor);
				g.DrawString(txt, this.Font, brText,tx,ty);
				brText.Dispose();
			}

			Draw3DBorder(g);

			brBar.Dispose();
			g.Dispose();
		}

		/// <summary>
		/// Gets or sets the text
		/// </summary>
		public string BarText
		{
			set 
			{ 
				if (barText != value)
				{
					barText = value;
					Invalidate();
				}
			}
			get { return barText; }
		}

        [Description("Gets or sets the type.")]
		[DefaultValue(true)]
		/// <summary>
		/// Gets or sets the type
		/// </summary>
		public bool Style3D
		{
			set 
			{ 
				if (style3D != value)
				{
					style3D = value;
					Invalidate();
				}
			}
			get { return style3D; }
		}

        [Description("Gets or sets the type.")]
		[DefaultValue(SmoothProgressBarType.Horizontal)]
		/// <summary>
		/// Gets or sets the type
		/// </summary>
		public SmoothProgressBarType Type
		{
			set 
			{ 
				if (barType != value)
				{
					barType = value;
					Invalidate();
				}
			}
			get { return barType; }
		}

		[Description("Gets or sets the minimum value.")]
		[DefaultValue(0)]
		public int Minimum
		{
			set 
			{ 
				if (min == value)
					return;

				if (value < 0)
					min = 0;

				// Together with Maximum, this keeps min strictly below max, so the max-min
				// divisions in OnPaint and Value never divide by zero.
				if ( 0 <= value && value < max)
					min = value;

				// Raising the minimum to or past the maximum moves the maximum up to the new
				// value. Setting Minimum to 150 while max is 100 gives max 150 and min 149.
				if (max <= value)
				{
					max = value;
					min = max - 1;
				}

				if (val < min)
					val = min;

				Invalidate();
			}
			get { return min; }
		}

		[Description("Gets or sets the maximum value.")]
		[DefaultValue(100)]
		public int Maximum
		{
			set 
			{ 
				if (max == value)
					return;

				if (value < 1)
					max = 1;

				// Int32.MaxValue is not stored, so max keeps its previous value in that case.
				if ( 0 < value && value < Int32.MaxValue)
					max = value;

				// Lowering the maximum to or below the minimum pulls the minimum down to one below
				// it.
				if (max <= min)
				{
					min = max - 1;
				}

				if (val > max)
					val = max;

				Invalidate();
			}
			get { return max; }
		}

		[Description("Gets or sets the value.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Value
		{
			set 
			{ 
				oldValue = val;

				// The comparison uses the unclamped input. A value beyond the range that differs
				// from val still runs the clamping and repaint steps below.
				if (oldValue == value)
					return;

				if (value < min)
					val = min;
				else if (value > max)
					val = max;
				else
					val = value;

				if (barType == SmoothProgressBarType.Horizontal)
				{	
					Rectangle r1 = ClientRectangle;
					Rectangle r2 = ClientRectangle;

					float pc = ((float)(val-min)/(float)(max-min));
					r1.Width = (int)(r1.Width*pc);

					pc = ((float)(oldValue-min)/(float)(max-min));
					r2.Width = (int)(r2.Width*pc);
					
					Rectangle inv = new Rectangle();

					// Only the strip between the old and new bar ends is invalidated. With width
					// 220, range 0..100, old 40 and new 60, r2 is 88 wide and r1 is 132 wide. That
					// gives X 88 and width 44, and Inflate widens it to X 87 and width 46.
					if (r1.Width > r2.Width)
					{					
						inv.X = r2.Size.Width;
						inv.Width = r1.Width - r2.Width;
					}
					else
					{					
						inv.X = r1.Size.Width;
						inv.Width = r2.Width - r1.Width;
					}

					inv.Height = this.Height;

					inv.Inflate(1,0);

					this.Invalidate(inv);

					if (barText != null && barText.Length > 0){
						this.Invalidate(updateTextRect);
					}
				}
				else
				{					
					Rectangle r1 = ClientRectangle;
					Rectangle r2 = ClientRectangle;

					float pc = ((float)(val-min)/(float)(max-min));
					r1.Height = (int)(r1.Height*pc);

					pc = ((float)(oldValue-min)/(float)(max-min));
					r2.Height = (int)(r2.Height*pc);
				
					Rectangle inv = new Rectangle();

					// For a vertical bar the changed band sits above the shorter bar. With height
					// 100, old 40 and new 60, Y is 40 and the height is 20. Inflate makes it Y 39
					// and height 22.
					if (r1.Height < r2.Height)
					{					
						inv.Y = this.ClientRectangle.Height-r2.Size.Height;
						inv.Height 	= r2.Height - r1.Height;						
					}
					else
					{					
						inv.Y = this.ClientRectangle.Height-r1.Size.Height;
						inv.Height = r1.Height - r2.Height;
					}
					
					inv.Width = this.Width;

					inv.Inflate(0,1);

					this.Invalidate(inv);

					if (barText != null && barText.Length > 0){
						this.Invalidate(updateTextRect);
					}
				}
			}
			get { return val; }
		}

        [Description("Gets or sets the color of the bar.")]
		/// <summary>
		/// Gets or sets the color of the bar
		/// </summary>
		public Color ProgressBarColor
		{
			set 
			{ 
				barColor = value;
				Invalidate();
			}
			get { return barColor; }
		}

		#region Control properties
		[Description("Gets or sets the Ads server. Connection to the Ads.")]
		[Category("TcAds")]
		/// <summary>
		/// Gets or sets the Ads server. Connection to the Ads
		/// </summary>
		public TcAdsPlcServer AdsPlcServer
		{
			set 
			{ 
				// The old registration is removed from the previous server before the field
				// changes. Connect then registers on the new server, if the name is also set.
				Disconnect();

				// set new acs server
				adsPlcServer = value;

				Connect();
			}
			get 
			{ 
				return adsPlcServer; 
			}
		}

		[Category("TcAds")]
		[Description("Gets or sets the name of the PLC variable")]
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

		//////////////////////////////////////////////////////////////////////
		// CycleTime
		//////////////////////////////////////////////////////////////////////
		[Description("The ADS server checks whether the variable has changed after this time interval. Unit is in ms.")]
		[Category("TcAds")]
		[DefaultValue(120)]
		/// <summary>
		/// Specifies the minimum update interval the connection handler is updated with
		/// </summary>
		public int CycleTime
		{
			set 
			{
				// Unlike TransMode, this setter re-registers even when the cycle time is
				// unchanged.
				Disconnect();

				plcVariableCycleTime = value;

				Connect();
			}
			get 
			{ 
				return plcVariableCycleTime; 
			}
		}

		//////////////////////////////////////////////////////////////////////
		// AdsTransMode
		//////////////////////////////////////////////////////////////////////
		[Category("TcAds")]
		[DefaultValue(AdsTransMode.OnChange)]
		[Description("Specifies if the event should be fired cyclically or only if the variable has changed.")]
		/// <summary>
		/// Specifies if the event should be fired cyclically or only if the variable has changed
		/// </summary>
		public TwinCAT.Ads.AdsTransMode TransMode
		{
			set 
			{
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
		//////////////////////////////////////////////////////////////////////
		// ConnectionTag
		//////////////////////////////////////////////////////////////////////
		[Description("Gets or sets the object that contains user specific data.")]
		[Category("TcAds")]
		public object ConnectionTag
		{
			// The tag is only passed to the PLC client by Connect. A new tag takes effect at the
			// next re-registration.
			set { plcConnectionTag = value; }
			get 
			{ 
				// A null tag is reported as an empty string, while Connect passes the raw field.
				if (plcConnectionTag == null)
					return "";
				else
					return plcConnectionTag; 
			}
		}

		//////////////////////////////////////////////////////////////////////
		// ValueChanged
		//////////////////////////////////////////////////////////////////////
		[Description("Occurs when the value of the connected PLC variable has changed.")]
		[Category("TcAds")]
		/// <summary>
		/// Is triggered when value of PLC variable has been changed
		/// </summary>
		public event TcPlcValueChangedEventHandler ValueChanged
		{
			add
			{
				// Subscribing here does not touch the PLC registration. The control registers its
				// own handler and forwards each notification to these subscribers.
				ValueChangedHandlerExternal += value;
			}
			remove
			{
				ValueChangedHandlerExternal -= value;
			}
		}

		//////////////////////////////////////////////////////////////////////
		// AdsNotificationHandler
		//////////////////////////////////////////////////////////////////////
		private void AdsNotificationHandler(object sender, TcAdsNotificationItem notificationItem)
		{
			// Get PLC value directly
			object obj = notificationItem.PlcObject;

			// Set control value
			if (obj == null)
				Value = 0;
			else
				switch (notificationItem.Symbol.Datatype)
				{
					// Each boxed PLC value is unboxed as its exact CLR type before conversion to
					// int, since unboxing to a different type throws. The Value setter then clamps
					// the result to min..max.
					case AdsDatatypeId.ADST_INT8:
						Value = (sbyte)obj;
						break;

					case AdsDatatypeId.ADST_INT16:
						Value = (short)obj;
						break;

					case AdsDatatypeId.ADST_INT32:
						Value = (int)obj;
						break;

					case AdsDatatypeId.ADST_INT64:
						Value = (int)(long)obj;
						break;

					case AdsDatatypeId.ADST_UINT8:
						Value = (byte)obj;
						break;

					case AdsDatatypeId.ADST_UINT16:
						Value = (ushort)obj;
						break;

					case AdsDatatypeId.ADST_UINT32:
						Value = (int)(uint)obj;
						break;

					case AdsDatatypeId.ADST_UINT64:
						Value = (int)(ulong)obj;
						break;
					
					// Floating-point values are truncated toward zero, so 42.9 becomes 42.
					case AdsDatatypeId.ADST_REAL32:
						Value = (int)(float)obj;
						break;

					case AdsDatatypeId.ADST_REAL64:
						Value = (int)(double)obj;
						break;
					
					// A boolean maps to 1 or 0.
					case AdsDatatypeId.ADST_BIT:
						Value = (bool)obj ? 1:0;
						break;

					// Other datatypes leave the bar's value unchanged. The notification is still
					// forwarded to the external subscribers after the switch.
					default:
						break;
				}

			// fire ValueChanged event again
			if (ValueChangedHandlerExternal != null)
				ValueChangedHandlerExternal(sender, notificationItem);
		}

		//////////////////////////////////////////////////////////////////////
		// Connect
		//////////////////////////////////////////////////////////////////////
		private void Connect()
		{
			// The isConnected check prevents a second registration for the same control. A fresh
			// delegate is created and stored, so Disconnect can delete exactly the one that was
			// added.
			if ((adsPlcServer != null) && (plcVariableName != null) &&  
				(plcVariableName != "") && !isConnected)
			{
				ValueChangedHandler = new TcPlcValueChangedEventHandler(AdsNotificationHandler);
				adsPlcServer.PlcClient.AddPlcDeviceNotification(this, plcVariableName, ValueChangedHandler, 
					plcVariableCycleTime, plcVariableTransMode, plcConnectionTag);

				isConnected = true;
			}
		}

		//////////////////////////////////////////////////////////////////////
		// Disconnect
		//////////////////////////////////////////////////////////////////////
		private void Disconnect()
		{
			if ((adsPlcServer != null) && (plcVariableName != null) &&
				(plcVariableName != "") && isConnected)
			{
				// The bar is reset before unregistering. Value clamps the 0 up to min if min is
				// positive.
				Value = 0;

				adsPlcServer.PlcClient.DeletePlcDeviceNotification(plcVariableName, ValueChangedHandler);

				isConnected = false;
			}
		}
		#endregion Control events
		/// <summary>
		/// Dark gray top and left edges with white bottom and right edges give a sunken look.
		/// Offsetting by the 1-pixel pen width keeps the right and bottom lines inside the client
		/// area.
		/// </summary>
		private void Draw3DBorder(Graphics g)
		{
			if(style3D)
			{
				//Draws a 3d rectangle around the bar.
				int penWidth=(int)Pens.White.Width;

				g.DrawLine(Pens.DarkGray, new Point(ClientRectangle.Left,ClientRectangle .Top),
					new Point(ClientRectangle.Width-penWidth,ClientRectangle.Top));
				g.DrawLine(Pens.DarkGray, new Point(ClientRectangle.Left,ClientRectangle .Top),
					new Point(ClientRectangle.Left,ClientRectangle.Height-penWidth));
				g.DrawLine(Pens.White, new Point(ClientRectangle.Left,ClientRectangle.Height-penWidth)
					,new Point(ClientRectangle.Width-penWidth,ClientRectangle.Height-penWidth));
				g.DrawLine(Pens.White, new Point(ClientRectangle.Width-penWidth,ClientRectangle .Top),
					new Point(ClientRectangle.Width-penWidth,ClientRectangle.Height-penWidth));
			}
		}
	}
}
