/*
 * Tests the symbol browser control end to end, driving it through its own toolbar, context menu,
 * tree events and dialogs against the values held in AdsDevice. xUnit builds a new instance for
 * each test, so the constructor resets the device, declares its variables, shows the browser on a
 * form and clicks Load before every test, and Dispose tears it down after. Private members of the
 * browser and of ToolTip are reached by reflection, and input is raised by calling protected On...
 * methods through Ui.Raise. Ui.Until and Ui.WithModal pump the message loop so timers, PLC state
 * changes and modal dialogs get handled.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using TwinCAT.Ads;
using Xunit;

namespace Privalix.Forms.Tests
{
    public class SymbolBrowserTests : IDisposable
    {
        private readonly TcAdsPlcServer server;
        private readonly TcSymbolBrowser browser;
        private readonly Form form;
        private readonly TreeView tree;
        private readonly ToolStrip toolBar;

        /// <summary>The device's variables and a structure with two members, loaded into a browser on a form.</summary>
        public SymbolBrowserTests()
        {
            Ui.Device();
            // The structure's size of 6 is the sum of its members, 2 for the INT and 4 for the
            // REAL, and the members share its name as a prefix.
            AdsDevice.Declare("MAIN.stMotor", "ST_MOTOR", AdsDatatypeId.ADST_BIGTYPE, 6, "the motor");
            AdsDevice.Declare("MAIN.stMotor.nSpeed", "INT", AdsDatatypeId.ADST_INT16, 2, "");
            AdsDevice.Declare("MAIN.stMotor.fPos", "REAL", AdsDatatypeId.ADST_REAL32, 4, "");
            AdsDevice.SetValue("MAIN.bFlag", true);
            // Cast to short so the stored value matches the INT16 comparisons the tests make
            // later.
            AdsDevice.SetValue("MAIN.nCount", (short)3);
            server = new TcAdsPlcServer(801, "");
            browser = new TcSymbolBrowser { AdsPlcServer = server };
            form = new Form();
            form.Controls.Add(browser);
            form.Show();
            // Child controls are looked up by their designer names; a renamed control makes the
            // cast fail on null.
            tree = (TreeView)browser.Controls["treeViewSymbols"];
            toolBar = (ToolStrip)browser.Controls["toolStripSymbolBrowser"];
            // Loading here means every test starts with the tree already filled.
            toolBar.Items["toolStripButtonLoad"].PerformClick();
        }

        public void Dispose()
        {
            // Disposing the form also disposes the browser on it, before the server it was reading
            // from.
            form.Dispose();
            server.Dispose();
        }

        private ToolStripItem MenuItem(string name)
        {
            // Reflection returns null if the private field is renamed, and the call then throws.
            ContextMenuStrip menu = (ContextMenuStrip)typeof(TcSymbolBrowser).GetField("contextMenuStrip1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(browser);
            return menu.Items[name];
        }

        private static MouseEventArgs At(TreeNode node, MouseButtons button)
        {
            // Two pixels inside the node's top left corner, so a hit test lands on that node; a
            // node at (19, 36) gives (21, 38).
            return new MouseEventArgs(button, 1, node.Bounds.X + 2, node.Bounds.Y + 2, 0);
        }

        [Fact]
        public void LoadFillsTheTreeAndAStoppedPlcEmptiesIt()
        {
            // Top-level nodes come in declaration order with upper-case names: the four from
            // Ui.Device, then the structure, whose members are not listed at this level.
            Assert.Equal(new string[] { "MAIN.BFLAG", "MAIN.NCOUNT", "MAIN.FTEMP", "MAIN.STEXT", "MAIN.STMOTOR" }, Array.ConvertAll(ToArray(tree.Nodes), n => n.Text));
            TreeNode motor = tree.Nodes[4];
            Assert.Equal(new string[] { "MAIN.STMOTOR.NSPEED", "MAIN.STMOTOR.FPOS" }, Array.ConvertAll(ToArray(motor.Nodes), n => n.Text));
            // Image 0 marks a structure and image 1 a plain variable, out of the two images the
            // list holds.
            Assert.Equal(0, motor.ImageIndex);
            Assert.Equal(1, motor.Nodes[0].ImageIndex);
            Assert.Equal(1, tree.Nodes[0].ImageIndex);
            Assert.Equal(2, tree.ImageList.Images.Count);

            Assert.True(browser.CheckActive());
            AdsDevice.PlcState = AdsState.Stop;
            // Waits up to the default five seconds for the server to notice the stopped state.
            Assert.True(Ui.Until(() => !server.PlcIsRunning));
            Assert.False(browser.CheckActive());
            Assert.False(toolBar.Items["toolStripButtonLoad"].Enabled);
            Assert.Equal(0, tree.Nodes.Count);
        }

        [Fact]
        public void FilterListsOnlySymbolsStartingWithTheText()
        {
            ToolStripTextBox box = (ToolStripTextBox)toolBar.Items["toolStripTextBox1"];
            // Lower-case text still matches upper-case names, so the filter ignores case; the
            // Enter key applies it.
            box.Text = "main.s";
            Ui.Raise(box.TextBox, "OnKeyPress", new KeyPressEventArgs('\r'));
            Assert.Equal(new string[] { "MAIN.STEXT", "MAIN.STMOTOR" }, Array.ConvertAll(ToArray(tree.Nodes), n => n.Text));
            // The filtered structure keeps both of its members.
            Assert.Equal(2, tree.Nodes[1].Nodes.Count);
            Assert.True(((ToolStripButton)toolBar.Items["toolStripButton4"]).Checked);
        }

        [Fact]
        public void FindAndFindNextSelectMatchesInsideAStructure()
        {
            // "motor." begins no name, so Find matches inside names and descends into the
            // structure's members; the first hit is the first declared member, and Find Next moves
            // to the second.
            Ui.WithModal(() => toolBar.Items["toolStripButtonFind"].PerformClick(), dialog =>
            {
                ((SymbolFindDialog)dialog).FindText = "motor.";
                ((Button)dialog.Controls["buttonOk"]).PerformClick();
            });
            Assert.Equal("MAIN.STMOTOR.NSPEED", tree.SelectedNode.Text);
            toolBar.Items["toolStripButtonFindNext"].PerformClick();
            Assert.Equal("MAIN.STMOTOR.FPOS", tree.SelectedNode.Text);
        }

        [Fact]
        public void CopyAndDoubleClickPutTheNameOnTheClipboard()
        {
            tree.SelectedNode = tree.Nodes[1];
            MenuItem("copyToolStripMenuItem").PerformClick();
            Assert.Equal("MAIN.NCOUNT", Clipboard.GetText());
            tree.SelectedNode = tree.Nodes[2];
            Ui.Raise(tree, "OnDoubleClick", EventArgs.Empty);
            Assert.Equal("MAIN.FTEMP", Clipboard.GetText());
        }

        [Fact]
        public void DetailsMenuShowsTheSymbolAndWritesThroughTheDialog()
        {
            // A right click picks the node whose details the menu items show, each item ending
            // with one property.
            Ui.Raise(tree, "OnMouseDown", At(tree.Nodes[1], MouseButtons.Right));
            Assert.EndsWith("MAIN.NCOUNT", MenuItem("varAToolStripMenuItem").Text);
            Assert.EndsWith(" 3", MenuItem("varBToolStripMenuItem").Text);
            Assert.EndsWith("a counter", MenuItem("varCToolStripMenuItem").Text);
            // Index group and offset are read back from the client rather than written out as
            // numbers.
            TcAdsSymbolInfo count = server.PlcClient.FindSymbol("MAIN.nCount");
            Assert.EndsWith(" " + count.IndexGroup, MenuItem("varDToolStripMenuItem").Text);
            Assert.EndsWith(" " + count.IndexOffset, MenuItem("varEToolStripMenuItem").Text);
            Assert.EndsWith(" 2", MenuItem("varFToolStripMenuItem").Text);
            Assert.EndsWith(" INT", MenuItem("varGToolStripMenuItem").Text);
            Assert.EndsWith("ADST_INT16", MenuItem("varHToolStripMenuItem").Text);
            Assert.True(MenuItem("writeInfoToolStripMenuItem").Enabled);

            string oldValue = null;
            // The handler records the current value 3 before typing the new one.
            Ui.WithModal(() => MenuItem("writeInfoToolStripMenuItem").PerformClick(), dialog =>
            {
                oldValue = dialog.Controls["textBoxOldValue"].Text;
                dialog.Controls["textBoxNewValue"].Text = "77";
                ((Button)dialog.Controls["buttonOk"]).PerformClick();
            });
            Assert.Equal("3", oldValue);
            Assert.Equal((short)77, AdsDevice.GetValue("MAIN.nCount"));

            string error = null;
            // 99999 is past the INT16 maximum of 32767, so the write fails; the handler meets the
            // value dialog on one tick and the error box on a later one, and the value stays 77.
            Ui.WithModal(() => MenuItem("writeInfoToolStripMenuItem").PerformClick(), dialog =>
            {
                if (dialog is ChangeValueDialog)
                {
                    dialog.Controls["textBoxNewValue"].Text = "99999";
                    ((Button)dialog.Controls["buttonOk"]).PerformClick();
                }
                else
                {
                    error = dialog.Text;
                    dialog.Close();
                }
            });
            Assert.Equal("Error writing PLC value", error);
            Assert.Equal((short)77, AdsDevice.GetValue("MAIN.nCount"));

            // A BOOL gets radio buttons instead of a text box.
            Ui.Raise(tree, "OnMouseDown", At(tree.Nodes[0], MouseButtons.Right));
            Ui.WithModal(() => MenuItem("writeInfoToolStripMenuItem").PerformClick(), dialog =>
            {
                ((RadioButton)dialog.Controls["radioButtonFalse"]).Checked = true;
                ((Button)dialog.Controls["buttonOk"]).PerformClick();
            });
            Assert.Equal(false, AdsDevice.GetValue("MAIN.bFlag"));

            // A structure cannot be written as a whole, so the item is disabled.
            Ui.Raise(tree, "OnMouseDown", At(tree.Nodes[4], MouseButtons.Right));
            Assert.False(MenuItem("writeInfoToolStripMenuItem").Enabled);
        }

        [Fact]
        public void HoverShowsTheDetailsInATooltip()
        {
            ToolTip tip = (ToolTip)typeof(TcSymbolBrowser).GetField("toolTipSymbol", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(browser);
            // The text a tooltip shows sits on this private window field, reached by reflection.
            Control window = (Control)typeof(ToolTip).GetField("tooltip_window", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tip);
            Ui.Raise(tree, "OnMouseMove", At(tree.Nodes[1], MouseButtons.None));
            Assert.True(Ui.Until(() => window.Visible));
            // Each detail is a tab-separated line joined by CR LF.
            Assert.StartsWith("Name:\t\tMAIN.NCOUNT\r\nValue:\t\t3\r\nComment:\ta counter", window.Text);
            Assert.EndsWith("Datatype:\tADST_INT16", window.Text);
        }

        private static TreeNode[] ToArray(TreeNodeCollection nodes)
        {
            // The collection is copied into an array so Array.ConvertAll can map it.
            TreeNode[] array = new TreeNode[nodes.Count];
            nodes.CopyTo(array, 0);
            return array;
        }
    }
}
