/*
 * Shows the TwinCAT system state and the PLC state as colored text in a small control. Setting
 * AdsPlcServer subscribes two handlers to the events of the server's PlcClient, and each handler
 * turns the reported AdsState into a word and a background color. Setting the property to null
 * detaches those handlers and resets both state labels. Dispose does the same reset, so the client
 * stops calling into the control.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TwinCAT.Ads;

namespace Privalix.Forms
{
    /// <summary> Control for visualization of the operational state of the TwinCAT system.</summary>
    [ToolboxBitmap(typeof(TcSystemState), "Images.TcSystemState.bmp")]
    [DescriptionAttribute("Displays the status of the TwinCAT system.")]
    public class TcSystemState : System.Windows.Forms.UserControl
	{
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelPLC;
        private System.Windows.Forms.Label labelTcRunning;
        private System.Windows.Forms.Label labelPlcRunning;
        private System.Windows.Forms.Label labelTwinCAT;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox7;

		/// <summary>Texts displayed for the states of the TwinCAT system and the PLC.</summary>
		public string[] TcSystemStateStr = new string[] {"-",
															"STOP",
															"CONFIG",
															"RUN"};
		/// <summary>Texts displayed as caption of the PLC state.</summary>
		public string[] TcPLCStateStr = new string[] {"-",
														"PLC",
														"PLC (Remote)"};
		private TcAdsPlcServer adsPlcServer;
		/// <summary>
		/// Cached PlcClient of adsPlcServer: the object whose events are subscribed, and the one to
		/// unsubscribe from on the next assignment.
		/// </summary>
		private TcAdsPlcClient adsPlc;
		/// <summary> Constructor of the class. Creates an instance of a TcSystemState control.</summary>
		public TcSystemState()
		{
			InitializeComponent();
		}

		/// <summary>Clean up any resources being used.</summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Detaches the handlers from the client, which would otherwise keep this control
				// alive and call into its disposed labels.
				AdsPlcServer = null;
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.labelTwinCAT = new System.Windows.Forms.Label();
            this.labelPLC = new System.Windows.Forms.Label();
            this.labelTcRunning = new System.Windows.Forms.Label();
            this.labelPlcRunning = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox7 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).BeginInit();
            this.SuspendLayout();
            // 
            // labelTwinCAT
            // 
            this.labelTwinCAT.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTwinCAT.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTwinCAT.ForeColor = System.Drawing.Color.White;
            this.labelTwinCAT.Location = new System.Drawing.Point(3, 2);
            this.labelTwinCAT.Name = "labelTwinCAT";
            this.labelTwinCAT.Size = new System.Drawing.Size(125, 12);
            this.labelTwinCAT.TabIndex = 2;
            this.labelTwinCAT.Text = "TwinCAT";
            // 
            // labelPLC
            // 
            this.labelPLC.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPLC.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPLC.ForeColor = System.Drawing.Color.White;
            this.labelPLC.Location = new System.Drawing.Point(3, 18);
            this.labelPLC.Name = "labelPLC";
            this.labelPLC.Size = new System.Drawing.Size(125, 13);
            this.labelPLC.TabIndex = 2;
            this.labelPLC.Text = "PLC";
            // 
            // labelTcRunning
            // 
            this.labelTcRunning.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTcRunning.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTcRunning.ForeColor = System.Drawing.Color.White;
            this.labelTcRunning.Location = new System.Drawing.Point(135, 0);
            this.labelTcRunning.Name = "labelTcRunning";
            this.labelTcRunning.Size = new System.Drawing.Size(63, 16);
            this.labelTcRunning.TabIndex = 1;
            this.labelTcRunning.Text = "-";
            this.labelTcRunning.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelPlcRunning
            // 
            this.labelPlcRunning.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPlcRunning.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPlcRunning.ForeColor = System.Drawing.Color.White;
            this.labelPlcRunning.Location = new System.Drawing.Point(135, 16);
            this.labelPlcRunning.Name = "labelPlcRunning";
            this.labelPlcRunning.Size = new System.Drawing.Size(63, 16);
            this.labelPlcRunning.TabIndex = 1;
            this.labelPlcRunning.Text = "-";
            this.labelPlcRunning.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.Location = new System.Drawing.Point(0, 16);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(198, 1);
            this.pictureBox1.TabIndex = 10;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox7
            // 
            this.pictureBox7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox7.BackColor = System.Drawing.Color.White;
            this.pictureBox7.Location = new System.Drawing.Point(134, 0);
            this.pictureBox7.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox7.Name = "pictureBox7";
            this.pictureBox7.Size = new System.Drawing.Size(1, 32);
            this.pictureBox7.TabIndex = 11;
            this.pictureBox7.TabStop = false;
            // 
            // TcSystemState
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(57)))), ((int)(((byte)(85)))), ((int)(((byte)(148)))));
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.labelPlcRunning);
            this.Controls.Add(this.labelTcRunning);
            this.Controls.Add(this.pictureBox7);
            this.Controls.Add(this.labelPLC);
            this.Controls.Add(this.labelTwinCAT);
            this.Name = "TcSystemState";
            this.Size = new System.Drawing.Size(198, 32);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary> Gets or sets the Ads server connection.
        /// </summary>
        [Description("Gets or sets the Ads Plc server. Connection to the Ads.")]
        [CategoryAttribute("TcAds")]
        public TcAdsPlcServer AdsPlcServer
        {
            get
            {
                return adsPlcServer;
            }
            set
            {
                // Unsubscribes from the previous client first, so a reassignment does not leave
                // the old client updating this control or register the handlers twice when the
                // same server is set again. Removing a new delegate instance works because
                // delegates compare by target and method.
                if (adsPlc != null)
                {
                    adsPlc.TcAdsSystemStateChanged -= new TcAdsStateChangedEventHandler(adsPlc_TcSystemIsRunning);
                    adsPlc.TcAdsClientStateChanged -= new TcAdsStateChangedEventHandler(adsPlc_TcClientIsRunning);
                }
                if (value != null)
                {
                    adsPlcServer = value;
                    adsPlc = adsPlcServer.PlcClient;
                    adsPlc.TcAdsSystemStateChanged += new TcAdsStateChangedEventHandler(adsPlc_TcSystemIsRunning);
                    adsPlc.TcAdsClientStateChanged += new TcAdsStateChangedEventHandler(adsPlc_TcClientIsRunning);
                }
                else
                {
                    adsPlcServer = value;
                    adsPlc = null;
                    // Index 0 ("-") marks an unknown state, and the label takes the control's own
                    // background; labelPLC keeps whatever caption it last showed.
                    this.labelTcRunning.Text = TcSystemStateStr[0];
                    this.labelTcRunning.BackColor = this.BackColor;
                    this.labelPlcRunning.Text = TcSystemStateStr[0];
                    this.labelPlcRunning.BackColor = this.BackColor;
                }
            }
        }

        /// <summary>
        /// Uses the TcSystemStateStr entries by position: Config gives index 2 with light blue, Run
        /// gives index 3 with green, and every other state, Stop included, gives index 1 with red.
        /// </summary>
        private void adsPlc_TcSystemIsRunning(TwinCAT.Ads.AdsState state)
        {
            if (state == AdsState.Config)
            {   // Konfig-Mode
                this.labelTcRunning.Text = TcSystemStateStr[2];
                this.labelTcRunning.BackColor = Color.LightBlue;
            }
            else if (state == AdsState.Run)
            {   // Run-Mode
                this.labelTcRunning.Text = TcSystemStateStr[3];
                this.labelTcRunning.BackColor = Color.FromArgb(0, 153, 0);
            }
            else // Stop-Mode
            {
                this.labelTcRunning.Text = TcSystemStateStr[1];
                this.labelTcRunning.BackColor = Color.Red;
            }
        }
        private void adsPlc_TcClientIsRunning(TwinCAT.Ads.AdsState state)
        {
            // The caption switches to the remote text when the client reports a non-empty
            // ClientNetId, and to the plain PLC text otherwise.
            if (adsPlc.ClientNetId.Length != 0)
            {
                this.labelPLC.Text = TcPLCStateStr[2];
            }
            else
            {
                this.labelPLC.Text = TcPLCStateStr[1];
            }
            // Start and Run are both shown as running; any other state counts as stopped, so a
            // state such as Config shows red here.
            if (state == AdsState.Start || state == AdsState.Run)
            {   // Run-Mode
                this.labelPlcRunning.Text = TcSystemStateStr[3];
                this.labelPlcRunning.BackColor = Color.FromArgb(0, 153, 0);
            }
            else        // Stop-Mode
            {
                this.labelPlcRunning.Text = TcSystemStateStr[1];
                this.labelPlcRunning.BackColor = Color.Red;
            }
        }
	}
}
