/*
 * Checks the Windows Forms controls that bind to PLC variables through a TcAdsPlcServer. Each test
 * builds controls with AdsPlcServer and PlcVariableName set and puts them on a form shown by Show.
 * It then changes values in the device table through AdsDevice and asserts what the controls
 * display, or operates the controls and asserts what reaches the device. Several tests count calls
 * to every subscribed handler, then dispose the form and change the value again. They expect the
 * counts to stay the same, so disposed controls must stop being notified.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using TwinCAT.Ads;
using Xunit;

namespace Privalix.Forms.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Adds the controls to a new form and shows it. Callers wrap the form in using, so
        /// disposing the form also disposes the controls on it.
        /// </summary>
        private static Form Show(params Control[] controls)
        {
            Form form = new Form();
            form.Controls.AddRange(controls);
            form.Show();
            return form;
        }

        [Fact]
        public void TextShowsFormattedValuesAndFollowsChanges()
        {
            Ui.Device();
            AdsDevice.SetValue("MAIN.nCount", (short)42);
            AdsDevice.SetValue("MAIN.fTemp", 1.5f);
            AdsDevice.SetValue("MAIN.sText", "hello");
            AdsDevice.SetValue("MAIN.bFlag", true);
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            {
                // FormatString is applied to the value: 42 under "000" shows as 042, and 1.5 under
                // "0.00" shows as 1.50. A bool with no format shows as True.
                TcText count = new TcText { FormatString = "000", AdsPlcServer = server, PlcVariableName = "MAIN.nCount" };
                TcText temp = new TcText { FormatString = "0.00", AdsPlcServer = server, PlcVariableName = "MAIN.fTemp" };
                TcText text = new TcText { AdsPlcServer = server, PlcVariableName = "MAIN.sText" };
                TcText flag = new TcText { AdsPlcServer = server, PlcVariableName = "MAIN.bFlag" };
                object seen = null;
                // The handler keeps the PlcObject it is handed, so the test can check that the raw
                // short arrives along with the formatted text.
                count.ValueChanged += (sender, item) => seen = item.PlcObject;
                using (Show(count, temp, text, flag))
                {
                    Assert.True(Ui.Until(() => count.LabelText == "042" && text.LabelText == "hello"));
                    Assert.Equal("1.50", temp.LabelText);
                    Assert.Equal("True", flag.LabelText);
                    Assert.Equal((short)42, seen);

                    AdsDevice.SetValue("MAIN.nCount", (short)7);
                    Assert.True(Ui.Until(() => count.LabelText == "007"));
                    Assert.Equal((short)7, seen);
                }
            }
        }

        [Fact]
        public void TextInputWritesTheTypedValueOrShowsTheConfigurationError()
        {
            Ui.Device();
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            {
                TcText input = new TcText { IsInput = true, AdsPlcServer = server, PlcVariableName = "MAIN.nCount" };
                TcText unnamed = new TcText { IsInput = true, AdsPlcServer = server };
                using (Show(input, unnamed))
                {
                    // A typed value goes to the device only when buttonChangeValue is clicked. The
                    // text 55 is stored as a short to match the INT.
                    input.TextText = "55";
                    ((Button)input.Controls["buttonChangeValue"]).PerformClick();
                    Assert.Equal((short)55, AdsDevice.GetValue("MAIN.nCount"));

                    // Switching IsInput off lets the label show the written value, and switching
                    // it back on allows a second write.
                    input.IsInput = false;
                    Assert.True(Ui.Until(() => input.LabelText == "55"));
                    input.IsInput = true;
                    input.TextText = "66";
                    string error = null;
                    // The box handler runs only if a message box appears, so error staying null
                    // means a valid value raises no box.
                    Ui.WithModal(() => ((Button)input.Controls["buttonChangeValue"]).PerformClick(),
                        box => { error = box.Text; box.Close(); });
                    Assert.Null(error);
                    Assert.Equal((short)66, AdsDevice.GetValue("MAIN.nCount"));

                    string title = null;
                    // A control with no PlcVariableName shows a box titled Configuration error
                    // when it is asked to write.
                    Ui.WithModal(() => ((Button)unnamed.Controls["buttonChangeValue"]).PerformClick(),
                        box => { title = box.Text; box.Close(); });
                    Assert.Equal("Configuration error", title);
                }
            }
        }

        [Fact]
        public void ButtonsWriteAsTheirTypeSays()
        {
            Ui.Device();
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            {
                TcButton button = new TcButton { AdsPlcServer = server, PlcVariableName = "MAIN.bFlag" };
                using (Show(button))
                {
                    // Set writes true and Reset writes false. Toggle writes the opposite of the
                    // current value, so two clicks go true and then false.
                    button.ButtonType = TcButtonType.Set;
                    button.PerformClick();
                    Assert.Equal(true, AdsDevice.GetValue("MAIN.bFlag"));
                    button.ButtonType = TcButtonType.Reset;
                    button.PerformClick();
                    Assert.Equal(false, AdsDevice.GetValue("MAIN.bFlag"));
                    button.ButtonType = TcButtonType.Toggle;
                    button.PerformClick();
                    Assert.Equal(true, AdsDevice.GetValue("MAIN.bFlag"));
                    button.PerformClick();
                    Assert.Equal(false, AdsDevice.GetValue("MAIN.bFlag"));

                    MouseEventArgs mouse = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);
                    KeyEventArgs space = new KeyEventArgs(Keys.Space);
                    // PositiveFlank writes true on press and false on release, for the mouse and
                    // for the Space key alike.
                    button.ButtonType = TcButtonType.PositiveFlank;
                    Ui.Raise(button, "OnMouseDown", mouse);
                    Assert.Equal(true, AdsDevice.GetValue("MAIN.bFlag"));
                    Ui.Raise(button, "OnMouseUp", mouse);
                    Assert.Equal(false, AdsDevice.GetValue("MAIN.bFlag"));
                    Ui.Raise(button, "OnKeyDown", space);
                    Assert.Equal(true, AdsDevice.GetValue("MAIN.bFlag"));
                    Ui.Raise(button, "OnKeyUp", space);
                    Assert.Equal(false, AdsDevice.GetValue("MAIN.bFlag"));
                    // NegativeFlank reverses this, writing false on press and true on release.
                    button.ButtonType = TcButtonType.NegativeFlank;
                    Ui.Raise(button, "OnMouseDown", mouse);
                    Assert.Equal(false, AdsDevice.GetValue("MAIN.bFlag"));
                    Ui.Raise(button, "OnMouseUp", mouse);
                    Assert.Equal(true, AdsDevice.GetValue("MAIN.bFlag"));
                    Ui.Raise(button, "OnKeyDown", space);
                    Assert.Equal(false, AdsDevice.GetValue("MAIN.bFlag"));

                    Exception error = null;
                    // A failing write is reported through the client's Error event with the
                    // exception, and it is not thrown out of PerformClick.
                    server.PlcClient.Error += (sender, msg, ex) => error = ex;
                    button.PlcVariableName = "MAIN.nothing";
                    button.ButtonType = TcButtonType.Set;
                    button.PerformClick();
                    Assert.IsType<AdsDatatypeNotSupportedException>(error);
                }
            }
        }

        [Fact]
        public void CheckBoxAndRadioButtonFollowAndWriteBoolAndInt()
        {
            Ui.Device();
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            {
                TcCheckBox boolBox = new TcCheckBox { AdsPlcServer = server, PlcVariableName = "MAIN.bFlag" };
                TcCheckBox intBox = new TcCheckBox { AdsPlcServer = server, PlcVariableName = "MAIN.nCount" };
                TcRadioButton boolRadio = new TcRadioButton { AdsPlcServer = server, PlcVariableName = "MAIN.bFlag" };
                TcRadioButton intRadio = new TcRadioButton { AdsPlcServer = server, PlcVariableName = "MAIN.nCount" };
                // intRadio sits in its own panel because Windows Forms radio buttons in one
                // container uncheck each other. Otherwise boolRadio and intRadio could not both be
                // checked at once.
                Panel panel = new Panel();
                panel.Controls.Add(intRadio);
                // Each control gets two handlers, and DoesNotContain(0) later shows that every
                // subscriber is called, not only the first.
                int[] calls = new int[4];
                intBox.ValueChanged += (sender, item) => calls[0]++;
                intBox.ValueChanged += (sender, item) => calls[1]++;
                intRadio.ValueChanged += (sender, item) => calls[2]++;
                intRadio.ValueChanged += (sender, item) => calls[3]++;
                using (Show(boolBox, intBox, boolRadio, panel))
                {
                    Ui.Pump(200);
                    // A bool shows as checked when true. An INT shows as checked at 1 and
                    // unchecked at 2 or 0.
                    AdsDevice.SetValue("MAIN.bFlag", true);
                    AdsDevice.SetValue("MAIN.nCount", (short)1);
                    Assert.True(Ui.Until(() => boolBox.Checked && intBox.Checked && boolRadio.Checked && intRadio.Checked));
                    AdsDevice.SetValue("MAIN.bFlag", false);
                    AdsDevice.SetValue("MAIN.nCount", (short)2);
                    Assert.True(Ui.Until(() => !boolBox.Checked && !intBox.Checked && !boolRadio.Checked && !intRadio.Checked));
                    // nCount is still 2 after the boxes follow it, so following a value does not
                    // write one back.
                    Assert.Equal((short)2, AdsDevice.GetValue("MAIN.nCount"));
                    Assert.DoesNotContain(0, calls);

                    // Clicking writes the checked state: true to the bool, and 1 to the INT.
                    Ui.Raise(boolBox, "OnClick", EventArgs.Empty);
                    Assert.Equal(true, AdsDevice.GetValue("MAIN.bFlag"));
                    Ui.Raise(intBox, "OnClick", EventArgs.Empty);
                    Assert.Equal((short)1, AdsDevice.GetValue("MAIN.nCount"));

                    // Both variables are cleared first so the radio clicks have an unchecked state
                    // to change.
                    AdsDevice.SetValue("MAIN.bFlag", false);
                    AdsDevice.SetValue("MAIN.nCount", (short)0);
                    Assert.True(Ui.Until(() => !boolRadio.Checked && !intRadio.Checked));
                    Ui.Raise(boolRadio, "OnClick", EventArgs.Empty);
                    Assert.Equal(true, AdsDevice.GetValue("MAIN.bFlag"));
                    Ui.Raise(intRadio, "OnClick", EventArgs.Empty);
                    Assert.Equal((short)1, AdsDevice.GetValue("MAIN.nCount"));
                }
                // The form has been disposed here, so changing nCount must leave every count
                // unchanged.
                int[] before = (int[])calls.Clone();
                AdsDevice.SetValue("MAIN.nCount", (short)5);
                Ui.Pump(300);
                Assert.Equal(before, calls);
            }
        }

        [Fact]
        public void ComboBoxAndTrackBarFollowAndWriteTheNumber()
        {
            Ui.Device();
            AdsDevice.Declare("MAIN.fLevel", "REAL", AdsDatatypeId.ADST_REAL32, 4, "");
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            {
                // The combo box selects the item whose index equals the number: nCount 2 selects
                // "two".
                TcComboBox combo = new TcComboBox { ItemStrings = new string[] { "zero", "one", "two" }, AdsPlcServer = server, PlcVariableName = "MAIN.nCount" };
                TcComboBox level = new TcComboBox { ItemStrings = new string[] { "low", "high" }, AdsPlcServer = server, PlcVariableName = "MAIN.fLevel" };
                TcTrackBar slider = new TcTrackBar { AdsPlcServer = server, PlcVariableName = "MAIN.fTemp" };
                int[] calls = new int[4];
                combo.ValueChanged += (sender, item) => calls[0]++;
                combo.ValueChanged += (sender, item) => calls[1]++;
                slider.PlcVarValueChanged += (sender, item) => calls[2]++;
                slider.PlcVarValueChanged += (sender, item) => calls[3]++;
                using (Show(combo, level, slider))
                {
                    AdsDevice.SetValue("MAIN.nCount", (short)2);
                    AdsDevice.SetValue("MAIN.fTemp", 30f);
                    // The REAL 1.5 selects index 1 of the two items, and the device still holds
                    // 1.5 afterwards, so following does not write back a rounded value.
                    AdsDevice.SetValue("MAIN.fLevel", 1.5f);
                    Assert.True(Ui.Until(() => combo.SelectedIndex == 2 && slider.Value == 30 && level.SelectedIndex == 1));
                    Assert.Equal(1.5f, AdsDevice.GetValue("MAIN.fLevel"));
                    Assert.DoesNotContain(0, calls);

                    // Setting SelectedIndex writes the index at once. A slider value reaches the
                    // device only when OnScroll is raised, and it is written as a float, 60f.
                    combo.SelectedIndex = 1;
                    Assert.Equal((short)1, AdsDevice.GetValue("MAIN.nCount"));
                    slider.Value = 60;
                    Ui.Raise(slider, "OnScroll", EventArgs.Empty);
                    Assert.Equal(60f, AdsDevice.GetValue("MAIN.fTemp"));
                    // A value of 150, beyond the slider's range, shows as 100.
                    AdsDevice.SetValue("MAIN.fTemp", 150f);
                    Assert.True(Ui.Until(() => slider.Value == 100));
                }
                int[] before = (int[])calls.Clone();
                AdsDevice.SetValue("MAIN.nCount", (short)0);
                AdsDevice.SetValue("MAIN.fTemp", 5f);
                Ui.Pump(300);
                Assert.Equal(before, calls);
            }
        }

        [Fact]
        public void ProgressBarsFollowTheValueClampedToTheirRange()
        {
            Ui.Device();
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            {
                TcProgressBar bar = new TcProgressBar { AdsPlcServer = server, PlcVariableName = "MAIN.nCount" };
                TcSmoothProgressBar smooth = new TcSmoothProgressBar { AdsPlcServer = server, PlcVariableName = "MAIN.nCount" };
                // TcProgressBar shows its value through the ProgressBar it holds as its first
                // child. TcSmoothProgressBar exposes Value itself.
                ProgressBar inner = (ProgressBar)bar.Controls[0];
                using (Show(bar, smooth))
                {
                    AdsDevice.SetValue("MAIN.nCount", (short)40);
                    Assert.True(Ui.Until(() => inner.Value == 40 && smooth.Value == 40));
                    // 150 lies above the range and both bars show 100.
                    AdsDevice.SetValue("MAIN.nCount", (short)150);
                    Assert.True(Ui.Until(() => inner.Value == 100 && smooth.Value == 100));
                }
            }
        }

        [Fact]
        public void PictureBoxShowsTheOnOrOffImage()
        {
            Ui.Device();
            string on = Path.Combine(Path.GetTempPath(), "tc-on.png");
            string off = Path.Combine(Path.GetTempPath(), "tc-off.png");
            // Writes a 4 by 4 PNG for each state, red for on and blue for off, so the test can
            // tell which image is shown from one pixel.
            foreach (string file in new string[] { on, off })
                using (Bitmap image = new Bitmap(4, 4))
                {
                    using (Graphics g = Graphics.FromImage(image))
                        g.Clear(file == on ? Color.Red : Color.Blue);
                    image.Save(file, ImageFormat.Png);
                }
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            {
                TcPictureBox picture = new TcPictureBox { ImageLocationIndicatorOn = on, ImageLocationIndicatorOff = off, AdsPlcServer = server, PlcVariableName = "MAIN.bFlag" };
                PictureBox inner = (PictureBox)picture.Controls[0];
                Func<Color> shown = () => inner.Image == null ? Color.Empty : ((Bitmap)inner.Image).GetPixel(0, 0);
                object handed = null;
                int calls = 0;
                picture.PlcVarValueChanged += (sender, item) => handed = item.PlcObject;
                picture.PlcVarValueChanged += (sender, item) => calls++;
                using (Show(picture))
                {
                    // bFlag starts false here, so the off image, blue, is expected first.
                    Assert.True(Ui.Until(() => shown().ToArgb() == Color.Blue.ToArgb()));
                    Image first = inner.Image;
                    AdsDevice.SetValue("MAIN.bFlag", true);
                    Assert.True(Ui.Until(() => shown().ToArgb() == Color.Red.ToArgb()));
                    Assert.True(Ui.Until(() => true.Equals(handed)));
                    // The first image must already be disposed, since reading Width of a disposed
                    // GDI+ image throws ArgumentException, so each change of image releases the
                    // old one.
                    Assert.Throws<ArgumentException>(() => first.Width);
                }
                int before = calls;
                AdsDevice.SetValue("MAIN.bFlag", false);
                Ui.Pump(300);
                Assert.Equal(before, calls);
            }
        }

        [Fact]
        public void ValueTableFillsColumnsFromArraysAndReportsDoubleClicks()
        {
            Ui.Device();
            // aValues holds five two-byte INTs, ten bytes in all. aNames holds four STRING(20),
            // each taking 21 bytes with its terminator, 84 bytes in all.
            AdsDevice.Declare("MAIN.aValues", "ARRAY [1..5] OF INT", AdsDatatypeId.ADST_INT16, 10, "");
            AdsDevice.Declare("MAIN.aNames", "ARRAY [0..3] OF STRING(20)", AdsDatatypeId.ADST_BIGTYPE, 84, "");
            AdsDevice.SetValue("MAIN.aValues", new short[] { 1, 2, 3, 4, 5 });
            AdsDevice.SetValue("MAIN.aNames", new string[] { "a", "b", "c", "d" });
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            {
                TcValueTable table = new TcValueTable();
                // Each PlcVariableName goes to the column chosen by the CaptionIndex set just
                // before it, so the order of these assignments matters: aValues fills column 2
                // with format 00, and aNames fills column 3.
                table.CaptionIndex = 2;
                table.PlcVariableName = "MAIN.aValues";
                table.FormatString = "00";
                table.CaptionIndex = 3;
                table.PlcVariableName = "MAIN.aNames";
                table.AdsPlcServer = server;
                ListView list = (ListView)table.Controls[0];
                string clicked = null;
                table.DoubleClickList += value => clicked = value;
                using (Show(table))
                {
                    // Five rows follow the longer array. The four names fill rows 0 to 3 of column
                    // 3, and the fifth INT shows as 05 in column 2.
                    Assert.True(Ui.Until(() => list.Items.Count == 5 && list.Items[3].SubItems[3].Text == "d"));
                    Assert.Equal("05", list.Items[4].SubItems[2].Text);
                    Assert.Equal("a", list.Items[0].SubItems[3].Text);
                    // Description takes a one-based row number, so row 2 writes "second" into
                    // column 1 of Items[1].
                    table.Description(2, "second");
                    Assert.Equal("second", list.Items[1].SubItems[1].Text);

                    // Double-clicking reports the focused row's formatted value, 02 for the second
                    // row.
                    list.Items[1].Focused = true;
                    Ui.Raise(list, "OnDoubleClick", EventArgs.Empty);
                    Assert.Equal("02", clicked);
                }
            }
        }

        [Fact]
        public void PlcConnectHandlersGetTheValueAndTheTag()
        {
            Ui.Device();
            AdsDevice.SetValue("MAIN.fTemp", 1.5f);
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            using (TcPlcConnect connect = new TcPlcConnect { ConnectionTag = "tag", AdsPlcServer = server, PlcVariableName = "MAIN.fTemp" })
            {
                object value = null, tag = null;
                // A handler added and then removed must not stop the other handler from receiving
                // the value and the ConnectionTag.
                TcPlcValueChangedEventHandler other = (sender, item) => { };
                connect.ValueChanged += other;
                connect.ValueChanged += (sender, item) => { value = item.PlcObject; tag = item.ConnectionTag; };
                connect.ValueChanged -= other;
                Assert.True(Ui.Until(() => value != null));
                Assert.Equal(1.5f, value);
                Assert.Equal("tag", tag);
            }
        }

        [Fact]
        public void BindingsOutliveStopAndRunAndClearOnDisconnect()
        {
            Ui.Device();
            AdsDevice.Declare("MAIN.aBig", "ARRAY [0..2999] OF INT", AdsDatatypeId.ADST_INT16, 6000, "");
            AdsDevice.SetValue("MAIN.nCount", (short)3);
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            {
                TcText count = new TcText { AdsPlcServer = server, PlcVariableName = "MAIN.nCount" };
                using (Show(count))
                {
                    Assert.True(Ui.Until(() => count.LabelText == "3"));
                    // While the PLC is stopped, a new binding to a 6000-byte array is added and
                    // nCount is changed.
                    AdsDevice.PlcState = AdsState.Stop;
                    Assert.True(Ui.Until(() => !server.PlcIsRunning));
                    TcPlcConnect big = new TcPlcConnect { AdsPlcServer = server, PlcVariableName = "MAIN.aBig" };
                    big.ValueChanged += (sender, item) => { };
                    AdsDevice.SetValue("MAIN.nCount", (short)9);
                    AdsDevice.PlcState = AdsState.Run;
                    // After Run the label must show 9 and then 10, so existing bindings resume
                    // after a stop and start.
                    Assert.True(Ui.Until(() => count.LabelText == "9"));
                    AdsDevice.SetValue("MAIN.nCount", (short)10);
                    Assert.True(Ui.Until(() => count.LabelText == "10"));

                    // Disconnect clears the label at once, with no wait before the assert.
                    server.PlcClient.Disconnect(0);
                    Assert.Equal("", count.LabelText);
                }
            }
        }
    }
}
