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
                TcText count = new TcText { FormatString = "000", AdsPlcServer = server, PlcVariableName = "MAIN.nCount" };
                TcText temp = new TcText { FormatString = "0.00", AdsPlcServer = server, PlcVariableName = "MAIN.fTemp" };
                TcText text = new TcText { AdsPlcServer = server, PlcVariableName = "MAIN.sText" };
                TcText flag = new TcText { AdsPlcServer = server, PlcVariableName = "MAIN.bFlag" };
                object seen = null;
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
    }
}
