// The library's example: one form whose controls are bound to the variables of the stand-in PLC
// (stubs/TwinCAT.Ads), declared at start as a PLC program would hold them.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TwinCAT.Ads;

namespace Privalix.Forms.Example
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the thread that runs Application.Run.
        /// </summary>
        [STAThread]
        static void Main()
        {
            AdsDevice.Declare("MAIN.bRun", "BOOL", AdsDatatypeId.ADST_BIT, 1, "machine running");
            AdsDevice.Declare("MAIN.nLevel", "INT", AdsDatatypeId.ADST_INT16, 2, "fill level in %");
            AdsDevice.Declare("MAIN.nMode", "INT", AdsDatatypeId.ADST_INT16, 2, "0 off, 1 manual, 2 auto");
            AdsDevice.Declare("MAIN.fTemp", "REAL", AdsDatatypeId.ADST_REAL32, 4, "temperature");
            // STRING(80) takes 81 bytes: 80 characters and the terminating zero byte.
            AdsDevice.Declare("MAIN.sName", "STRING(80)", AdsDatatypeId.ADST_STRING, 81, "batch name");
            AdsDevice.Declare("MAIN.aValues", "ARRAY [1..5] OF INT", AdsDatatypeId.ADST_INT16, 10, "");
            AdsDevice.Declare("MAIN.aNames", "ARRAY [0..4] OF STRING(20)", AdsDatatypeId.ADST_BIGTYPE, 105, "");
            AdsDevice.Declare("MAIN.stAxis", "ST_AXIS", AdsDatatypeId.ADST_BIGTYPE, 6, "axis");
            AdsDevice.Declare("MAIN.stAxis.nSpeed", "INT", AdsDatatypeId.ADST_INT16, 2, "");
            AdsDevice.Declare("MAIN.stAxis.fPos", "REAL", AdsDatatypeId.ADST_REAL32, 4, "");
            // The casts make Encode write exactly the two bytes of an INT. MAIN.bRun and
            // MAIN.stAxis keep the zeros the memory starts with, so bRun reads false.
            AdsDevice.SetValue("MAIN.nLevel", (short)40);
            AdsDevice.SetValue("MAIN.nMode", (short)1);
            AdsDevice.SetValue("MAIN.fTemp", 21.5f);
            AdsDevice.SetValue("MAIN.sName", "Batch 7");
            // Encode splits the 10 bytes into five parts of 2, one per element.
            AdsDevice.SetValue("MAIN.aValues", new short[] { 10, 20, 30, 40, 50 });
            // Each name goes into its own 21-byte part. That part is zero-filled first and takes
            // at most 20 bytes of text.
            AdsDevice.SetValue("MAIN.aNames", new string[] { "Inlet", "Mixer", "Heater", "Pump", "Outlet" });

            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }

    class ExampleForm : Form
    {
        public ExampleForm()
        {
            TcAdsPlcServer server = new TcAdsPlcServer(801, "");
            string folder = AppDomain.CurrentDomain.BaseDirectory;

            TcSystemState state = new TcSystemState { Location = new Point(10, 10), AdsPlcServer = server };
            TcText level = new TcText { Location = new Point(10, 50), Title = "Level", FormatString = "000", AdsPlcServer = server, PlcVariableName = "MAIN.nLevel" };
            TcText name = new TcText { Location = new Point(160, 50), Size = new Size(200, 65), Title = "Batch", IsInput = true, AdsPlcServer = server, PlcVariableName = "MAIN.sName" };
            // Three controls share MAIN.bRun, and three further down share MAIN.nLevel, which is
            // 40 at start.
            TcButton toggle = new TcButton { Location = new Point(10, 125), Text = "Run", ButtonType = TcButtonType.Toggle, AdsPlcServer = server, PlcVariableName = "MAIN.bRun" };
            TcCheckBox run = new TcCheckBox { Location = new Point(95, 125), Text = "Running", AdsPlcServer = server, PlcVariableName = "MAIN.bRun" };
            TcPictureBox lamp = new TcPictureBox { Location = new Point(200, 125), Size = new Size(24, 24), ImageLocationIndicatorOn = Path.Combine(folder, "on.png"), ImageLocationIndicatorOff = Path.Combine(folder, "off.png"), AdsPlcServer = server, PlcVariableName = "MAIN.bRun" };
            TcTrackBar slider = new TcTrackBar { Location = new Point(10, 160), Width = 350, AdsPlcServer = server, PlcVariableName = "MAIN.nLevel" };
            TcProgressBar bar = new TcProgressBar { Location = new Point(10, 210), Width = 350, AdsPlcServer = server, PlcVariableName = "MAIN.nLevel" };
            TcSmoothProgressBar smooth = new TcSmoothProgressBar { Location = new Point(10, 240), Width = 350, BarText = "0", AdsPlcServer = server, PlcVariableName = "MAIN.nLevel" };
            // Item order matches the values declared for MAIN.nMode: 0 Off, 1 Manual, 2 Auto.
            TcComboBox mode = new TcComboBox { Location = new Point(10, 270), ItemStrings = new string[] { "Off", "Manual", "Auto" }, AdsPlcServer = server, PlcVariableName = "MAIN.nMode" };
            TcRadioButton manual = new TcRadioButton { Location = new Point(160, 270), Text = "Manual", AdsPlcServer = server, PlcVariableName = "MAIN.nMode" };
            // CaptionIndex is set before the ColumnText and PlcVariableName that follow it, first
            // with 2 and then with 3. AdsPlcServer is set only after both.
            TcValueTable table = new TcValueTable { Location = new Point(10, 300), Size = new Size(350, 150) };
            table.CaptionIndex = 2;
            table.ColumnText = "Value";
            table.PlcVariableName = "MAIN.aValues";
            table.CaptionIndex = 3;
            table.ColumnText = "Name";
            table.PlcVariableName = "MAIN.aNames";
            table.AdsPlcServer = server;
            TcSymbolBrowser browser = new TcSymbolBrowser { Location = new Point(380, 10), Size = new Size(300, 440), AdsPlcServer = server };
            // It is not added to Controls and is used here only for its ValueChanged event. The
            // handler writes the temperature into the form title, replacing the "Example" set
            // below.
            TcPlcConnect temp = new TcPlcConnect { AdsPlcServer = server, PlcVariableName = "MAIN.fTemp" };
            temp.ValueChanged += (sender, item) => Text = "Example - temperature " + item.PlcObject;

            Text = "Example";
            ClientSize = new Size(690, 460);
            Controls.AddRange(new Control[] { state, level, name, toggle, run, lamp, slider, bar, smooth, mode, manual, table, browser });
        }
    }
}
