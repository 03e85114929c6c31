/*
 * A fixed-size, borderless-toolbox dialog with one text box. Ok and Cancel close it with
 * DialogResult OK or Cancel, Enter and Escape press those buttons, and FindText reads or presets
 * the box.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace Privalix.Forms
{
	/// <summary>
	/// A dialog to enter the text the symbol browser searches for.
	/// </summary>
	public class SymbolFindDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.TextBox textBoxFind;
		private System.Windows.Forms.Label label1;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.textBoxFind = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(122, 38);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = "Ok";
			this.buttonOk.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(203, 38);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// textBoxFind
			// 
			this.textBoxFind.Location = new System.Drawing.Point(76, 9);
			this.textBoxFind.Name = "textBoxFind";
			this.textBoxFind.Size = new System.Drawing.Size(202, 20);
			this.textBoxFind.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "Find what:";
			// 
			// SymbolFindDialog
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(290, 71);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxFind);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "SymbolFindDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Find Symbol";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// initializes a new instance of the SymbolFindDialog class
		/// </summary>
		public SymbolFindDialog(bool allwaysOnTop)
		{
			InitializeComponent();
			// TopMost follows the argument; false keeps the form's default.
			this.TopMost = allwaysOnTop;
		}

		/// <summary>
		/// Gets or sets the text to find.
		/// </summary>
		[Description("Gets or sets the text to find.")]
		[Category("TcAds")]
		public string FindText
		{
			// Reads and writes the text box directly, so a value set before showing appears in it.
			get{return textBoxFind.Text;}
			set{textBoxFind.Text = value;}
		}
	}
}
