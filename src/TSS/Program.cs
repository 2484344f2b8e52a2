using System;
using System.Threading;
using System.Windows.Forms;
using Utility;

namespace TSS
{
    static class Program
    {
        // Window messages by name: another instance, the updater or the tray tool posts these to
        // the running TSS.
        public const string ShowOrigInstanceMessage = "TSS_ShowOrigInstance";
        public const string ExitOrigInstanceMessage = "TSS_ExitOrigInstance";
        public const string RejectAgreementMessage = "TSS_RejectAgreement";

        public const string HideSwitch = "/hide";
        public const string SignalledSwitch = "/signalled";
        public const string ExitSwitch = "/exit";
        public const string RejectSwitch = "/reject";

        private const string m_csInstanceMutex = "Solvimex_TSS_Instance";
        private const string m_csInitCompleteEvent = "Solvimex_TSS_InitComplete";
        /// <summary>
        /// Milliseconds a second instance waits for the first to finish loading before it posts.
        /// </summary>
        private const int m_cnInitCompleteTimeout = 30000;

        private static Mutex m_mtxInstance;
        private static EventWaitHandle m_ewhInitComplete;

        /// <summary>
        /// True when another program started this launch on purpose (SignalledSwitch).
        /// </summary>
        public static bool Signalled { get; private set; }

        [STAThread]
        static void Main(string[] args)
        {
            TSSForm.wm_ShowOrigInstance = NativeMethods.User32.RegisterWindowMessage(ShowOrigInstanceMessage);
            TSSForm.wm_ExitOrigInstance = NativeMethods.User32.RegisterWindowMessage(ExitOrigInstanceMessage);
            TSSForm.wm_RejectAgreement = NativeMethods.User32.RegisterWindowMessage(RejectAgreementMessage);

            bool bHide = HasSwitch(args, HideSwitch);
            bool bExit = HasSwitch(args, ExitSwitch);
            bool bReject = HasSwitch(args, RejectSwitch);
            Signalled = HasSwitch(args, SignalledSwitch);

            if (!SingletonApp.IsFirstInstance(m_csInstanceMutex, out m_mtxInstance))
            {
                InitCompleteEvent.WaitOne(m_cnInitCompleteTimeout);

                uint nMessage = bExit ? TSSForm.wm_ExitOrigInstance : (bReject ? TSSForm.wm_RejectAgreement : TSSForm.wm_ShowOrigInstance);
                SingletonApp.PostMessageToAll(nMessage);
                return;
            }

            // A request for a running instance that finds none has nothing to do.
            if (bExit || bReject)
            {
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            TSSForm form = new TSSForm(bHide);
            try
            {
                Application.Run(form);
            }
            catch (ObjectDisposedException) when (form.IsDisposed)
            {
                // Mono goes on showing a form that closed itself in its Load event.
            }
        }

        /// <summary>
        /// Called once the form has loaded, so that a second instance may post its message.
        /// </summary>
        public static void InitComplete()
        {
            InitCompleteEvent.Set();
        }

        private static EventWaitHandle InitCompleteEvent
        {
            get
            {
                if (m_ewhInitComplete == null)
                {
                    m_ewhInitComplete = new EventWaitHandle(false, EventResetMode.ManualReset, m_csInitCompleteEvent);
                }
                return m_ewhInitComplete;
            }
        }

        private static bool HasSwitch(string[] args, string sSwitch)
        {
            return Array.Exists(args, s => String.Equals(s, sSwitch, StringComparison.OrdinalIgnoreCase));
        }
    }
}
