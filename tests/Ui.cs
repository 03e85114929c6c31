using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TwinCAT.Ads;
using Xunit;

// WinForms timers misfire under Mono when tests run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Privalix.Forms.Tests
{
    /// <summary>
    /// Pumps the message loop, so the stand-in's notifications and the library's timers run.
    /// </summary>
    static class Ui
    {
        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return condition();
        }

        public static void Pump(int milliseconds)
        {
            Until(() => false, milliseconds);
        }

        public static string Text(Control control, string childName)
        {
            return control.Controls[childName].Text;
        }

        /// <summary>Calls a control's protected On... method, as the control's own input would.</summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { e.GetType() }, null)
                .Invoke(control, new object[] { e });
        }

        /// <summary>
        /// Runs action; a timer hands each modal form that it opens to handle, which must close it.
        /// </summary>
        public static void WithModal(Action action, Action<Form> handle)
        {
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 200;
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in new ArrayList(Application.OpenForms))
                        if (form.Modal)
                            handle(form);
                };
                timer.Start();
                action();
            }
        }

        /// <summary>A fresh device, running, with the variables most tests use.</summary>
        public static void Device()
        {
            AdsDevice.Clear();
            AdsDevice.Declare("MAIN.bFlag", "BOOL", AdsDatatypeId.ADST_BIT, 1, "a flag");
            AdsDevice.Declare("MAIN.nCount", "INT", AdsDatatypeId.ADST_INT16, 2, "a counter");
            AdsDevice.Declare("MAIN.fTemp", "REAL", AdsDatatypeId.ADST_REAL32, 4, "");
            AdsDevice.Declare("MAIN.sText", "STRING(80)", AdsDatatypeId.ADST_STRING, 81, "");
        }
    }
}
