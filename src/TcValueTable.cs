using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TwinCAT.Ads;

namespace Privalix.Forms
{
    /// <summary>
    /// Control to display a collection of items where each item can be connected as well as a value connectable.
    /// </summary>
    [ToolboxBitmap(typeof(TcValueTable), "Images.TcValueTable.bmp")]
	[DescriptionAttribute("Displays a collection of items connected by the AdsPlcServer.")]
	public class TcValueTable : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView lvData;

		/// <summary>
		/// Every per-column array holds maxDataCols + 2 entries: index 0 is the row number, 1 the
		/// description, and 2 to 6 the data columns.
		/// </summary>
		const int maxDataCols = 5;
        private byte captionIdx = 2;
		private string[]  columnText		    = new string[maxDataCols + 2] {"Nr.", "Description", // 0, 1
																				"Var1", "Var2", "Var3", "Var4", "Var5"};
		private int[]	  columnWidth		    = new int[maxDataCols + 2]    {35, 100,  // 0, 1           
                                                                                100, 100 , 100, 100, 100};
		private HorizontalAlignment[] 
			              columnAlignment	    = new HorizontalAlignment[maxDataCols + 2] 
                                                                                {HorizontalAlignment.Right, HorizontalAlignment.Left, // 0, 1
																				HorizontalAlignment.Right, HorizontalAlignment.Right, HorizontalAlignment.Right, HorizontalAlignment.Right, HorizontalAlignment.Right};

		/// <summary>
		/// Entries 0 and 1 stay "-" because those columns are not bound to a variable. Entry n (n
		/// &gt;= 2) belongs to tcPlcConnect[n - 2].
		/// </summary>
		private string[]  plcVariableName   = new string[maxDataCols + 2] {"-", "-", 
																				 "", "", "", "", ""};
		private string[]  formatString      = new string[maxDataCols + 2] {"-", "-", 
																				 "", "", "", "", ""};

		private TcAdsPlcServer adsPlcServer;
		private TcPlcConnect[] tcPlcConnect;
		private string[] descString;

        /// <summary>
        /// Delegate for double clicking event.
        /// </summary>
        /// <param name="plcVarValue">string containing values delivered by the double click event.</param>
        public delegate void DoubleClickListEventHandler(string plcVarValue);

        /// <summary>Occures when the control is double clicked.</summary>
        public event DoubleClickListEventHandler DoubleClickList;

        /// <summary>
        /// Constructor for TcValueTable.
        /// </summary>
		public TcValueTable()
		{
			// Field initializers have already run here, so maxCols (7) and maxRows (100) are set
			// before the columns and descriptions are built.
			InitializeComponent();
            
			lvData.Clear();
			// The headers are built once from the arrays. Replacing an array later through the
			// plural properties does not rebuild them.
			for (int i=0; i<maxCols; i++)
			{
                lvData.Columns.Add(columnText[i], columnWidth[i], columnAlignment[i]);
			}
			tcPlcConnect = new TcPlcConnect[maxDataCols];
			for (int i =0; i < maxDataCols; i++)
			{
				tcPlcConnect[i]					= new TcPlcConnect();
				// The tag is the connector's position, so the one shared handler can find its
				// column as tag + 2.
				tcPlcConnect[i].ConnectionTag	= i;
				tcPlcConnect[i].ValueChanged	+= new TcPlcValueChangedEventHandler(tcPlcConnect_ValueChanged);
			}

			// Descriptions are stored apart from the rows, because rows only appear when the first
			// value array arrives.
			descString = new string[maxRows];
			for (int i=0; i<maxRows; i++)
				descString[i] = "";
		}


        /// <summary>
        /// Replace the description of a specific row with a given string.
        /// </summary>
        /// <param name="row">Index of the row</param>
        /// <param name="str">Description to set for the specific row</param>
		public void Description(int row, string str)
		{
			// Row numbers are 1-based as shown in column 0. Row 0 and negative rows both address
			// the first row.
			row--;
			if (row < 0)
				row = 0;
			// Rows above maxRows are not stored, so rows created later show an empty description.
			// The text is still written if that row already exists.
			if (row < maxRows)
				descString[row] = str;
			// If the row does not exist yet, nothing is written here. UpdateItems picks up the
			// stored text when it creates the row.
			SetListViewText(row, 1, str);
		}

        /// <summary>
        /// Gets or sets the caption index. Defines the column to be set.
        /// </summary>
        [Category("Tc")]
        [Description("The caption index. Set this to a value of 0 up to 6 to change the corresponding caption's properties.")]
        [RefreshProperties(RefreshProperties.All)]
        [Browsable(true)]
        public byte CaptionIndex
        {
            get { return captionIdx; }
            // Values of 7 or more are ignored silently. A byte is never negative. Set this before
            // any of the scalar column properties, because they all act on the column it selects.
            set { if (captionIdx != value && 0 <= value && value < maxCols)
                    captionIdx = value; }
        }

        /// <summary>
        /// The maximum rows being possibly displayed in the table.
        /// </summary>
        private int maxRows = 100;

        /// <summary>
        /// The total number of controlled columns.
        /// </summary>
        private int maxCols = 7;

        #region Scalar columns

        /// <summary>
        /// Gets or sets the width of the currently addressed column.
        /// </summary>
        [Category("Tc")]
        [Description("Gets or sets the width of the column.")]
        public int ColumnWidth
        {
            get { return columnWidth[captionIdx]; }
            set {   
                columnWidth[captionIdx] = value;
                if (lvData.Columns.Count > 0 && lvData.Columns[captionIdx] != null)
                    lvData.Columns[captionIdx].Width = value; }
        }

        /// <summary>
        /// Gets or sets the width of all columns at once.
        /// </summary>
        [Browsable(false)]
        public int[] ColumnWidths
        {
            get { return columnWidth; }
            set { columnWidth = value; }
        }

        /// <summary>
        /// Gets or sets the description of the currently addressed column.
        /// </summary>
        [Category("Tc")]
        [Description("Gets or sets the description of the column.")]
        public string ColumnText
        {
            get { return columnText[captionIdx]; }
            set { 
                columnText[captionIdx] = value; 
                // Setting the text before the header exists only updates the array, which the
                // constructor reads.
                if (lvData.Columns.Count > captionIdx && lvData.Columns[captionIdx] != null)
                    lvData.Columns[captionIdx].Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of all columns at once. The number of columns is independend from the maximally displayable columns.
        /// </summary>
        [Browsable(false)]
        public string[] ColumnTexts
        {
            get { return columnText; }
            set { columnText = value; }
        }

        /// <summary>
        /// Gets or sets the alignment of the currently addressed column.
        /// </summary>
        [Category("Tc")]
        [Description("Gets or sets the alignment of the column.")]
        public HorizontalAlignment ColumnAlignment
        {
            get { return columnAlignment[captionIdx]; }
            set { columnAlignment[captionIdx] = value; 
                if (lvData.Columns.Count > captionIdx && lvData.Columns[captionIdx] != null)
                    lvData.Columns[captionIdx].TextAlign = value; }
        }

        /// <summary>
        /// Gets or sets the alignment of all columns at once.
        /// </summary>
        [Browsable(false)]
        public HorizontalAlignment[] ColumnAlignments
        {
            get { return columnAlignment; }
            set { columnAlignment = value; }
        }

        #endregion

        #region Scalar plc variables

        /// <summary>
        /// Gets or sets the name of the Plc variable of the currently addressed column.
        /// </summary>
        [Category("Tc")]
        [Description("Gets or sets the name of the Plc variable.")]
        public string PlcVariableName
        {
            get { return plcVariableName[captionIdx]; }
            set {
                // Columns 0 and 1 ignore a name. Assigning the current name again does nothing, so
                // the connector is not set twice.
                if (captionIdx > 1 && plcVariableName[captionIdx] != value)
                {
                    plcVariableName[captionIdx] = value;
                    if (captionIdx >= 2 && captionIdx < maxCols)
		                tcPlcConnect[captionIdx-2].PlcVariableName = value; 
                }
            }
        }

        /// <summary>
        /// Gets or sets the Plc variable names of all columns at once.
        /// </summary>
        [Browsable(false)]
        public string[] PlcVariableNames
        {
            get { return plcVariableName; }
            // The array must hold at least maxDataCols + 2 entries, since entries 2 to 6 go to the
            // five connectors.
            set { plcVariableName = value;
                for (int i=0; i<maxDataCols; i++)
		            tcPlcConnect[i].PlcVariableName = plcVariableName[i+2];
            }
        }
        #endregion

        #region General compatibility to ListView

        /// <summary>Gets or sets the table's background color.</summary>
        public Color TableBackColor
        {
            get { return lvData.BackColor; }
            set { lvData.BackColor = value; }
        }

        /// <summary>Gets or sets the table's font.</summary>
        public Font TableFont
        {
            get { return lvData.Font; }
            set { lvData.Font = value; }
        }

        /// <summary>Gets or sets the flag: items to select as full row in the table.</summary>
        public bool FullRowSelect
        {
            get { return lvData.FullRowSelect; }
            set { lvData.FullRowSelect = value; }
        }

        /// <summary>Gets or sets the flag: draw grid lines.</summary>
        public bool GridLines
        {
            get { return lvData.GridLines; }
            set { lvData.GridLines = value; }
        }

        #endregion

        #region Tc compatibility

        /// <summary>
        /// Gets or sets the Ads server. Connection to the Ads.
        /// </summary>
        [Category("Tc")]
        [Description("Gets or sets the Ads server. Connection to the Ads.")]
        public TcAdsPlcServer AdsPlcServer
        {
            get { return adsPlcServer; }
            set { adsPlcServer = value; 
                for (int i = 0; i < maxDataCols; i++)
                {
                    // Names are pushed again before the server, so every connector already has its
                    // variable when it gets the server.
                    tcPlcConnect[i].PlcVariableName = plcVariableName[i + 2];
                    tcPlcConnect[i].AdsPlcServer = adsPlcServer;
                }
            }
        }

        /// <summary>
        /// Gets or sets the format string to be used displaying each variable of the currently addressed column. 
        /// </summary>
        [DescriptionAttribute("Gets or sets the format string the variable is output with.")]
        [CategoryAttribute("Tc")]
        public string FormatString
        {
            get
            {
                return formatString[captionIdx];
            }

            set
            {
                // Only data columns take a format. A change applies from the next notification on;
                // text already shown is not reformatted.
                if (captionIdx > 1)
                    formatString[captionIdx] = value;    
            }
        }

        /// <summary>
        /// Gets or sets the format strings to be used displaying each variable. 
        /// </summary>
        [Browsable(false)]
        public string[] FormatStrings
        {
            get { return formatString; }
            set { formatString = value; }
        }

        private void lvData_DoubleClick(object sender, EventArgs e)
        {
            if (DoubleClickList != null)
                DoubleClickList(lvData.FocusedItem.SubItems[2].Text);
        }
        #endregion
        #region communication to the plc
        private void tcPlcConnect_ValueChanged(object sender, TcAdsNotificationItem notificationItem)
        {
            try
            {
                // Any exception from conversion or display is swallowed, so a bad notification
                // leaves the column's old values in place.
                string[] valStr;
                int idx = (int)notificationItem.ConnectionTag;
                // Example: connector tag 0 fills column 2, and tag 4 fills column 6.
                ConvertToStringArray(notificationItem.PlcObject, out valStr, idx + 2);
                UpdateItems(idx + 2, valStr);
            }
            catch
            { }
        }

        private void ConvertToStringArray(object plcObject, out string[] valArr, int col)
        {
            int i;

            // Null and unsupported types give an empty array, which leaves the table unchanged.
            valArr = new string[0];

            if (plcObject == null) return;

            Type type = plcObject.GetType();
            if (type == typeof(bool[]))
            {
                // Booleans ignore the column's format string.
                bool[] var = (bool[])plcObject;
                valArr = new string[var.GetLength(0)];
                for (i = 0; i < var.GetLength(0); i++)
                    valArr[i] = var[i].ToString();
                return;
            }
            if (type == typeof(byte[]))
            {
                byte[] var = (byte[])plcObject;
                valArr = new string[var.GetLength(0)];
                for (i = 0; i < var.GetLength(0); i++)
                    valArr[i] = var[i].ToString(formatString[col]);
                return;
            }
            if (type == typeof(Int16[]))
            {
                Int16[] var = (Int16[])plcObject;
                valArr = new string[var.GetLength(0)];
                for (i = 0; i < var.GetLength(0); i++)
                    valArr[i] = var[i].ToString(formatString[col]);
                return;
            }
            if (type == typeof(Int32[]))
            {
                Int32[] var = (Int32[])plcObject;
                valArr = new string[var.GetLength(0)];
                for (i = 0; i < var.GetLength(0); i++)
                    valArr[i] = var[i].ToString(formatString[col]);
                return;
            }
            if (type == typeof(UInt16[]))
            {
                UInt16[] var = (UInt16[])plcObject;
                valArr = new string[var.GetLength(0)];
                for (i = 0; i < var.GetLength(0); i++)
                    valArr[i] = var[i].ToString(formatString[col]);
                return;
            }
            if (type == typeof(UInt32[]))
            {
                UInt32[] var = (UInt32[])plcObject;
                valArr = new string[var.GetLength(0)];
                for (i = 0; i < var.GetLength(0); i++)
                    valArr[i] = var[i].ToString(formatString[col]);
                return;
            }
            if (type == typeof(float[]))
            {
                float[] var = (float[])plcObject;
                valArr = new string[var.GetLength(0)];
                for (i = 0; i < var.GetLength(0); i++)
                    valArr[i] = var[i].ToString(formatString[col]);
                return;
            }
            if (type == typeof(double[]))
            {
                double[] var = (double[])plcObject;
                valArr = new string[var.GetLength(0)];
                for (i = 0; i < var.GetLength(0); i++)
                    valArr[i] = var[i].ToString(formatString[col]);
                return;
            }
            if (type == typeof(string[]))
            {
                // Strings are shown as received, without the format string.
                valArr = (string[])plcObject;
                return;
            }
            return;
        }

        private void UpdateItems(int col, string[] var)
        {
            lvData.BeginUpdate();
            lvData.SuspendLayout();

            int numRows = var.Length;
            // Rows are only ever added, never removed. If a later array is shorter, the rows past
            // its end keep their old values. Example: 3 rows and a 5-element array add rows 4 and
            // 5.
            if (lvData.Items.Count < var.GetLength(0))
            {
                for (int i = lvData.Items.Count; i < var.GetLength(0); i++)
                {
                    // A new row gets its 1-based number and stored description. It also gets five
                    // empty data cells, so any column from 2 to 6 can be written no matter which
                    // variable arrives first.
                    ListViewItem lvi = new ListViewItem((i + 1).ToString());
                    lvData.Items.Add(lvi);
                    if (i < descString.GetLength(0))
                        lvi.SubItems.Add(descString[i]);
                    else
                        lvi.SubItems.Add("");
                    lvi.SubItems.Add("");
                    lvi.SubItems.Add("");
                    lvi.SubItems.Add("");
                    lvi.SubItems.Add("");
                    lvi.SubItems.Add("");
                }
            }

            if (var.Length > lvData.Items.Count)
                numRows = lvData.Items.Count;
            for (int i = 0; i < numRows; i++)
                if (lvData.Items[i].SubItems[col].Text != var[i])
                    lvData.Items[i].SubItems[col].Text = var[i];

            lvData.ResumeLayout();
            lvData.EndUpdate();
        }

        private bool SetListViewText(int nItem, int nSubItem, string text)
        {
            if (0 <= nItem && nItem < lvData.Items.Count &&
                0 <= nSubItem && nSubItem < lvData.Items[0].SubItems.Count)
            {
                if (lvData.Items[nItem].SubItems[nSubItem].Text != text)
                    lvData.Items[nItem].SubItems[nSubItem].Text = text;
                return true;
            }
            return false;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Disposing the connectors deletes their device notifications.
				foreach (TcPlcConnect connect in tcPlcConnect)
					connect.Dispose();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lvData = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // lvData
            // 
            this.lvData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvData.FullRowSelect = true;
            this.lvData.GridLines = true;
            this.lvData.Location = new System.Drawing.Point(0, 0);
            this.lvData.Name = "lvData";
            this.lvData.Size = new System.Drawing.Size(251, 261);
            this.lvData.TabIndex = 0;
            this.lvData.UseCompatibleStateImageBehavior = false;
            this.lvData.View = System.Windows.Forms.View.Details;
            this.lvData.DoubleClick += new System.EventHandler(this.lvData_DoubleClick);
            // 
            // TcValueTable
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lvData);
            this.Name = "TcValueTable";
            this.Size = new System.Drawing.Size(251, 261);
            this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
