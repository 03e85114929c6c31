/*
 * Shows the PLC symbols of a TwinCAT runtime as a tree and lets the user search them, inspect them
 * and write their values, all through the server in AdsPlcServer. Loading walks the client's
 * symbol list and builds each node with its sub-symbols recursively, keeping only names that start
 * with the upper-cased toolbar text when that text is not empty. Find and Find Next share
 * searchString and search the tree from the selected node. Hovering a node starts a timer whose
 * tick shows a tooltip with a freshly read value. Right-clicking fills the context menu with the
 * same details and sets currentSymbolInfo, which the Write item then uses.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using TwinCAT.Ads;

namespace Privalix.Forms
{
	[Description("Browser for Plc symbols."),ToolboxBitmap(typeof(TcValueTable), "Images.TcSymbolBrowser.bmp")]
	public  class TcSymbolBrowser : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components=null;
		private System.Windows.Forms.ToolStrip toolStripSymbolBrowser;
		private System.Windows.Forms.ToolStripButton toolStripButtonLoad;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton toolStripButtonFindNext;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton toolStripButton4;
		private System.Windows.Forms.ToolStripTextBox toolStripTextBox1;
		private System.Windows.Forms.ImageList imageListSymBrowser;
		private TcAdsPlcServer adsPlcServer;
		private System.Windows.Forms.TreeView treeViewSymbols;
		private System.Windows.Forms.ToolStripButton toolStripButtonFind;
		/// <summary>
		/// Upper-cased copy of the toolbar text, taken at each load and compared with StartsWith
		/// against node text.
		/// </summary>
		private string filter;
		/// <summary>
		/// True when the text box was non-empty at the last load; when false, every symbol is kept.
		/// </summary>
		private bool doFiltering;
		/// <summary>
		/// Set for the duration of a load so that a second load request returns at once.
		/// </summary>
		private bool isActive;
		/// <summary>
		/// Set by right-click and Copy; the Write dialog reads and writes this symbol.
		/// </summary>
		private TcAdsSymbolInfo currentSymbolInfo;
		private System.Windows.Forms.ToolTip toolTipSymbol;
		private System.Windows.Forms.Timer toolTipTimer;
		/// <summary>
		/// Node last entered by the pointer, so moving inside the same node does not restart the
		/// tooltip timer.
		/// </summary>
		private System.Windows.Forms.TreeNode oldNode ;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem varAToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem varBToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem varCToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem varDToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem varEToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem varFToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem varGToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem varAToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem writeInfoToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem varHToolStripMenuItem;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			if (disposing)
			{
				// The hover timer and the tooltip are not in components, so they are released
				// here.
				toolTipTimer.Dispose();
				toolTipSymbol.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TcSymbolBrowser));
			this.toolStripSymbolBrowser = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonLoad = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripButtonFind = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonFindNext = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
			this.toolStripTextBox1 = new System.Windows.Forms.ToolStripTextBox();
			this.imageListSymBrowser = new System.Windows.Forms.ImageList(this.components);
			this.treeViewSymbols = new System.Windows.Forms.TreeView();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.writeInfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.varAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.varBToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.varCToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.varDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.varEToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.varFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.varGToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.varHToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.varAToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSymbolBrowser.SuspendLayout();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStripSymbolBrowser
			// 
			this.toolStripSymbolBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.toolStripSymbolBrowser.AutoSize = false;
			this.toolStripSymbolBrowser.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStripSymbolBrowser.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripButtonLoad,
				this.toolStripSeparator1,
				this.toolStripButtonFind,
				this.toolStripButtonFindNext,
				this.toolStripSeparator2,
				this.toolStripButton4,
				this.toolStripTextBox1});
			this.toolStripSymbolBrowser.Location = new System.Drawing.Point(0, 0);
			this.toolStripSymbolBrowser.Name = "toolStripSymbolBrowser";
			this.toolStripSymbolBrowser.Size = new System.Drawing.Size(294, 25);
			this.toolStripSymbolBrowser.TabIndex = 5;
			this.toolStripSymbolBrowser.Text = "toolStripSymbolBrowser";
			// 
			// toolStripButtonLoad
			// 
			this.toolStripButtonLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonLoad.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonLoad.Image")));
			this.toolStripButtonLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonLoad.Name = "toolStripButtonLoad";
			this.toolStripButtonLoad.Size = new System.Drawing.Size(23, 22);
			this.toolStripButtonLoad.Text = "toolStripButton1";
			this.toolStripButtonLoad.ToolTipText = "Browse for symbols";
			this.toolStripButtonLoad.Click += new System.EventHandler(this.toolStripButtonLoad_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// toolStripButtonFind
			// 
			this.toolStripButtonFind.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonFind.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonFind.Image")));
			this.toolStripButtonFind.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonFind.Name = "toolStripButtonFind";
			this.toolStripButtonFind.Size = new System.Drawing.Size(23, 22);
			this.toolStripButtonFind.Text = "toolStripButton2";
			this.toolStripButtonFind.ToolTipText = "Find Symbol";
			this.toolStripButtonFind.Click += new System.EventHandler(this.toolStripButtonFind_Click);
			// 
			// toolStripButtonFindNext
			// 
			this.toolStripButtonFindNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonFindNext.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonFindNext.Image")));
			this.toolStripButtonFindNext.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonFindNext.Name = "toolStripButtonFindNext";
			this.toolStripButtonFindNext.Size = new System.Drawing.Size(23, 22);
			this.toolStripButtonFindNext.Text = "toolStripButton2";
			this.toolStripButtonFindNext.ToolTipText = "Find Next Symbol";
			this.toolStripButtonFindNext.Click += new System.EventHandler(this.toolStripButtonFindNext_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// toolStripButton4
			// 
			this.toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButton4.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton4.Image")));
			this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButton4.Name = "toolStripButton4";
			this.toolStripButton4.Size = new System.Drawing.Size(23, 22);
			this.toolStripButton4.Text = "toolStripButton4";
			this.toolStripButton4.ToolTipText = "Shows if filter is active";
			this.toolStripButton4.Click += new System.EventHandler(this.toolStripButton4_Click);
			// 
			// toolStripTextBox1
			// 
			this.toolStripTextBox1.Name = "toolStripTextBox1";
			this.toolStripTextBox1.Size = new System.Drawing.Size(150, 25);
			this.toolStripTextBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.toolStripTextBox1_KeyPress);
			// 
			// imageListSymBrowser
			// 
			this.imageListSymBrowser.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListSymBrowser.ImageStream")));
			this.imageListSymBrowser.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListSymBrowser.Images.SetKeyName(0, "SymVarRoot.ico");
			this.imageListSymBrowser.Images.SetKeyName(1, "SymVar.ico");
			// 
			// treeViewSymbols
			// 
			this.treeViewSymbols.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.treeViewSymbols.HideSelection = false;
			this.treeViewSymbols.ImageIndex = 0;
			this.treeViewSymbols.ImageList = this.imageListSymBrowser;
			this.treeViewSymbols.Location = new System.Drawing.Point(0, 28);
			this.treeViewSymbols.Name = "treeViewSymbols";
			this.treeViewSymbols.SelectedImageIndex = 0;
			this.treeViewSymbols.Size = new System.Drawing.Size(294, 291);
			this.treeViewSymbols.TabIndex = 4;
			this.treeViewSymbols.DoubleClick += new System.EventHandler(this.treeViewSymbols_DoubleClick);
			this.treeViewSymbols.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeViewSymbols_MouseMove);
			this.treeViewSymbols.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewSymbols_MouseDown);
			this.treeViewSymbols.MouseLeave += new System.EventHandler(this.treeViewSymbols_MouseLeave);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.copyToolStripMenuItem,
				this.writeInfoToolStripMenuItem,
				this.toolStripSeparator4,
				this.varAToolStripMenuItem,
				this.varBToolStripMenuItem,
				this.varCToolStripMenuItem,
				this.varDToolStripMenuItem,
				this.varEToolStripMenuItem,
				this.varFToolStripMenuItem,
				this.varGToolStripMenuItem,
				this.varHToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(112, 230);
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
			this.copyToolStripMenuItem.Text = "Copy";
			this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
			// 
			// writeInfoToolStripMenuItem
			// 
			this.writeInfoToolStripMenuItem.Name = "writeInfoToolStripMenuItem";
			this.writeInfoToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
			this.writeInfoToolStripMenuItem.Text = "Write";
			this.writeInfoToolStripMenuItem.Click += new System.EventHandler(this.writeInfoToolStripMenuItem_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(108, 6);
			// 
			// varAToolStripMenuItem
			// 
			this.varAToolStripMenuItem.Name = "varAToolStripMenuItem";
			this.varAToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
			this.varAToolStripMenuItem.Text = "Var A";
			// 
			// varBToolStripMenuItem
			// 
			this.varBToolStripMenuItem.Name = "varBToolStripMenuItem";
			this.varBToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
			this.varBToolStripMenuItem.Text = "Var B";
			// 
			// varCToolStripMenuItem
			// 
			this.varCToolStripMenuItem.Name = "varCToolStripMenuItem";
			this.varCToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
			this.varCToolStripMenuItem.Text = "Var C";
			// 
			// varDToolStripMenuItem
			// 
			this.varDToolStripMenuItem.Name = "varDToolStripMenuItem";
			this.varDToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
			this.varDToolStripMenuItem.Text = "Var D";
			// 
			// varEToolStripMenuItem
			// 
			this.varEToolStripMenuItem.Name = "varEToolStripMenuItem";
			this.varEToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
			this.varEToolStripMenuItem.Text = "Var E";
			// 
			// varFToolStripMenuItem
			// 
			this.varFToolStripMenuItem.Name = "varFToolStripMenuItem";
			this.varFToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
			this.varFToolStripMenuItem.Text = "Var F";
			// 
			// varGToolStripMenuItem
			// 
			this.varGToolStripMenuItem.Name = "varGToolStripMenuItem";
			this.varGToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
			this.varGToolStripMenuItem.Text = "Var G";
			// 
			// varHToolStripMenuItem
			// 
			this.varHToolStripMenuItem.Name = "varHToolStripMenuItem";
			this.varHToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
			this.varHToolStripMenuItem.Text = "Var H";
			// 
			// varAToolStripMenuItem1
			// 
			this.varAToolStripMenuItem1.Name = "varAToolStripMenuItem1";
			this.varAToolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
			this.varAToolStripMenuItem1.Text = "Var AA";
			// 
			// TcSymbolBrowser
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.toolStripSymbolBrowser);
			this.Controls.Add(this.treeViewSymbols);
			this.Name = "TcSymbolBrowser";
			this.Size = new System.Drawing.Size(294, 319);
			this.toolStripSymbolBrowser.ResumeLayout(false);
			this.toolStripSymbolBrowser.PerformLayout();
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion


		/// <summary>
		/// Upper-cased text of the last Find dialog; while it is empty Find Next does nothing.
		/// </summary>
		private string searchString="";

		public TcSymbolBrowser()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Hover delay of 750 ms; the Tag carries the MouseEventArgs saved when the pointer
			// entered a node.
			toolTipTimer = new Timer();
			toolTipTimer.Interval = 750;
			toolTipTimer.Tick += new EventHandler(toolTipTimer_Tick);
			
			// Created here rather than in components and shown by hand from the timer tick.
			toolTipSymbol = new ToolTip();
			toolTipSymbol.AutoPopDelay = 750;
			toolTipSymbol.AutomaticDelay = 2000;
			toolTipSymbol.InitialDelay = 750;
			
		}

		/// <summary>
		/// Check if we are connected to the runtime
		/// </summary>
		public bool CheckActive()
		{
			// Enables or disables every toolbar item to match the run state and empties the tree
			// when the PLC is not running.
			bool result=adsPlcServer.PlcIsRunning;
			this.toolStripButtonLoad.Enabled=result;
			this.toolStripButtonFind.Enabled=result;
			this.toolStripButtonFindNext.Enabled=result;
			this.toolStripButton4.Enabled=result;
			this.toolStripTextBox1.Enabled=result;
			if (!result) treeViewSymbols.Nodes.Clear();
			return result;
		}

		/// <summary>
		/// Gets or sets the Ads server. Connection to the Ads.
		/// </summary>
		[Description("Gets or sets the Ads server. Connection to the Ads."),
		Category("TcAds")]
		public TcAdsPlcServer AdsPlcServer 
		{
			// Setting the server neither reloads the tree nor calls CheckActive.
			get {return adsPlcServer;}
			set {adsPlcServer=value;}		
		}

		/// <summary>
		/// Gets the current selected Plc symbol.
		/// </summary>
		[Description("Gets the current selected Plc symbol."),
		Category("TcAds")]
		public TcAdsSymbolInfo CurrentSymbolInfo
		{
			get{return currentSymbolInfo;}
		}


		private void toolStripButtonLoad_Click(object sender, System.EventArgs e)
		{
			// With no server or a stopped PLC the tree is emptied and nothing is loaded.
			if(adsPlcServer==null || !adsPlcServer.PlcIsRunning)
			{
				treeViewSymbols.SuspendLayout();
				treeViewSymbols.Nodes.Clear();
				treeViewSymbols.ResumeLayout();
				return;
			}
			if (isActive) return;
			isActive=true;
			this.toolStripButtonLoad.Checked=true;
			treeViewSymbols.SuspendLayout();
			treeViewSymbols.Nodes.Clear();
			filter=this.toolStripTextBox1.Text.ToUpper();
			doFiltering=(this.toolStripTextBox1.Text.Length>0);
			
			// Top-level symbols come from GetFirstSymbol and are chained through NextSymbol until
			// null.
			for (TcAdsSymbolInfo symbol = adsPlcServer.PlcClient.GetFirstSymbol(true); symbol != null; symbol = symbol.NextSymbol)
			{
				TreeNode node = this.CreateNewNode(symbol);
				// Each symbol's whole subtree is built before the filter decides whether to keep
				// it. With filter "MAIN", a symbol named "MAIN" is kept and one named "GVL" is
				// dropped.
				if (doFiltering==false || node.Text.StartsWith(filter))
				{
					// Image 1 (SymVar) marks a symbol with no sub-symbols; image 0 (SymVarRoot)
					// marks one that has them.
					int imageIndex=symbol.SubSymbolCount==0?1:0;
					node.ImageIndex=imageIndex;
					node.SelectedImageIndex=imageIndex;
					treeViewSymbols.Nodes.Add(node);
				}
			}
			// Selecting the first node gives Find a starting point.
			if (treeViewSymbols.Nodes.Count>0)
			{
				treeViewSymbols.SelectedNode=treeViewSymbols.Nodes[0];
				treeViewSymbols.Focus();
			}
			treeViewSymbols.ResumeLayout();
			this.toolStripButtonLoad.Checked=false;
			isActive=false;
		}

		/// <summary>
		/// recursive add of nodes to tree
		/// </summary>
		private TreeNode CreateNewNode(TcAdsSymbolInfo symbol)
		{
			// The Tag keeps the symbol info that the menus, the tooltip and double-click cast back
			// from the node.
			TreeNode node = new TreeNode(symbol.Name);
			node.Tag = symbol;
			for (TcAdsSymbolInfo subSymbol = symbol.FirstSubSymbol; subSymbol != null; subSymbol = subSymbol.NextSymbol)
			{
				// The test is made on the parent's text, not the child's, so with filtering on,
				// either all sub-symbols of a node are added or none are.
				if (doFiltering==false || node.Text.StartsWith(filter))
				{
					TreeNode newNode = this.CreateNewNode(subSymbol);
					int imageIndex=subSymbol.SubSymbolCount==0?1:0;
					newNode.ImageIndex=imageIndex;
					newNode.SelectedImageIndex=imageIndex;
					node.Nodes.Add(newNode);
				}
			}
			return node;
		}

		private void toolStripButtonFind_Click(object sender, System.EventArgs e)
		{
			// The dialog takes TopMost from the parent form. searchString is replaced even when
			// the dialog is cancelled, but a search runs only on OK with non-empty text.
			SymbolFindDialog dlg=new SymbolFindDialog(this.ParentForm.TopMost);
			dlg.FindText=searchString;
			dlg.ShowDialog();
			searchString=dlg.FindText.ToUpper();
			if (searchString!="" && dlg.DialogResult==DialogResult.OK)
			{
				FindText(treeViewSymbols.SelectedNode);
			}
			dlg.Dispose();
		}

		/// <summary>
		/// Calls FindNextText from the given node. If that finds nothing and the node has a parent,
		/// the search climbs to the parent's next sibling, tests its text and repeats from there.
		/// Example: selection A.x finds no match below or after it, so B (A's next sibling) is
		/// tested next. A top-level node with no match ends the search with false.
		/// </summary>
		bool FindText(TreeNode treeNode)
		{
			bool found=false;
			while (found==false && treeNode!=null)
			{
				found=FindNextText(treeNode);
				if (found==false && treeNode.Parent!=null)
				{
					treeNode=treeNode.Parent.NextNode;
					if (treeNode!=null && treeNode.Text.Contains(searchString))
					{
						treeNode.Expand();
						treeViewSymbols.SelectedNode=treeNode;
						found=true;
					}
				}
				else 
				{
					treeNode=null;
				}
			} 
			return found;
		}

		/// <summary>
		/// Additional condition for searching names in all nodes recursively
		/// </summary>
		bool FindNextText(TreeNode treeNode)
		{
			// Depth first: tests the first child and recurses into it, which also scans that
			// child's later siblings. It then steps to the next sibling and tests it. The starting
			// node's own text is never tested, so a repeated search moves past the current
			// selection.
			bool found=false;
			while (found==false && treeNode!=null)
			{
				if (treeNode.FirstNode!=null) 
				{
					TreeNode subNode=treeNode.FirstNode;
					if (subNode.Text.Contains(searchString))
					{
						subNode.Expand();
						treeViewSymbols.SelectedNode=subNode;
						found=true;						
					}
					else found=FindNextText(subNode);
				}				
				if (found==false) 
				{
					treeNode=treeNode.NextNode;
					if (treeNode!=null && treeNode.Text.Contains(searchString))
					{
						treeNode.Expand();
						treeViewSymbols.SelectedNode=treeNode;
						found=true;
					}
				}
			}
			return found;
		}

		bool FindNextText_alt(TreeNode treeNode)
		{
			bool found=false;
			while (found==false && treeNode.NextNode!=null)
			{
				if (treeNode.FirstNode!=null) found=FindNextText_alt(treeNode.FirstNode);
				
				treeNode=treeNode.NextNode;
				if(treeNode.Text.Contains(searchString))
				{
					treeNode.Expand();
					treeViewSymbols.SelectedNode=treeNode;
					found=true;
				}
			}
			return found;
		}

		private void toolStripButtonFindNext_Click(object sender, System.EventArgs e)
		{
			// Repeats the last search from the current selection.
			if (searchString!="") 
			{
				FindText(treeViewSymbols.SelectedNode);
			}
		}

		private void toolStripButton4_Click(object sender, System.EventArgs e)
		{
			
		}

		private void toolStripTextBox1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// KeyPress fires before the text changes, so Backspace on one character or less
			// means the box is about to be empty. Enter reloads the tree with the current
			// filter.
			if (e.KeyChar==(char)Keys.Back && toolStripTextBox1.Text.Length<=1) toolStripButton4.Checked=false;
			else if (e.KeyChar==(char)Keys.Enter && toolStripTextBox1.Text.Length==0) toolStripButton4.Checked=false;
			else toolStripButton4.Checked=true;
			if (e.KeyChar==(char)Keys.Enter) toolStripButtonLoad_Click(null,null);
		}

		private void treeViewSymbols_DoubleClick(object sender, System.EventArgs e)
		{
			// Copies the selected symbol's name. Passing true keeps the data on the clipboard
			// after the application exits.
			TreeView tw=(TreeView)sender;
			TreeNode tn=tw.SelectedNode;
			if (tn==null) return;
			TcAdsSymbolInfo info=(TcAdsSymbolInfo)tn.Tag;
			Clipboard.SetDataObject(info.Name, true);
		}

		private void treeViewSymbols_MouseDown(object sender, MouseEventArgs e)
		{
			if (treeViewSymbols.Nodes.Count<1) return;
			if (e.Button==MouseButtons.Right)
			{
				this.toolTipSymbol.Hide(treeViewSymbols);
				// Right-click selects the node under the pointer first; clicking empty space
				// selects nothing and shows no menu.
				TreeNode tn=treeViewSymbols.SelectedNode=treeViewSymbols.GetNodeAt(e.X,e.Y);
				if (tn==null) return;
				treeViewSymbols.SelectedNode=tn;
				bool result;
				TcAdsSymbolInfo info=(TcAdsSymbolInfo)tn.Tag;
				currentSymbolInfo=info;
				this.varAToolStripMenuItem.Text="Name:              "+info.Name;
				// The value is read now, and the Write item is enabled only if that read
				// succeeded.
				this.varBToolStripMenuItem.Text="Value:                "+GetPlcValue(info.Name,out result);
				this.varCToolStripMenuItem.Text="Comment:        "+(info.Comment);
				this.varDToolStripMenuItem.Text="IndexGroup:     "+(info.IndexGroup);
				this.varEToolStripMenuItem.Text="IndexOffset:    "+(info.IndexOffset);
				this.varFToolStripMenuItem.Text="Size:                  "+(info.Size);
				this.varGToolStripMenuItem.Text="Type:                "+(info.Type);
				this.varHToolStripMenuItem.Text="Datatype:         " + (info.Datatype);
				this.writeInfoToolStripMenuItem.Enabled=result;
				this.contextMenuStrip1.Show(treeViewSymbols,e.X,e.Y);
			}

		}

		private void copyToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Uses the selected node, which the right-click that opened the menu has just set.
			currentSymbolInfo=(TcAdsSymbolInfo)treeViewSymbols.SelectedNode.Tag;
			Clipboard.SetDataObject(currentSymbolInfo.Name, true);
		
		}

		private void showInfoToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
		}

		private void writeInfoToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// The dialog is filled with the current value. WriteSymbol runs only on OK, and a
			// failed write is reported in a message box instead of being thrown.
			ChangeValueDialog dlg=new ChangeValueDialog(this.ParentForm.TopMost);
			dlg.PlcVariable=currentSymbolInfo.Name;
			dlg.PlcValue=GetPlcValue(currentSymbolInfo.Name);
			dlg.ShowDialog();
			if (dlg.DialogResult==DialogResult.OK)
			{
				try
				{
					adsPlcServer.PlcClient.WriteSymbol(currentSymbolInfo.Name, dlg.PlcValue);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Error writing PLC value", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			dlg.Dispose();
		}

		private void treeViewSymbols_MouseMove(object sender, MouseEventArgs e)
		{
			// Disabling then enabling the timer restarts its 750 ms countdown, so the tooltip
			// waits for the pointer to rest on a new node.
			TreeNode tn=treeViewSymbols.GetNodeAt(e.X,e.Y);
			if (tn!=null)
			{
				if (!tn.Equals(oldNode))
				{
					oldNode=tn;
					toolTipTimer.Tag=e;
					toolTipTimer.Enabled=false;
					toolTipTimer.Enabled=true;
					toolTipSymbol.Hide(treeViewSymbols);
				}
			}
			else
			{
				// Off any node, the pending tooltip is cancelled.
				oldNode=null;
				toolTipTimer.Tag=null;
				toolTipTimer.Enabled=false;
				toolTipSymbol.Hide(treeViewSymbols);
			}
		}

		private void toolTipTimer_Tick(object sender, EventArgs e)
		{
			// Works as a one-shot timer. The node is looked up again at the saved point and the
			// tooltip appears 20 px below it for 5000 ms.
			toolTipTimer.Enabled=false;
			MouseEventArgs me=(MouseEventArgs)((Timer)sender).Tag;
			TreeNode tn=treeViewSymbols.GetNodeAt(me.X,me.Y);
			if (tn==null) return;
			string text;
			TcAdsSymbolInfo symInfo=(TcAdsSymbolInfo)tn.Tag;
			text="Name:\t\t"+symInfo.Name+
				"\r\nValue:\t\t"+GetPlcValue(symInfo.Name)+
				"\r\nComment:\t"+symInfo.Comment+
				"\r\nIndexGroup:\t"+symInfo.IndexGroup+
				"\r\nIndexOffset:\t"+symInfo.IndexOffset+ 
				"\r\nSize:\t\t"+symInfo.Size+ 
				"\r\nType:\t\t"+symInfo.Type+ 
				"\r\nDatatype:\t"+symInfo.Datatype;
			toolTipSymbol.Show(text,treeViewSymbols,me.X,me.Y+20,5000);			
		}

		/// <summary>
		/// Leaving the tree cancels the pending tooltip and clears oldNode, so re-entering the same
		/// node starts the timer again.
		/// </summary>
		private void treeViewSymbols_MouseLeave(object sender, EventArgs e)
		{
			oldNode=null;
			toolTipTimer.Enabled=false;
			toolTipSymbol.Hide(treeViewSymbols);
		}

		/// <summary>
		/// Same read, with the success flag discarded.
		/// </summary>
		private string GetPlcValue(string plcVariable)
		{
			bool b;
			return GetPlcValue(plcVariable,out b);
		}

		/// <summary>
		/// Never throws; the error text takes the value's place. For an unsupported data type only
		/// the exception message is returned, and any other failure adds a prefix. result is true
		/// only when ReadSymbol returned.
		/// </summary>
		private string GetPlcValue(string plcVariable, out bool result)
		{
			result=false;
			string value;
			try
			{
				value = (adsPlcServer.PlcClient.ReadSymbol(plcVariable)).ToString();
				result=true;
			}
			catch (AdsDatatypeNotSupportedException exc)
			{
				value = exc.Message;
			}
			catch (Exception exc)
			{
				value = "Unable to read Symbol Info. " + exc.Message;
			}
			return value;
		}

	}
}
