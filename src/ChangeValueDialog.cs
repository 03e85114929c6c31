/*
 * Shows a PLC variable's current value and lets the user enter a new one, which the caller reads
 * back from PlcValue once ShowDialog returns OK. The caller sets PlcVariable and PlcValue after
 * construction, because their setters write into the controls that InitializeComponent creates. A
 * boolean-looking value swaps the free-text box for a True/False radio pair. On Ok, buttonOk_Click
 * stores the edited value in plcValue and closes with DialogResult.OK; Cancel leaves it unchanged.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Privalix.Forms
{
	/// <summary>
	/// A dialog to change a plc variable value.
	/// </summary>
	public class ChangeValueDialog : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.TextBox textBoxNewValue;
		private System.Windows.Forms.RadioButton radioButtonTrue;
		private System.Windows.Forms.RadioButton radioButtonFalse;
		private System.Windows.Forms.Label labelVariableName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxOldValue;

		private string plcVariable;
		/// <summary>
		/// Keeps the value passed in until Ok overwrites it with the user's entry.
		/// </summary>
		private string plcValue;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.textBoxNewValue = new System.Windows.Forms.TextBox();
			this.radioButtonTrue = new System.Windows.Forms.RadioButton();
			this.radioButtonFalse = new System.Windows.Forms.RadioButton();
			this.labelVariableName = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxOldValue = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// buttonOk
			// 
			this.buttonOk.Location = new System.Drawing.Point(122, 90);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = "Ok";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(203, 90);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// textBoxNewValue
			// 
			this.textBoxNewValue.Location = new System.Drawing.Point(76, 60);
			this.textBoxNewValue.Name = "textBoxNewValue";
			this.textBoxNewValue.Size = new System.Drawing.Size(202, 20);
			this.textBoxNewValue.TabIndex = 1;
			// 
			// radioButtonTrue
			// 
			this.radioButtonTrue.AutoSize = true;
			this.radioButtonTrue.Location = new System.Drawing.Point(138, 61);
			this.radioButtonTrue.Name = "radioButtonTrue";
			this.radioButtonTrue.Size = new System.Drawing.Size(47, 17);
			this.radioButtonTrue.TabIndex = 5;
			this.radioButtonTrue.TabStop = true;
			this.radioButtonTrue.Text = "True";
			this.radioButtonTrue.UseVisualStyleBackColor = true;
			// 
			// radioButtonFalse
			// 
			this.radioButtonFalse.AutoSize = true;
			this.radioButtonFalse.Location = new System.Drawing.Point(79, 61);
			this.radioButtonFalse.Name = "radioButtonFalse";
			this.radioButtonFalse.Size = new System.Drawing.Size(50, 17);
			this.radioButtonFalse.TabIndex = 4;
			this.radioButtonFalse.TabStop = true;
			this.radioButtonFalse.Text = "False";
			this.radioButtonFalse.UseVisualStyleBackColor = true;
			// 
			// labelVariableName
			// 
			this.labelVariableName.AutoSize = true;
			this.labelVariableName.Location = new System.Drawing.Point(12, 9);
			this.labelVariableName.Name = "labelVariableName";
			this.labelVariableName.Size = new System.Drawing.Size(22, 13);
			this.labelVariableName.TabIndex = 6;
			this.labelVariableName.Text = "xxx";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 38);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(55, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Old value:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 60);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(61, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "New value:";
			// 
			// textBoxOldValue
			// 
			this.textBoxOldValue.Location = new System.Drawing.Point(76, 35);
			this.textBoxOldValue.Name = "textBoxOldValue";
			this.textBoxOldValue.ReadOnly = true;
			this.textBoxOldValue.Size = new System.Drawing.Size(202, 20);
			this.textBoxOldValue.TabIndex = 9;
			// 
			// ChangeValueDialog
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(290, 123);
			this.ControlBox = false;
			this.Controls.Add(this.textBoxOldValue);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.labelVariableName);
			this.Controls.Add(this.radioButtonTrue);
			this.Controls.Add(this.radioButtonFalse);
			this.Controls.Add(this.textBoxNewValue);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "ChangeValueDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Write Value";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// initializes a new instance of the ChangeValueDialog class
		/// </summary>
		public ChangeValueDialog(bool allwaysOnTop)
		{
			InitializeComponent();
			DialogResult = DialogResult.None;
			// The radio pair stays hidden until the PlcValue setter sees a boolean word.
			radioButtonTrue.Visible = false;
			radioButtonFalse.Visible = false;
			this.TopMost = allwaysOnTop;
		}


		/// <summary>
		/// Gets or sets the Plc variable name.
		/// </summary>
		[Description("Gets or sets the Plc variable name.")]
		[Category("TcAds")]
		public string PlcVariable
		{
			get{return plcVariable;}
			set
			{
				plcVariable = value;
				labelVariableName.Text = value;
			}
		}

		/// <summary>
		/// Gets or sets the Plc value.
		/// </summary>
		[Description("Gets or sets the Plc value.")]
		[Category("TcAds")]
		public string PlcValue
		{
			get{return plcValue;}
			set
			{
				plcValue = value;
				textBoxOldValue.Text = value;
				textBoxNewValue.Text = value;
				// ToUpper makes the match case-insensitive: "wahr" or "True" both check
				// radioButtonTrue and hide the text box. PlcValue must not be null, since ToUpper
				// is called on it.
				if (plcValue.ToUpper().CompareTo("TRUE") == 0 || plcValue.ToUpper().CompareTo("WAHR") == 0)
				{
					textBoxNewValue.Visible = false;
					radioButtonTrue.Visible = true;
					radioButtonFalse.Visible = true;
					radioButtonTrue.Checked = true;
				}
				if (plcValue.ToUpper().CompareTo("FALSE") == 0 || plcValue.ToUpper().CompareTo("FALSCH") == 0)
				{
					textBoxNewValue.Visible = false;
					radioButtonTrue.Visible = true;
					radioButtonFalse.Visible = true;
					radioButtonFalse.Checked = true;
				}
			}
		}

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			// Which control is visible decides where the new value comes from, so the radio pair
			// wins only for boolean values.
			if (textBoxNewValue.Visible)
				plcValue = textBoxNewValue.Text;
			else
				plcValue = (radioButtonTrue.Checked? true.ToString() : false.ToString());
			// Setting DialogResult before Close lets ShowDialog's caller tell Ok from Cancel.
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}
	}
}
