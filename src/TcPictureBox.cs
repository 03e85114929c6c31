/*
 * Shows one of two image files in a docked PictureBox according to a boolean PLC variable, and can
 * hide itself when the file for the current state is missing. Changing the server, variable name,
 * cycle time or transmission mode removes the device notification with the old settings and
 * registers a new one through Disconnect and Connect. These two methods share the isConnected flag
 * and the stored handler delegate. Each notification reaches AdsNotificationHandler, which loads
 * the matching image, adjusts visibility and then passes the item on to PlcVarValueChanged
 * subscribers. Setting AlwaysVisible reads the variable once, directly, to decide visibility at
 * that moment.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;         
using System.ComponentModel;

using TwinCAT.Ads;

namespace Privalix.Forms
{
    /// <summary>
    ///		Displays a bitmap depending of the value of the connected Plc variable.
    ///	</summary>	
    [ToolboxBitmap(typeof(TcPictureBox), "Images.TcPictureBox.bmp"), Description("Displays a bitmap depending of the value of the connected Plc variable.")]
    public class TcPictureBox : System.Windows.Forms.UserControl, IAdsPlcConnect
    {
        
        /// <summary>
        /// Required designer variable.
        /// </summary>		
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Docked to fill the whole control in InitializeComponent; notifications replace its Image
        /// and Disconnect clears it.
        /// </summary>
        private System.Windows.Forms.PictureBox pictureBox1;
        
        /// <summary>
        /// Supplies the PLC client; while it is null, Connect registers nothing and AlwaysVisible
        /// hides the control outside the designer.
        /// </summary>
        private TcAdsPlcServer adsPlcServer;

        /// <summary>
        /// Used both to register and to delete the notification, so it must still hold the old name
        /// when Disconnect runs.
        /// </summary>
        private string plcVariableName;
        /// <summary>
        /// Passed to the server as the notification cycle in ms; 120 unless changed.
        /// </summary>
        private int plcVariableCycleTime;
        private TwinCAT.Ads.AdsTransMode plcVariableTransMode;
        /// <summary>
        /// True between a registration and its deletion; keeps Connect from registering twice and
        /// Disconnect from deleting a notification that was never added.
        /// </summary>
        private bool isConnected;

        /// <summary>
        /// Handed to AddPlcDeviceNotification as user data; its setter does not reconnect, so a new
        /// tag reaches the server only at the next Connect.
        /// </summary>
        private object plcConnectionTag;

        /// <summary>
        /// Keeps the exact delegate given to the server, because DeletePlcDeviceNotification is
        /// called with this same instance to remove the registration.
        /// </summary>
        private TcPlcValueChangedEventHandler ValueChangedHandler;
        /// <summary>
        /// Backs the PlcVarValueChanged event; it is invoked after each notification has updated
        /// the picture.
        /// </summary>
        private TcPlcValueChangedEventHandler ValueChangedHandlerExternal;
        #region Constructor/Destructor
        /// <summary>
        /// Constructor of the class
        /// </summary>
        public TcPictureBox()
        {
            // Paints entirely in WM_PAINT into an off-screen buffer, so the repaint caused by
            // resizing is drawn in one step.
            this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
            this.DoubleBuffered = true;
            // Default size of 100 x 50, the same as the inner PictureBox in InitializeComponent.
            this.Size = new System.Drawing.Size(100, 50);
            InitializeComponent();
            
            // Matches the DefaultValue attributes on CycleTime and TransMode: 120 ms, notify on
            // change. No notification exists yet, because the server and variable name are still
            // unset.
            plcVariableCycleTime = 120;
            plcVariableTransMode = AdsTransMode.OnChange;

            isConnected = false;
            this.ResizeRedraw = true;
            // Invalidates on every size change, in addition to ResizeRedraw, so the whole surface
            // repaints.
            this.SizeChanged += new EventHandler(TcPictureBox_SizeChanged);
        }

        private void TcPictureBox_SizeChanged(object sender, System.EventArgs e)
        {
            this.Invalidate();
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
                Disconnect();
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        ///	</summary>		
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(100, 50);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // TcPictureBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox1);
            this.Name = "TcPictureBox";
            this.Size = new System.Drawing.Size(100, 50);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// Paths of the images for the true and false states. An empty or nonexistent path counts
        /// as no image, which hides the control when AlwaysVisible is false.
        /// </summary>
        private string imageLocationIndicatorOn = "";
        private string imageLocationIndicatorOff = "";
        /// <summary>
        /// When true, a missing image never hides the control. When false, a notification whose
        /// image file is absent hides it.
        /// </summary>
        private bool alwaysVisible = true;
        #region Props:
        /// <summary>
        ///		Gets or sets the Ads server. Connection to the Ads.
        ///	</summary>	
        [Category("TcAds"),	Description("Gets or sets the Ads server. Connection to the Ads.")]
        public TcAdsPlcServer AdsPlcServer
        {
            get { return this.adsPlcServer;  }
            set 
            { 
                // Deletes the notification on the old server before replacing it, then registers
                // on the new one. Assigning null leaves the control unregistered with its picture
                // cleared.
                Disconnect();
                adsPlcServer = value;
                Connect();
            }
        }
        /// <summary>
        ///		Gets or sets the name of the PLC variable.
        ///	</summary>	
        [Category("TcAds"),	Description("Gets or sets the name of the PLC variable.")]
        public string PlcVariableName
        {
            get { return plcVariableName;  }
            set { 
                // Order matters: Disconnect must see the old name, because the registration is
                // removed by name. Setting null or an empty string leaves no notification
                // registered.
                Disconnect();
                plcVariableName = value;
                Connect();
            }
        }
        /// <summary>
        ///		The ADS server checks whether the variable has changed after this time interval. Unit is in ms.
        ///	</summary>	
        [Category("TcAds"), DefaultValue(120), Description("The ADS server checks whether the variable has changed after this time interval. Unit is in ms.")]
        public int CycleTime
        {
            get { return plcVariableCycleTime;  }
            set 
            {
                // Reconnects even when the value is unchanged, unlike TransMode, which compares
                // first.
                Disconnect();
                plcVariableCycleTime = value;
                Connect();
            }
        }
        /// <summary>
        /// Specifies if the event should be fired cyclically or only if the variable has changed.
        /// </summary>
        [Category("TcAds"), DefaultValue(AdsTransMode.OnChange), Description("Specifies if the event should be fired cyclically or only if the variable has changed.")]
        public TwinCAT.Ads.AdsTransMode TransMode
        {
            get { return plcVariableTransMode;  }
            set 
            {
                if (plcVariableTransMode != value)
                {
                    Disconnect();
                    plcVariableTransMode = value;
                    Connect();   
                }
            }
        }
        /// <summary>
        ///		Occurs when the value of the connected PLC variable has changed.
        ///	</summary>	
        [Category("TcAds"),	Description("Occurs when the value of the connected PLC variable has changed.")]
        public event Privalix.Forms.TcPlcValueChangedEventHandler PlcVarValueChanged 
        {
            add { this.ValueChangedHandlerExternal += value; }
            remove { this.ValueChangedHandlerExternal -= value; }
        }
        /// <summary>
        ///		Gets or sets the object that contains user specific data.
        ///	</summary>	
        [Category("TcAds"),	Description("Gets or sets the object that contains user specific data.")]
        public object ConnectionTag
        {
            get 
            {
                // Returns an empty string instead of null, but Connect passes the stored field
                // itself, which may be null, to the server.
                if (null == plcConnectionTag)
                {
                    return "";
                }
                else
                {
                    return plcConnectionTag;
                }
            }
            set 
            {
                plcConnectionTag = value;
            }
        }
		/// <summary>
		///		Gets or sets the Size of the control.
		/// </summary>
		[Description("Gets or sets the Size of the control. Only the width component ist evaluated for the control is always a square")]
		public new System.Drawing.Size Size
		{
			// Width and height both go into ClientSize, so this property reports and sets the
			// client area rather than the outer bounds covered by Control.Size.
			get {return this.ClientSize;}
			set {this.ClientSize = new Size(value.Width, value.Height);}
		}
        /// <summary>
        ///		Gets or sets the visibility.
        ///	</summary>	
        [Category("TcAds"), DefaultValue(true), Description("Gets or sets the visibility.")]
        public bool AlwaysVisible
        {
            get { return alwaysVisible; }
            set
            {
                alwaysVisible = value;
                try
                {
                    // A hidden control is shown only when AlwaysVisible is true. A control that is
                    // already visible goes on to the check below only when it is false.
                    if ((alwaysVisible == true) && (this.Visible == false))
                       this.Visible = true;
                    else if ((alwaysVisible == false) && (this.Visible == true))
                    {
                        // Without a server the variable can't be read. The control is then hidden
                        // at run time but stays visible in the designer.
                        if (adsPlcServer == null)
                        {
                            if (!this.DesignMode)
                                this.Visible = false;
                            return;
                        }
                        // Reads the variable synchronously. An unknown symbol, a failed read or a
                        // value that is not a boolean throws and is swallowed by the catch,
                        // leaving visibility unchanged.
                        bool indicatorOn = (bool)adsPlcServer.PlcClient.ReadSymbol(plcVariableName);
                        if (indicatorOn == true)
                        {
                            // Only an empty path hides the control here; the notification handler
                            // instead tests File.Exists.
                            if (String.IsNullOrEmpty(imageLocationIndicatorOn))
                                this.Visible = false;
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(imageLocationIndicatorOff))
                                this.Visible = false;
                        }
                    }
                }
                catch (System.Exception)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// The following things are masked from Dialoguecontructors
        /// </summary>
        #region Properties masked
        /// <summary>
        /// The following properties are coded
        /// for masking them in property dialogue
        /// </summary>
        [Description("The following properties are coded for masking them in property dialogue")]
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set 
            {
                base.BackColor = value;
            }
        }

        /// <summary>
        /// Like BackColor, this and the other masked members only pass through to the base control.
        /// The attributes remove them from the property grid and IntelliSense without changing
        /// behavior.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Image BackgroundImage
        {
            get
            {
                return base.BackgroundImage;
            }
            set
            {
                base.BackgroundImage = value;
            }
        }
        /// <summary>
        ///		Gets or sets the image file the boolean Plc signal is on.
        ///	</summary>
        [Category("TcAds"), DefaultValue(""), RefreshProperties(RefreshProperties.All), Description("Gets or sets the image file the boolean Plc signal is on")]
        public string ImageLocationIndicatorOn
        {
            get { return imageLocationIndicatorOn; }
            // Stores the path only; the picture changes at the next notification, not immediately.
            set { imageLocationIndicatorOn = value; }
        }
        /// <summary>
        ///		Gets or sets the image file the boolean Plc signal is off.
        ///	</summary>
        [Category("TcAds"), DefaultValue(""), RefreshProperties(RefreshProperties.All), Description("Gets or sets the image file the boolean Plc signal is off")]
        public string ImageLocationIndicatorOff
        {
            get { return imageLocationIndicatorOff; }
            set { imageLocationIndicatorOff = value; }
        }
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public new BorderStyle BorderStyle
        {
            get
            {
                return base.BorderStyle;
            }
            set
            {
                base.BorderStyle = value;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
            }
        }		
        #endregion Properties masked
        #endregion

        private void AdsNotificationHandler(object sender, TcAdsNotificationItem notificationItem)
        {
            try
            {
                // A null value clears the picture and returns; the finally block still notifies
                // external subscribers.
                if (notificationItem.PlcObject == null)
                {
                    pictureBox1.Image = null;
                    return;
                }
                // Unboxing throws if the value is not a boolean, so other types end in the catch
                // with the picture unchanged.
                bool indicatorOn = (bool)notificationItem.PlcObject;
                if (indicatorOn == true)
                {
                    // File.Exists is false for an empty path too, so an unset location falls to
                    // the else branch.
                    if (File.Exists(imageLocationIndicatorOn) == true)
                    {
                        if (this.Visible == false)
                            this.Visible = true;
                        // The replaced image is disposed, which frees its handle and its file.
                        Image oldImage = pictureBox1.Image;
                        pictureBox1.Image = Image.FromFile(imageLocationIndicatorOn);
                        if (oldImage != null)
                            oldImage.Dispose();
                    }
                    else
                    {
                        // With AlwaysVisible true, the control keeps showing the previous image.
                        if (alwaysVisible == false)
                            this.Visible = false;
                    }
                }
                else
                {
                    if (File.Exists(imageLocationIndicatorOff) == true)
                    {
                        if (this.Visible == false)
                            this.Visible = true;
                        Image oldImage = pictureBox1.Image;
                        pictureBox1.Image = Image.FromFile(imageLocationIndicatorOff);
                        if (oldImage != null)
                            oldImage.Dispose();
                    }
                    else
                    {
                        if (alwaysVisible == false)
                            this.Visible = false;
                    }
                }
            }
            catch (System.Exception)
            {
                // Load and cast errors are ignored, so the control keeps its last image and
                // visibility.
                return;
            }
            finally
            {
                // The external handler runs after the picture is updated, for every notification.
                if (ValueChangedHandlerExternal != null)
                {
                    ValueChangedHandlerExternal(sender, notificationItem);
                }
            }
        }

        private Color BackgroundImageColor(Image image)
        {
            Bitmap bitmapTemp = new Bitmap(image);
            return bitmapTemp.GetPixel(0, 0);
        }

        #region Ads Notifications
        private void Connect()
        {
            // Registers only when a server is set, the variable name is non-empty and nothing is
            // registered yet. A fresh delegate is created and stored for Disconnect.
            if (adsPlcServer != null && plcVariableName != null && plcVariableName != "" && isConnected == false)
            {
                ValueChangedHandler = new TcPlcValueChangedEventHandler(AdsNotificationHandler);
                adsPlcServer.PlcClient.AddPlcDeviceNotification(this, plcVariableName, ValueChangedHandler, plcVariableCycleTime, plcVariableTransMode, plcConnectionTag);
                isConnected = true;
            }
        }
        private void Disconnect()
        {
            // Clears the picture on every call, even when nothing was registered, so changing a
            // connection property blanks the control until the next notification.
            pictureBox1.Image = null;
            if (adsPlcServer != null && plcVariableName != null && plcVariableName != "" && isConnected == true)
            {
                // Passes the same name and delegate that were used at registration.
                adsPlcServer.PlcClient.DeletePlcDeviceNotification(plcVariableName, ValueChangedHandler);
                isConnected = false;
            }
        }
        #endregion
    }
}
