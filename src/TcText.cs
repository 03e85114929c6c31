/*
 * A WinForms user control that shows one PLC variable in a titled box. It works either as a
 * read-only display fed by an ADS notification or, in input mode, as a text box whose text the "#"
 * button writes to the variable. Setting the server, variable name, cycle time, transmission mode
 * or IsInput calls Disconnect and then Connect, and the isConnected flag keeps at most one
 * registration. Notifications format the value into the label and are then passed on to
 * ValueChanged subscribers. TextResize recomputes the layout and the value font size from the
 * control's height.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using TwinCAT.Ads;

namespace Privalix.Forms
{
	/// <summary>
	/// Displays a value on a text field connected by ADS. Raises an event if the value changes.
	/// </summary>
	[Description("Displays a value on a text field connected by ADS. Raises an event if the value changes.")]
	[ToolboxBitmap(typeof(TcText), "Images.TcText.bmp")]
	public class TcText : UserControl, IAdsPlcConnect
	{
		private System.ComponentModel.IContainer components = null;

		private TcAdsPlcServer adsPlcServer;

		private string plcVariableName;
		private int plcVariableCycleTime;
		private AdsTransMode plcVariableTransMode;
		private string formatString;
		/// <summary>
		/// True while a notification is registered; it stops Connect from registering twice and
		/// Disconnect from deleting one that was never added.
		/// </summary>
		private bool isConnected;
		private bool isInput;
		private object plcConnectionTag;

		/// <summary>
		/// Holds the delegate given to AddPlcDeviceNotification, so Disconnect can pass the same
		/// instance to DeletePlcDeviceNotification.
		/// </summary>
		private TcPlcValueChangedEventHandler ValueChangedHandler;
		/// <summary>
		/// Backing delegate for the ValueChanged event; it is invoked after the label has been
		/// updated.
		/// </summary>
		private TcPlcValueChangedEventHandler ValueChangedHandlerExternal;

		#region "Dispose"

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Removes the notification registered by Connect before the control's resources are
			// released.
			if (disposing)
			{
				Disconnect();
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region "Windows Form Designer generated code"
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelTitle = new System.Windows.Forms.Label();
			this.buttonChangeValue = new System.Windows.Forms.Button();
			this.labelPlcValue = new System.Windows.Forms.Label();
			this.textBoxPlcValue = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(57)))), ((int)(((byte)(85)))), ((int)(((byte)(148)))));
			this.labelTitle.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelTitle.ForeColor = System.Drawing.Color.White;
			this.labelTitle.Location = new System.Drawing.Point(0, 0);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(143, 17);
			this.labelTitle.TabIndex = 0;
			this.labelTitle.Text = "label1";
			// 
			// buttonChangeValue
			// 
			this.buttonChangeValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonChangeValue.Location = new System.Drawing.Point(102, 17);
			this.buttonChangeValue.Name = "buttonChangeValue";
			this.buttonChangeValue.Size = new System.Drawing.Size(41, 47);
			this.buttonChangeValue.TabIndex = 2;
			this.buttonChangeValue.Text = "#";
			this.buttonChangeValue.UseVisualStyleBackColor = true;
			this.buttonChangeValue.Visible = false;
			this.buttonChangeValue.Click += new System.EventHandler(this.buttonChangeValue_Click);
			// 
			// labelPlcValue
			// 
			this.labelPlcValue.BackColor = System.Drawing.Color.White;
			this.labelPlcValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.labelPlcValue.Font = new System.Drawing.Font("Arial", 33.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelPlcValue.Location = new System.Drawing.Point(0, 17);
			this.labelPlcValue.Name = "labelPlcValue";
			this.labelPlcValue.Size = new System.Drawing.Size(143, 48);
			this.labelPlcValue.TabIndex = 0;
			// 
			// textBoxPlcValue
			// 
			this.textBoxPlcValue.BackColor = System.Drawing.Color.White;
			this.textBoxPlcValue.Font = new System.Drawing.Font("Arial", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBoxPlcValue.Location = new System.Drawing.Point(0, 17);
			this.textBoxPlcValue.Name = "textBoxPlcValue";
			this.textBoxPlcValue.Size = new System.Drawing.Size(143, 48);
			this.textBoxPlcValue.TabIndex = 1;
			this.textBoxPlcValue.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxPlcValue_Validating);
			// 
			// TcText
			// 
			this.Controls.Add(this.buttonChangeValue);
			this.Controls.Add(this.labelPlcValue);
			this.Controls.Add(this.textBoxPlcValue);
			this.Controls.Add(this.labelTitle);
			this.Name = "TcText";
			this.Size = new System.Drawing.Size(143, 65);
			this.Resize += new System.EventHandler(this.TextResize);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private Label labelTitle;
		private Button buttonChangeValue;
		private Label labelPlcValue;
		private TextBox textBoxPlcValue;
		#endregion

		#region "Constructors"
		public TcText()
		{
			InitializeComponent();

			labelTitle.Text = "Title";

			labelPlcValue.Visible = true;
			labelPlcValue.Text = "";
			textBoxPlcValue.Text = "0";
			textBoxPlcValue.Visible = false;

			// These defaults match the DefaultValue attributes on CycleTime (120 ms) and
			// TransMode, so the designer does not serialize them when they are unchanged.
			plcVariableCycleTime = 120;
			plcVariableTransMode = AdsTransMode.OnChange;

			formatString = "";
			isConnected = false;
			isInput = false;
		}
		#endregion
	
		#region "Properties"
		/// <summary>
		/// Gets or sets the Ads server. Connection to the Ads.
		/// </summary>
		[Category("TcAds"), Description("Gets or sets the Ads server. Connection to the Ads.")]
		public TcAdsPlcServer AdsPlcServer
		{
			get
			{
				return adsPlcServer;
			}
			set
			{
				// Disconnect runs while the old server is still stored, so the notification is
				// removed from the server it was added to.
				Disconnect();
				adsPlcServer = value;
				Connect();
			}
		}


		/// <summary>
		/// Gets or sets the name of the PLC variable
		/// </summary>
		[Category("TcAds"), Description("Gets or sets the name of the PLC variable")]
		public string PlcVariableName
		{
			get
			{
				return plcVariableName;
			}
			set
			{
				// Disconnect runs before the name changes, so the old name and handler are used
				// for the delete.
				Disconnect();
				plcVariableName = value;
				Connect();
			}
		}

		/// <summary>
		/// The ADS server checks whether the variable has changed after this time interval. Unit is in ms.
		/// </summary>
		[Category("TcAds"), DefaultValue(120)]
		[Description("The ADS server checks whether the variable has changed after this time interval. Unit is in ms.")]
		public int CycleTime
		{
			get
			{
				return plcVariableCycleTime;
			}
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
		[Category("TcAds"), DefaultValue(AdsTransMode.OnChange),
		Description("Specifies if the event should be fired cyclically or only if the variable has changed.")]
		public AdsTransMode TransMode
		{
			get
			{
				return plcVariableTransMode;
			}
			set
			{
				// Unlike the other connection setters, an unchanged mode returns early and keeps
				// the existing subscription.
				if (plcVariableTransMode == value)
				{
					return;
				}
				Disconnect();
				plcVariableTransMode = value;
				Connect();
			}
		}

		/// <summary>
		/// Gets or sets the object that contains user specific data.
		/// </summary>
		[Category("TcAds"), Description("Gets or sets the object that contains user specific data.")]
		public object ConnectionTag
		{
			get
			{
				// The getter reports null as an empty string, but Connect passes the raw field, so
				// a null tag reaches the client as null. Setting the tag does not reconnect; a new
				// value is only used at the next Connect.
				if (plcConnectionTag == null)
				{
					return "";
				}
				return plcConnectionTag;
			}
			set
			{
				plcConnectionTag = value;
			}
		}


		/// <summary>
		/// Occurs when the value of the connected PLC variable has changed.
		/// </summary>
		[Category("TcAds"), Description("Occurs when the value of the connected PLC variable has changed.")]
		public event TcPlcValueChangedEventHandler ValueChanged
		{
			add
			{
				ValueChangedHandlerExternal += value;
			}
			remove
			{
				ValueChangedHandlerExternal -= value;
			}
		}


		/// <summary>
		/// Gets or sets the format string the variable is output with.
		/// </summary>
		[Category("TcAds"), Description("Gets or sets the format string the variable is output with.")]
		public string FormatString
		{
			get
			{
				return formatString;
			}
			set
			{
				formatString = value;
			}
		}

		public bool IsInput
		{
			get
			{
				return isInput;
			}
			set
			{
				// Input mode holds no notification, so switching mode disconnects and connects
				// again; Connect registers only in display mode.
				Disconnect();
				isInput = value;
				Connect();

				// The text box and the button replace the label in the same place, because
				// TextResize gives both the same bounds.
				if (isInput)
				{
					buttonChangeValue.Visible = true;
					textBoxPlcValue.Visible = true;
					labelPlcValue.Visible = false;
				}
				else
				{
					buttonChangeValue.Visible = false;
					textBoxPlcValue.Visible = false;
					labelPlcValue.Visible = true;
				}
			}
		}

		public String Title
		{
			get
			{
				return labelTitle.Text;
			}
			set
			{
				labelTitle.Text = value;
			}
		}

		public Color TitleBackColor
		{
			get
			{
				return labelTitle.BackColor;
			}
			set
			{
				labelTitle.BackColor = value;
			}
		}

		public Color TitleForeColor
		{
			get
			{
				return labelTitle.ForeColor;
			}
			set
			{
				labelTitle.ForeColor = value;
			}
		}

		public bool TitleVisible
		{
			get
			{
				return labelTitle.Visible;
			}
			set
			{
				labelTitle.Visible = value;
				labelTitle.Height = 17;

				if (labelTitle.Visible)
				{
					labelTitle.Height = 17;
					// Lays the control out again with the new title height; a hidden title has
					// height 0, so the value area fills the control. TextResize ignores its
					// arguments, so passing null is fine.
					TextResize(null, null);
				}
				else
				{
					labelTitle.Height = 0;
					TextResize(null, null);
				}
			}
		}

		public ContentAlignment TitleAlignment
		{
			get
			{
				return labelTitle.TextAlign;
			}
			set
			{
				labelTitle.TextAlign = value;
			}
		}

		/// <summary>
		/// Hidden from designer serialization, so text set at design time is not saved;
		/// notifications overwrite it at run time.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public String LabelText
		{
			get
			{
				return labelPlcValue.Text;
			}
			set
			{
				labelPlcValue.Text = value;
			}
		}

		public ContentAlignment LabelAlignment
		{
			get
			{
				return labelPlcValue.TextAlign;
			}
			set
			{
				labelPlcValue.TextAlign = value;
			}
		}

		public Color TextBackColor
		{
			// The getter reads only the label, while the setter keeps the label and the text box
			// in the same color.
			get
			{
				return labelPlcValue.BackColor;
			}
			set
			{
				textBoxPlcValue.BackColor = value;
				labelPlcValue.BackColor = value;
			}
		}

		public Color TextForeColor
		{
			get
			{
				return labelPlcValue.ForeColor;
			}
			set
			{
				labelPlcValue.ForeColor = value;
				textBoxPlcValue.ForeColor = value;
			}
		}

		public String TextText
		{
			get
			{
				return textBoxPlcValue.Text;
			}
			set
			{
				textBoxPlcValue.Text = value;
			}
		}

		public Font TextFont
		{
			get
			{
				return textBoxPlcValue.Font;
			}
			set
			{
				// Only the family and style last: the next TextResize rebuilds the font at a size
				// derived from the height and copies it to both controls.
				textBoxPlcValue.Font = value;
				labelPlcValue.Font = value;
			}
		}

		public HorizontalAlignment TextAlignment
		{
			get
			{
				return textBoxPlcValue.TextAlign;
			}
			set
			{
				textBoxPlcValue.TextAlign = value;
			}
		}

		#endregion

		
		#region "Events"
		private void TextResize(object sender, EventArgs e)
		{
			// Stacks the value area under the title; for example, a height of 65 with a 17 px
			// title gives a 48 px value area at top 17.
			labelPlcValue.Top = labelTitle.Top + labelTitle.Height;
			labelPlcValue.Height = this.Height - labelTitle.Height;

			/*
			 * Resize the value text, -4 is just estimated to get it to fit good into the available space
			 */
			float size;
			// The pixel font size is the value area height minus a margin, for example 48 − 4 = 44
			// px in display mode or 48 − 11 = 37 px in input mode, with a floor of 8 px for very
			// small controls.
			if (IsInput)
			{
				size = labelPlcValue.Height - 11;
			}
			else
			{
				size = labelPlcValue.Height - 4;
			}

			if (size < 8)
			{
				size = 8;
			}
			// Built from the text box font's family and style, so TextFont decides those; the
			// result is copied back to the text box below.
			labelPlcValue.Font = new Font(textBoxPlcValue.Font.FontFamily, size, textBoxPlcValue.Font.Style, GraphicsUnit.Pixel);

			labelTitle.Width = this.Width;
			labelPlcValue.Width = this.Width;
			// The text box overlays the label exactly, so switching IsInput swaps the two in
			// place.
			textBoxPlcValue.Top = labelPlcValue.Top;
			textBoxPlcValue.Left = labelPlcValue.Left;
			textBoxPlcValue.Height = labelPlcValue.Height;
			textBoxPlcValue.Width = labelPlcValue.Width;
			textBoxPlcValue.Font = labelPlcValue.Font;
			// Only the button's vertical extent is fitted; its width and right anchor come from
			// the designer.
			buttonChangeValue.Top = labelPlcValue.Top;
			buttonChangeValue.Height = labelPlcValue.Height;
		}

		private void buttonChangeValue_Click(object sender, EventArgs e)
		{
			// Writes only in input mode with a server and a variable name set; isConnected is
			// false there because Connect never registers in input mode. In any other state a
			// configuration error is shown instead of writing.
			if ((adsPlcServer != null) && (plcVariableName != null) && (plcVariableName != "") && (!isConnected) && (IsInput))
			{
				try
				{
					// Sends the typed text unchanged through the string overload, and any
					// exception is shown in a message box instead of propagating.
					adsPlcServer.PlcClient.WriteSymbol(plcVariableName, textBoxPlcValue.Text);
				}
				catch (Exception ee)
				{
					MessageBox.Show(ee.Message, "Error writing PLC value", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			else
			{
				MessageBox.Show("Unable to write value to PLC variable: " + plcVariableName, "Configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void textBoxPlcValue_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Raises this control's own Validating event with the text box's CancelEventArgs, so
			// handlers on the control take part in the text box's validation.
			base.OnValidating(e);
		}


		#endregion

		#region "Methods"
		private void AdsNotificationHandler(object sender, TcAdsNotificationItem notificationItem)
		{
			// Symbol.Datatype decides how the boxed value is unboxed; each cast below expects the
			// boxed type to match that datatype.
			Object val = notificationItem.PlcObject;
			AdsDatatypeId type = notificationItem.Symbol.Datatype;

			// A null value clears the label, except for BIT, which shows Convert.ToString(false),
			// that is "False".
			if (val == null)
			{
				if (type == AdsDatatypeId.ADST_STRING)
				{
					this.labelPlcValue.Text = "";
				}
				else if (type == AdsDatatypeId.ADST_BIT)
				{
					this.labelPlcValue.Text = Convert.ToString(false);
				}
				else
				{
					this.LabelText = "";
				}
			}
			else
			{
				// Numeric values use FormatString; for example, "0.00" shows a REAL32 of 3.14159
				// as 3.14, and an empty format gives the default ToString output.
				switch (type)
				{
					case AdsDatatypeId.ADST_INT8:
						this.labelPlcValue.Text = ((sbyte)val).ToString(formatString);
						break;
					case AdsDatatypeId.ADST_INT16:
						this.labelPlcValue.Text = ((Int16)val).ToString(formatString);
						break;
					case AdsDatatypeId.ADST_INT32:
						this.labelPlcValue.Text = ((Int32)val).ToString(formatString);
						break;
					case AdsDatatypeId.ADST_INT64:
						this.labelPlcValue.Text = ((Int64)val).ToString(formatString);
						break;
					case AdsDatatypeId.ADST_UINT8:
						this.labelPlcValue.Text = ((Byte)val).ToString(formatString);
						break;
					case AdsDatatypeId.ADST_UINT16:
						this.labelPlcValue.Text = ((UInt16)val).ToString(formatString);
						break;
					case AdsDatatypeId.ADST_UINT32:
						this.labelPlcValue.Text = ((UInt32)val).ToString(formatString);
						break;
					case AdsDatatypeId.ADST_UINT64:
						this.labelPlcValue.Text = ((UInt64)val).ToString(formatString);
						break;
					case AdsDatatypeId.ADST_REAL32:
						this.labelPlcValue.Text = ((Single)val).ToString(formatString);
						break;
					case AdsDatatypeId.ADST_REAL64:
						this.labelPlcValue.Text = ((Double)val).ToString(formatString);
						break;
					case AdsDatatypeId.ADST_STRING:
						this.labelPlcValue.Text = Convert.ToString((String)val);
						break;
					case AdsDatatypeId.ADST_BIT:
						this.labelPlcValue.Text = Convert.ToString((bool)val);
						break;
					// Other datatypes leave the previous text in place, but subscribers are still
					// notified below.
					default:
						break;
				}
			}


			// Forwarded with the original sender and item once the label has been updated.
			if (ValueChangedHandlerExternal != null)
			{
				ValueChangedHandlerExternal(sender, notificationItem);
			}
		}

		private void Connect()
		{
			// Registers only in display mode, with a server, a non-empty name and no registration
			// already in place.
			if ((adsPlcServer != null) && (plcVariableName != null) && (plcVariableName != "") && (!IsInput) && (!isConnected))
			{
				ValueChangedHandler = new TcPlcValueChangedEventHandler(AdsNotificationHandler);
				adsPlcServer.PlcClient.AddPlcDeviceNotification(this, plcVariableName, ValueChangedHandler, plcVariableCycleTime, plcVariableTransMode, plcConnectionTag);
				// The flag is set after the call, so if AddPlcDeviceNotification throws,
				// isConnected stays false.
				isConnected = true;
			}
		}

		private void Disconnect()
		{
			if ((adsPlcServer != null) && (plcVariableName != null) && (plcVariableName != "") && (isConnected))
			{
				// Clears the shown value so that no stale reading stays after unsubscribing;
				// nothing is cleared when no notification was registered.
				this.labelPlcValue.Text = "";
				adsPlcServer.PlcClient.DeletePlcDeviceNotification(plcVariableName, ValueChangedHandler);
				isConnected = false;
			}

		}
		#endregion

	}


}
