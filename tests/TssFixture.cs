using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PluginLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TSS.Tests
{
    /// <summary>
    /// Runs TSSForm as Program does, from the test folder (plugin and user32 stand-in beside it), on
    /// a fresh copy of the stand-in machine's data.
    /// </summary>
    public abstract class TssFixture : IDisposable
    {
        protected const string TssKey = @"HKLM\SOFTWARE\Solvimex\TSU\TSS";
        protected const string RunKey = @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        protected static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "tss-test-" + Guid.NewGuid().ToString("N"));
        protected TSSForm Form;

        protected TssFixture()
        {
            Directory.CreateDirectory(Path.Combine(DataDir, "server"));
            foreach (string sFile in Directory.GetFiles(Path.Combine(BaseDir, "machine"), "*", SearchOption.AllDirectories))
                File.Copy(sFile, DataDir + sFile.Substring(Path.Combine(BaseDir, "machine").Length));
            Environment.SetEnvironmentVariable("TMACHINFO_DIR", DataDir);
            Environment.SetEnvironmentVariable("TNC_DIR", null);
            Directory.SetCurrentDirectory(BaseDir);

            // As Program.Main does before it runs the form.
            Type program = typeof(TSSForm).Assembly.GetType("TSS.Program");
            Type user32 = typeof(TSSForm).Assembly.GetType("Utility.NativeMethods+User32");
            foreach (string sName in new[] { "ShowOrigInstance", "ExitOrigInstance", "RejectAgreement" })
            {
                object sMessage = program.GetField(sName + "Message").GetValue(null);
                typeof(TSSForm).GetField("wm_" + sName).SetValue(null, user32.GetMethod("RegisterWindowMessage").Invoke(null, new[] { sMessage }));
            }
        }

        protected TSSForm Start(bool bHide)
        {
            Form = new TSSForm(bHide);
            try
            {
                Form.Show();
            }
            catch (ObjectDisposedException) when (Form.IsDisposed)
            {
                // As Program: under Mono, a form that closed itself in Load.
            }
            Pump();
            return Form;
        }

        /// <summary>
        /// Broadcasts a window message as a second instance does, through the user32 stand-in.
        /// </summary>
        protected static void Post(uint nMessage)
        {
            typeof(TSSForm).Assembly.GetType("Utility.SingletonApp").GetMethod("PostMessageToAll").Invoke(null, new object[] { nMessage });
            Pump(50);
        }

        protected static void Pump(int nRounds = 20)
        {
            for (int i = 0; i < nRounds; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Answers the next dialog: clicks the named button of the form that holds one, or closes
        /// any other (a message box).
        /// </summary>
        protected static void Answer(string sButton, Action<Form> prepare = null)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => !(f is TSSForm) && f.Visible);
                if (dialog == null)
                    return;
                timer.Stop();
                if (prepare != null)
                    prepare(dialog);
                Control[] buttons = sButton == null ? new Control[0] : dialog.Controls.Find(sButton, true); // Mono: Find("") throws
                if (buttons.Length > 0)
                    ((Button)buttons[0]).PerformClick();
                else
                    dialog.Close();
            };
            timer.Start();
        }

        protected object Call(string sMethod, params object[] args)
        {
            try
            {
                return typeof(TSSForm).GetMethod(sMethod, Any).Invoke(Form, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        protected T Get<T>(string sField)
        {
            return (T)typeof(TSSForm).GetField(sField, Any).GetValue(Form);
        }

        protected void Set(string sField, object value)
        {
            typeof(TSSForm).GetField(sField, Any).SetValue(Form, value);
        }

        /// <summary>
        /// The stand-in plugin, the only one TSS loads here.
        /// </summary>
        protected Plugin StandIn
        {
            get { return (Plugin)Get<ArrayList>("m_aPlugins")[0]; }
        }

        /// <summary>
        /// The user message timer is static and would tick on after the test's form is gone.
        /// </summary>
        protected void StopMessageTimer()
        {
            Get<System.Windows.Forms.Timer>("m_timerUserMessage").Stop();
        }

        /// <summary>
        /// A date as SaveSettings writes it.
        /// </summary>
        protected static DateTime Date(string sRegistryValue)
        {
            return DateTime.ParseExact(sRegistryValue, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        protected Control Find(string sName)
        {
            return Form.Controls.Find(sName, true)[0];
        }

        /// <summary>
        /// A value of the stand-in registry, or null.
        /// </summary>
        protected string Reg(string sName, string sKey = TssKey)
        {
            string[] asValue = File.ReadAllLines(Path.Combine(DataDir, "registry.txt")).Select(l => l.Split('\t'))
                .FirstOrDefault(a => a[0] == sKey && a[1] == sName);
            return asValue == null ? null : asValue[3];
        }

        protected void SetReg(string sName, string sType, string sValue, string sKey = TssKey)
        {
            File.AppendAllText(Path.Combine(DataDir, "registry.txt"), sKey + "\t" + sName + "\t" + sType + "\t" + sValue + "\n");
        }

        protected void Accepted()
        {
            SetReg("AccessAgreementAccepted", "dword", "1");
        }

        public void Dispose()
        {
            if (Form != null && !Form.IsDisposed)
            {
                Set("m_bAllowQuit", true);
                Form.Close();
                Form.Dispose();
            }
            if (Form != null)
                Get<System.Windows.Forms.Timer>("timerBgCheck").Stop(); // a tick that closed TSS turns it back on
            Pump(2);
            Directory.Delete(DataDir, true);
        }
    }
}
