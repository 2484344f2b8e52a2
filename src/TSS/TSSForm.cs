/*
 * Hosts the main window of a tray program that loads plugin DLLs, shows their pages and runs a
 * scheduled update check through the TMachInfo service using CMachInfo. Load runs a chain of gate
 * checks (service, audit mode, TEW EULA state, manufacturer, settings) and then loads the plugins.
 * Any failure records an ExitCode and closes the form. Shown settles the access agreement, saves
 * settings and starts the plugins; while the window is hidden, timerBgCheck drives critical-item
 * checks and update retrieval, both timed against dates kept in the registry by ReadSettings and
 * SaveSettings. Plugins call back through IPluginContainer to post messages, switch pages and
 * block updates. Closing is turned into hiding unless m_bAllowQuit has been set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using libTMachInfo;
using PluginLib;
using System.ServiceProcess;
using Utility;
using TSensLib;

namespace TSS
{
    public partial class TSSForm : Form, IPluginContainer
    {
        /// <summary>
        /// Balloon display time in milliseconds, passed to NotifyIcon.ShowBalloonTip by
        /// ShowBubbleMessage.
        /// </summary>
        private const int BUBBLE_TIMEOUT = 5000;
        /// <summary>
        /// Drives the user message queue. It is static, so each TSSForm constructor replaces it
        /// with a new 2000 ms timer bound to that instance's TimerUserMessage_Tick.
        /// </summary>
        private static System.Windows.Forms.Timer m_timerUserMessage;
        private static System.Diagnostics.TraceSource tsTracer = new TraceSource("TSS.TSSForm");

        /// <summary>
        /// Standard Win32 message and power-broadcast codes handled in WndProc and
        /// PowerBroadcastHandler.
        /// </summary>
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_ENDSESSION = 0x0016;
        private const int WM_ACTIVATEAPP = 0x001C;
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_APMSUSPEND = 0x0004;
        private const int PBT_APMRESUMESUSPEND = 0x0012;

        /// <summary>
        /// Set just before a failing step closes the form. FormClosing reads it to decide whether
        /// to skip saving entirely (the first four failure kinds after NormalExit, except
        /// UnsupportedSystem) and whether to turn off run-at-startup.
        /// </summary>
        public enum ExitCode
        {
            NormalExit = 0,
            ServiceNotAvailable,
            PreinstallIncomplete,
            UnsupportedSystem,
            InitializationError,
            NoPluginsFound,
            TSSIsExpired,
            AccessAgreementRejected
        }

        /// <summary>
        /// Window message IDs that WndProc compares against, so another instance of the program can
        /// restore this one, make it exit, or report a rejected agreement.
        /// </summary>
        public static uint wm_ShowOrigInstance;
        public static uint wm_ExitOrigInstance;
        public static uint wm_RejectAgreement;

        /// <summary>
        /// True for a background (hidden) start. Shown clears it after hiding, and ShowUI clears it
        /// once the agreement is accepted, so later restores show the window normally.
        /// </summary>
        private bool m_bHide = true;
        /// <summary>
        /// Holds Plugin objects that passed Init and returned at least one page. ShowPluginButtons
        /// sorts it by DisplayOrder, and every later loop runs over it in that order.
        /// </summary>
        private ArrayList m_aPlugins = new ArrayList();
        /// <summary>
        /// Names of plugins that currently block update checks. While it is non-empty, btnUpdate is
        /// disabled, and so is timerBgCheck through EnableBgCheckTimer.
        /// </summary>
        private ArrayList m_aDisableUpdatePlugins = new ArrayList();

        private ExitCode m_nExitCode;
        /// <summary>
        /// FormClosing cancels the close and only hides the window unless this is true or the
        /// service period has expired. Every path that really exits sets it before calling Close.
        /// </summary>
        private bool m_bAllowQuit = false;
        /// <summary>
        /// Set only at the end of a successful ReadSettings. FormClosing uses it so that an early
        /// exit does not overwrite stored values with defaults.
        /// </summary>
        private bool m_bSettingsRead = false;

        /// <summary>
        /// Captured in the constructor. The Plugins folder is resolved relative to it in Load.
        /// </summary>
        private string m_sWorkingDir;
        /// <summary>
        /// The plugin and page shown in panelPlugin. SwitchPluginPage keeps them in step, and
        /// ShowPluginButtons sets them first, before any button or menu handler can run.
        /// </summary>
        private Plugin m_pluginCurrent;
        private PluginPage m_pluginPageCurrent;

        private string m_sModel;
        private string m_sSerial;
        private string m_sPartNum;
        private string m_sRegion;
        private string m_sOsName;
        private string m_sOsServicePack;

        /// <summary>
        /// Value names written under m_csRegKey by SaveSettings and read back by ReadSettings.
        /// Dates are stored as invariant-culture "MM/dd/yyyy HH:mm:ss" strings.
        /// </summary>
        private const string m_csFirstCheckForUpdates = "FirstCheckForUpdates";
        private const string m_csFirstServiceDate = "FirstServiceDate";
        private const string m_csLastCheckForUpdates = "LastCheckForUpdates";
        private const string m_csNextActionDate = "NextActionDate";
        private const string m_csPrivacyAgreementAcceptedDate = "PrivacyAgreementAcceptedDate";
        private const string m_csAccessAgreementAccepted = "AccessAgreementAccepted";
        private const string m_csUpdateRetryCount = "RetryCount";
        private const string m_csTNCComponentName = "TSS";
        private const string m_csTNCMessageOwner = "Solvimex";
        private const string m_csTNCResponseMessage = "TSS_TNCResponse";
        /// <summary>
        /// Registry paths are given in the abbreviated HKLM form that CMachInfo.ReadRegistry and
        /// WriteRegistry accept here.
        /// </summary>
        private const string m_csRegKey = @"HKLM\SOFTWARE\Solvimex\TSU\TSS";
        private const string m_csTSSOOBEActivatedPath = @"HKLM\SOFTWARE\SOLVIMEX\OOBE_EULA";
        private const string m_csTSSOOBEActivatedValue = "TSS OOBE Activated";
        /// <summary>
        /// Minutes between CheckForCriticalItems passes over the plugins.
        /// </summary>
        private const int m_cnCriticalItemCheckInterval = 30;

        /// <summary>
        /// DateTime.MinValue in any of these date fields means "not set". CheckExpiration,
        /// CheckRetryTimeout, CalcNextActionDate and the last-update label all test for it.
        /// </summary>
        private DateTime m_dtFirstServiceDate;
        /// <summary>
        /// The single schedule point. It is compared with the clock to decide when the next update
        /// retrieval happens, or, before the agreement is accepted, when the next agreement
        /// reminder is shown.
        /// </summary>
        private DateTime m_dtNextActionDate;
        private DateTime m_dtCheckForCriticalItems;
        private DateTime m_dtLastCheckForUpdates;
        private DateTime m_dtFirstCheckForUpdates;
        /// <summary>
        /// Consecutive failed background retrievals. It sets the backoff delay and is reset to zero
        /// on success.
        /// </summary>
        private uint m_nUpdateRetryCount;
        private bool m_bAccessAgreementAccepted;
        /// <summary>
        /// The message currently in transit or shown as a balloon. ShowUserMessage refuses to queue
        /// a new message equal to it, and BubbleMessageClosed clears it.
        /// </summary>
        private UserMessage m_umsgLastUserMessage;
        private DateTime m_dtAppLaunchDate = DateTime.Now;
        /// <summary>
        /// Minutes between agreement reminders. CheckAccessAgreement replaces it with the reminder
        /// days chosen by the user, converted to minutes.
        /// </summary>
        private int m_nBubbleInterval = 120;
        private int m_nBgCheckInterval = 43200; //30 days, in minutes
        /// <summary>
        /// While true, TimerUserMessage_Tick stops dequeuing, so balloons never overlap.
        /// </summary>
        private bool m_bBubbleMessageActive = false;
        private Queue m_qMessages = new Queue();
        /// <summary>
        /// The plugin that raised the current balloon. BubbleMessageClicked switches to its first
        /// page.
        /// </summary>
        private Plugin m_pluginMessage;
        private TNC.TosNcCom m_TosNcCom;
        /// <summary>
        /// Message ID returned by TosNcCom.Init. Zero means no ID was obtained, and WndProc then
        /// skips the TNC branch.
        /// </summary>
        private uint m_nTNCResponseMessage;
        bool m_bTSSOOBEActivated;

        // Flag is raised if a user agreement has been read and accepted
        public bool AccessAgreementAccepted { get { return m_bAccessAgreementAccepted; } }
        
        /// <summary>
        /// Sets the minimized state before InitializeComponent so that a hidden start never flashes
        /// a normal window. The TNC channel and the message timer are created here, before Load can
        /// queue any message.
        /// </summary>
        public TSSForm(bool bHide)
        {
            m_bHide = bHide;

            m_sWorkingDir = Directory.GetCurrentDirectory();

            if (m_bHide)
            {
                 WindowState = FormWindowState.Minimized;
            }

            InitializeComponent();

            ResizeFormIfNeeded();

            m_TosNcCom = new TNC.TosNcCom();
            // The returned ID is what WndProc matches to route TNC notifications into
            // ProcessTNCNotification.
            m_nTNCResponseMessage = m_TosNcCom.Init(m_csTNCComponentName, m_csTNCMessageOwner, m_csTNCResponseMessage);
            if (m_nTNCResponseMessage != 0)
            {
                m_TosNcCom.Category = TNC.TNC_CATEGORY_ENUM.TNC_CAT_SERVICE;
                m_TosNcCom.ResponseType = TNC.TNC_RESPONSE_TYPE_ENUM.TNC_RESTYPE_OPEN;
            }

			//Create timer for use in displaying status bar messages
            m_timerUserMessage = new System.Windows.Forms.Timer();
            // Two-second polling of m_qMessages. ShowUserMessage starts it, and
            // TimerUserMessage_Tick stops it once the queue is drained.
            m_timerUserMessage.Interval = 2000;
            m_timerUserMessage.Tick += new System.EventHandler(this.TimerUserMessage_Tick);
        }

        /// <summary>
        /// Reads DisplayVersion from an uninstall registry key and appends it to the caption. If
        /// the read fails, the title stays unchanged.
        /// </summary>
        private void AppendVersionToTitle()
        {
            CMachInfo cMachInfo = new CMachInfo();
            string sTssVersion;

            CMachInfo.ReturnCode nRc = cMachInfo.ReadRegistry(out sTssVersion, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{AC6569FA-6919-442A-8552-073BE69E247A}", "DisplayVersion");
            // Only CMD_NOT_FOUND moves on to the Wow6432Node copy of the key. Other failures leave
            // nRc as it is, so no version is appended.
            if (nRc == CMachInfo.ReturnCode.CMD_NOT_FOUND)
            {
                // Failed to get the version of LansaDex using 32bit path. Try using 64bit path.
                nRc = cMachInfo.ReadRegistry(out sTssVersion, @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{AC6569FA-6919-442A-8552-073BE69E247A}", "DisplayVersion");
            }

            if (nRc == CMachInfo.ReturnCode.CMD_SUCCESS)
            {
                this.Text += " " + sTssVersion;
            }
        }

        /// <summary>
        /// Keeps the form inside the working area of its screen. An oversized form is moved to the
        /// origin and clipped to the working-area size. Otherwise the form is centred, for example
        /// a working area of 1920x1040 and an 800x600 form give a location of (560, 220).
        /// </summary>
        private void ResizeFormIfNeeded()
        {
            Rectangle screenBounds = Screen.GetWorkingArea(this);
            Size formSize;

            // A minimized form (hidden start) reports a collapsed Size, so RestoreBounds gives the
            // size it will have when restored.
            if (this.WindowState == FormWindowState.Normal)
                formSize = this.Size;
            else 
                formSize = this.RestoreBounds.Size;

            if (formSize.Width > screenBounds.Width || formSize.Height > screenBounds.Height)
            {
                this.Location = new System.Drawing.Point(0,0);
                this.Size = new Size(Math.Min(formSize.Width, screenBounds.Width), Math.Min(formSize.Height, screenBounds.Height));
            }
            else
            {
                Rectangle newFormBounds = new Rectangle(new System.Drawing.Point(0, 0), formSize);

                int nLeft = (screenBounds.Width - newFormBounds.Width) / 2;
                int nTop = (screenBounds.Height - newFormBounds.Height) / 2;

                this.Location = new System.Drawing.Point(nLeft, nTop);
            }
        }

        /// <summary>
        /// Decides between hiding and really exiting. The early-failure exit codes throw straight
        /// to the empty catch, which leaves e.Cancel false, so the form closes without stopping
        /// plugins or saving settings.
        /// </summary>
        private void TSSForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                switch (m_nExitCode)
                {
                    case ExitCode.ServiceNotAvailable:
                    case ExitCode.PreinstallIncomplete:
                    case ExitCode.InitializationError:
                    case ExitCode.NoPluginsFound:
                        throw new Exception("Exiting without saving settings.");
                }

                // Expiration is checked here without a message, so an expired installation is
                // allowed to close even when m_bAllowQuit is false.
                bool bExpired = CheckExpiration(false);
                
                //User can not normally Close form except when computer is shutting down or TSS is expired.
                if (m_bAllowQuit == false && bExpired == false)
                {
                    HideUI();
                    e.Cancel = true;
                }
                else
                {
                    // A rejected agreement, an unsupported machine or an expired service period
                    // all remove the run-at-startup entry, so the program does not relaunch at the
                    // next logon.
                    if (m_nExitCode == ExitCode.AccessAgreementRejected ||
                        m_nExitCode == ExitCode.UnsupportedSystem ||
                        bExpired == true)
                    {
                        EnableRunAtStartup(false);
                    }

                    // Plugins are stopped before SaveSettings so they can finish their own work
                    // first. The tray icon is hidden last so it does not stay behind after the
                    // process exits.
                    StopPlugins();

                    // An exit before ReadSettings ran (an unsupported system, a rejection at a
                    // hidden start) keeps the stored values instead of writing defaults over them.
                    if (m_bSettingsRead)
                    {
                        SaveSettings();
                    }

                    notifyIcon.Visible = false;

                    e.Cancel = false;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Must run after ReadSettings, which loads m_bTSSOOBEActivated from the registry. When
        /// that flag is off, the designer text of the link is kept.
        /// </summary>
        private void OverlayControlLabels()
        {

            if (m_bTSSOOBEActivated)
            {
                //Show "Access Agreement" link.
                linkAccessAgreement.Text = TSS.Properties.Resources.TSSForm_linkAccessAgreement_OE;
            }
        }
        /// <summary>
        /// Runs the startup gates in order. Each failed gate records an ExitCode, may show a
        /// message when not started hidden, and throws. The single catch sets m_bAllowQuit and
        /// closes, and FormClosing then decides from the ExitCode what to save.
        /// </summary>
        private void TSSForm_Load(object sender, EventArgs e)
        {
            try
            {
                //This needs to happen first for Form to hide before load is done. 
                //Otherwise if TSS is not supported then it shows up on Desktop.
                if (m_bHide)
                {
                    this.Hide();
                }

                // The tooltip is set before any gate can fail, so it does not depend on the checks
                // below.
                toolTipGeneral.SetToolTip(btnUpdate, TSS.Properties.Resources.CheckForUpdatesToolTip);

                //Check if service is running
                if (CheckServiceRunning() == false)
                {
                    ErrorLog(null, SeverityLevel.ERROR, "TSS Load: could not communicate with TMachInfo service");

                    if (m_bHide == false)
                    {
                        MessageBox.Show(TSS.Properties.Resources.ReadSettingsFailed, TSS.Properties.Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    m_nExitCode = ExitCode.ServiceNotAvailable;
                    throw new Exception("TSS Service is not running!");
                }

                //Check if machine is still in PreInstall Audit Mode.
                if (CheckPreinstallAuditMode())
                {
                    m_nExitCode = ExitCode.PreinstallIncomplete;
                    throw new Exception("Machine is still in Preinstall Audit mode.");
                }

                // Besides the return value, this call loads m_bAccessAgreementAccepted from the
                // registry. Everything that later reads AccessAgreementAccepted depends on it
                // running here.
                if (CheckTEWActiveEULAState())
                {
                    m_nExitCode = ExitCode.AccessAgreementRejected;
                    throw new Exception("TEW is present and user has not accepted EULA.");
                }

                if (IsSolvimexSystem() == false)
                {
                    if (m_bHide == false)
                    {
                        MessageBox.Show(TSS.Properties.Resources.NotSolvimexSystem, TSS.Properties.Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    m_nExitCode = ExitCode.UnsupportedSystem;
                    throw new Exception("Unsupported computer.");
                }

                //Read the settings from the Service Helper
                if (ReadSettings() == false)
                {
                    if (m_bHide == false)
                    {
                        MessageBox.Show(TSS.Properties.Resources.ReadSettingsFailed, TSS.Properties.Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    m_nExitCode = ExitCode.InitializationError;
                    throw new Exception("ReadSettings() failed!");
                }

                // The startup event log entry is written only from an elevated process.
                if (PluginLib.Util.IsProcessElevated())
                {
                    ErrorLog(null, SeverityLevel.INFORMATION, TSS.Properties.Resources.ApplicationTitle + " started");
                }

                /*-----------------------------------------------------------------------
                // Load all plugins from the Plugins folder
                //---------------------------------------------------------------------*/
                string dllsPath = m_sWorkingDir + @"\Plugins";
                
                // Every top-level DLL in Plugins is tried. A failure to list the folder is
                // swallowed, and the empty plugin list is then caught just below.
                try
                {
                    string[] pluginDlls = Directory.GetFiles(dllsPath, "*.dll", SearchOption.TopDirectoryOnly);
                    foreach (string dll in pluginDlls)
                    {
                        // The class name comes from the file name, so a DLL whose type does not
                        // follow that naming pattern is skipped inside AddPlugin.
                        AddPlugin(dll, CalcPluginClassName(dll));
                    }
                }
                catch
                {
                }

                /*-----------------------------------------------------------------------
                // Add all loaded plugins to tabs, and set menu items.
                //---------------------------------------------------------------------*/
                if (m_aPlugins.Count == 0)
                {
                    // This dialog is shown even on a hidden start, unlike the other startup
                    // failures.
                    MessageBox.Show(TSS.Properties.Resources.PluginLoadFailed, TSS.Properties.Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    m_nExitCode = ExitCode.NoPluginsFound;
                    throw new Exception("No plugins found!");
                }

                // Needs at least one plugin, which the count check above guarantees, because it
                // selects m_aPlugins[0] as the first page.
                ShowPluginButtons();

                //Set labels.
                lblModelValue.Text = m_sModel;
                lblSerialValue.Text = m_sSerial;
                lblPartNumValue.Text = m_sPartNum;
                lblOsName.Text = m_sOsName;
                lblOSServicePack.Text = m_sOsServicePack;
                // A stored MinValue means no retrieval has ever succeeded, so a placeholder
                // resource text is shown instead of a date.
                if (m_dtLastCheckForUpdates == DateTime.MinValue)
                {
                    lblLastUpdateValue.Text = TSS.Properties.Resources.NoLastCheckForUpdates;
                }
                else
                {
                    lblLastUpdateValue.Text = m_dtLastCheckForUpdates.ToShortDateString() + " " + m_dtLastCheckForUpdates.ToShortTimeString();
                }

                OverlayControlLabels();

                // Only a hidden start exits on expiration at load time. An interactive start still
                // opens, and in that case Shown does not enable run-at-startup.
                if (m_bHide && CheckExpiration(true))
                {
                    m_nExitCode = ExitCode.TSSIsExpired;
                    throw new Exception("TSS has expired.");
                }

                AppendVersionToTitle();
            }
            catch (Exception)
            {
                // m_bAllowQuit makes FormClosing really exit. The exit code set before the throw,
                // and whether ReadSettings ran, decide whether settings are saved.
                m_bAllowQuit = true;
                Close();
            }
        }

        /// <summary>
        /// Runs once the form is first shown. It settles the agreement, enables run-at-startup and
        /// a schedule when allowed, then persists settings and starts the plugins before signalling
        /// Program that initialization is done.
        /// </summary>
        private void TSSForm_Shown(object sender, EventArgs e)
        {
            // Mono raises Shown even for a form that closed itself in Load.
            if (IsDisposed)
                return;

            // Hiding must happen here rather than in Load, otherwise the form would not show up at
            // all on later restores.
            if (m_bHide)
            {
                //If it is a background launch then hide it. Do it in Shown event Or it does not show up at all.
                HideUI();
                m_bHide = false; // Started hidden, so set to false to allow restoring on second OrigInstance startup
            }
            else
            {
                // May show the privacy dialog. A rejection closes the form from inside this call.
                CheckAccessAgreement();

                if (!AccessAgreementAccepted)
                {
                    HideUI();
                }
                else
                {
                    notifyIcon.Visible = true;
                }
            }

            // Run-at-startup is enabled only for an accepted and unexpired installation. The
            // schedule is computed only if ReadSettings left no next action date.
            if (AccessAgreementAccepted && CheckExpiration(false) == false)
            {
                EnableRunAtStartup(true);

                if (m_dtNextActionDate == DateTime.MinValue)
                {
                    m_dtNextActionDate = CalcNextActionDate();
                }
            }

            // Saved on every start, including a hidden one, so the values from ReadSettings and
            // any newly computed dates are written back.
            SaveSettings();
            // StartPlugins returns at once if the agreement is still not accepted.
            StartPlugins();

            Program.InitComplete();
        }

        /// <summary>
        /// Loads one plugin assembly and creates sControlName in it. The plugin is kept only if
        /// Init returns SUCCESS and it supplies at least one page. Its pages are added to
        /// panelPlugin docked and hidden until SwitchPluginPage shows one. Any exception, including
        /// a missing type (CreateInstance then returns null and the next call fails), is swallowed,
        /// so the DLL is simply skipped.
        /// </summary>
        private void AddPlugin(string sLocation, string sControlName)
        {
            try
            {
                Assembly pluginAssembly = Assembly.LoadFrom(sLocation);
                Plugin plgCurrentPlugin = (Plugin)pluginAssembly.CreateInstance(sControlName);
                uint nRc = plgCurrentPlugin.Init(this);
                if (nRc == (uint)PluginLib.PluginReturnCode.SUCCESS)
                {
                    PluginPage[] pages = plgCurrentPlugin.GetPluginPages();
                    if (pages.Length > 0)
                    {
                        foreach (PluginPage page in pages)
                        {
                            page.Location = new Point(0, 0);
                            page.Dock = DockStyle.Fill;
                            page.Visible = false;

                            panelPlugin.Controls.Add(page);
                        }

                        m_aPlugins.Add(plgCurrentPlugin);
                    }
                    else
                    {
                        plgCurrentPlugin = null;
                    }
                }
                else
                {
                    plgCurrentPlugin.ErrorCodeToString(nRc);
                }
            }
            catch (Exception)
            {
			}
        }

        /// <summary>
        /// A user-started retrieval: failures are reported in a dialog, and the retry count is left
        /// alone.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            RetrieveGabaiUpdates(true);
        }

        /// <summary>
        /// Also raised by the NotifyIcon. Setting the flag pauses the user message queue until the
        /// balloon closes or is clicked.
        /// </summary>
        private void BubbleMessageShown(object sender, EventArgs e)
        {
            m_bBubbleMessageActive = true;
        }

        /// <summary>
        /// Opens the raising plugin on its first page, lets it react, shows the window, and then
        /// runs the same cleanup as a closed balloon so the message queue resumes.
        /// </summary>
        private void BubbleMessageClicked(object sender, EventArgs e)
        {
            if (m_pluginMessage != null)
            {
                SwitchPluginPage(m_pluginMessage, 0);
                m_pluginMessage.NotificationMessageClicked();
            }

            ShowUI();

            BubbleMessageClosed(sender, e);
        }

        /// <summary>
        /// Clears the active-message state so TimerUserMessage_Tick can send the next message. The
        /// tray icon stays only while the agreement is accepted or the window is visible.
        /// </summary>
        private void BubbleMessageClosed(object sender, EventArgs e)
        {
            m_bBubbleMessageActive = false;
            m_umsgLastUserMessage = null;

            notifyIcon.Visible = (AccessAgreementAccepted || Visible);
        }

        /// <summary>
        /// Picks the next scheduled time. If the agreement is accepted and a retrieval happened
        /// after the first service date, it is the last retrieval plus m_nBgCheckInterval minutes
        /// (43200 gives 30 days later). Otherwise a random point within two weeks is chosen, unless
        /// the existing date equals the first check date. If the agreement is not accepted, it is
        /// now plus m_nBubbleInterval once a reminder is already scheduled past the first service
        /// date, and otherwise now plus 10 minutes.
        /// </summary>
        private DateTime CalcNextActionDate()
        {
            DateTime dtNextActionDate;

            if (AccessAgreementAccepted)
            {
                //Already read Terms and Conditions/Privacy Agreement.
                if (m_dtLastCheckForUpdates > m_dtFirstServiceDate)
                {
                    dtNextActionDate = m_dtLastCheckForUpdates.AddMinutes(m_nBgCheckInterval);
                }
                else if (m_dtNextActionDate != m_dtFirstCheckForUpdates || m_dtNextActionDate == DateTime.MinValue)
                {
                    Random random = new Random();
                    // Random.Next(20160) returns 0 to 20159, so the first check lands anywhere in
                    // the next two weeks, which spreads different machines apart.
                    int nRandom = random.Next(20160);	// 20160 = 2 week worth of minutes.
                    dtNextActionDate = DateTime.Now.AddMinutes(nRandom);
                }
                else
                {
                    dtNextActionDate = m_dtNextActionDate;
                }
            }
            else if (m_dtNextActionDate > m_dtFirstServiceDate)
            {
                dtNextActionDate = DateTime.Now.AddMinutes(m_nBubbleInterval);
            }
            else
            {
                dtNextActionDate = DateTime.Now.AddMinutes(10); // Set 10 minutes
            }

            return dtNextActionDate;
        }

        /// <summary>
        /// Builds "&lt;name&gt;.&lt;name&gt;Plugin" from the file name. For
        /// "C:\app\Plugins\Foo.dll", nStartPos is just after the last backslash, nExt is where
        /// ".dll" starts, so the name is "Foo" and the result is "Foo.FooPlugin".
        /// </summary>
        private string CalcPluginClassName(string sPluginFile)
        {
            int nExt = sPluginFile.IndexOf(".dll", StringComparison.OrdinalIgnoreCase);
            int nStartPos = sPluginFile.LastIndexOfAny(new char[] { '\\', '/' }) + 1;

            string sPluginName = sPluginFile.Substring(nStartPos, nExt - nStartPos);

            StringBuilder sbFullClassName = new StringBuilder(sPluginName);
            sbFullClassName.Append(".");
            sbFullClassName.Append(sPluginName);
            sbFullClassName.Append("Plugin");

            return sbFullClassName.ToString();
        }

        /// <summary>
        /// The service period is five years from m_dtFirstServiceDate. An unset date (MinValue)
        /// never expires. With bShowExpiredMessage, an information dialog is shown each time this
        /// finds the period expired.
        /// </summary>
        private bool CheckExpiration(bool bShowExpiredMessage)
        {
            bool bExpired = false;

            if ((m_dtFirstServiceDate != DateTime.MinValue) && (m_dtFirstServiceDate.AddYears(5) < DateTime.Now))
            {
                if (bShowExpiredMessage)
                {
                    MessageBox.Show(TSS.Properties.Resources.ExpiredNotice, TSS.Properties.Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                bExpired = true;
            }

            return bExpired;
        }

        /// <summary>
        /// True only after a past success that is more than six months old. A machine that has
        /// never retrieved successfully never times out here.
        /// </summary>
        private bool CheckRetryTimeout()
        {
            return (m_dtLastCheckForUpdates != DateTime.MinValue) && (m_dtLastCheckForUpdates.AddMonths(6) < DateTime.Now);
        }

        /// <summary>
        /// Lets each plugin Save, passes the UI culture and the system proxy to the service, and
        /// then asks it for the update XML. GetUpdateXML is attempted only if the last service call
        /// before it (SetProxyURI, or SetCultureInfo when no proxy URI was returned) succeeded.
        /// </summary>
        private CMachInfo.ReturnCode GetUpdateXmlFromServer(out string sServerData)
        {
            CMachInfo.ReturnCode nRc = CMachInfo.ReturnCode.CMD_FAILED_OR_NOT_SET;
            sServerData = "";

            //Before launching TSU check with the server, let the plugins prepare from it.
            foreach (Plugin plg in m_aPlugins)
            {
                plg.Save();
            }

            CMachInfo cMachInfo = new CMachInfo();

            //Pass the current UI language to the service
            nRc = cMachInfo.SetCultureInfo(Thread.CurrentThread.CurrentUICulture.ToString());
            CheckServiceRc(nRc, "[RetrieveGabaiUpdates] SetCultureInfo");

            //Get the proxy info that Windows is using.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // GetProxy returns the destination itself when no proxy applies. The comparison below
            // turns that case into an empty string, which stands for a direct connection.
            Uri uriWin = proxy.GetProxy(new Uri("http://www.vendor.example/"));
            //if a proxy is being used...
            if (uriWin != null)
            {
                string sProxy = "";

                if ("http://www.vendor.example/" != uriWin.ToString())
                    sProxy = uriWin.ToString();

                //Send the Windows Proxy URI to the service
                nRc = cMachInfo.SetProxyURI(sProxy);
                CheckServiceRc(nRc, "[RetrieveGabaiUpdates] SetProxyURI");
            }

            if (nRc == CMachInfo.ReturnCode.CMD_SUCCESS)
            {
                nRc = cMachInfo.GetUpdateXML(out sServerData, true);
                CheckServiceRc(nRc, "[GetUpdateXmlFromServer] GetUpdateXML Invoked By User");
            }

            return nRc;
        }

        /// <summary>
        /// Fetches the update XML and hands it to every plugin. A background run also enforces
        /// expiration, the six-month retry limit and backoff. On success it records the check
        /// dates, resets the retry count, reschedules and saves.
        /// </summary>
        private void RetrieveGabaiUpdates(bool bInvokedByUser)
        {
            Cursor = Cursors.WaitCursor;

			CMachInfo.ReturnCode nRc = CMachInfo.ReturnCode.CMD_FAILED_OR_NOT_SET;
			string sServerData = "";

			if (bInvokedByUser)
			{
				nRc = GetUpdateXmlFromServer(out sServerData);
                if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS)
                {
                    //Down load of update Xml failed. No need to retry. Display a message to user.
                    string sMsg;
                    if (nRc == CMachInfo.ReturnCode.CMD_INTERNAL_ERROR_SERVICE_NOT_RUNNING)
                    {
                        sMsg = TSS.Properties.Resources.ReadSettingsFailed;
                    }
                    else
                    {
                        sMsg = TSS.Properties.Resources.CheckForUpdatesError;
                    }

                    MessageBox.Show(sMsg, TSS.Properties.Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
			}
			else
			{
				//checking TSS expiration during background check for updates.
				nRc = CMachInfo.ReturnCode.CMD_FAILED_OR_NOT_SET;

                // An expired installation closes here, but the method still runs to its end in
                // this call.
                if (CheckExpiration(true))
                {
                    m_nExitCode = ExitCode.TSSIsExpired;
                    m_bAllowQuit = true;
                    Close();
                }

                // With no network connection nRc stays failed, so nothing is counted or
                // rescheduled, and the next timer tick past m_dtNextActionDate tries again.
                if (Sens.NetworkIsConnected)
                {
                    nRc = GetUpdateXmlFromServer(out sServerData);
                    if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS)
                    {
                        m_nUpdateRetryCount++;

                        //If no tsu data can be retrieved from server in last 6 months, exit TSS.
                        if (CheckRetryTimeout())
                        {
                            m_bAllowQuit = true;
                            Close();
                        }
                        else
                        {
                            //Calculate next find Server data attempt using exponetioal decay algorithm.
                            double dRetry = Math.Pow(2, m_nUpdateRetryCount);
                            m_dtNextActionDate = DateTime.Now.AddHours(dRetry);
                            SaveSettings();
                        }
                    }
                }
            }

			// Each plugin is stopped, fed the new data and restarted. A failed step skips the rest
			// of that plugin's chain but does not affect the other plugins.
			if (nRc == CMachInfo.ReturnCode.CMD_SUCCESS)
			{
				// The server can change the background interval. A missing or unreadable element
				// keeps the current value.
				m_nBgCheckInterval = GetBgCheckIntervalFromXml(sServerData);

				foreach (Plugin plg in m_aPlugins)
				{
					uint nRet = plg.Stop();
					if (nRet == (uint)PluginLib.PluginReturnCode.SUCCESS)
					{
						nRet = plg.ProcessServerData(sServerData);
						if (nRet == (uint)PluginLib.PluginReturnCode.SUCCESS)
						{
							nRet = plg.Start();
						}
					}
				}
			}

            if (nRc == CMachInfo.ReturnCode.CMD_SUCCESS)
            {
                DateTime dtNow = DateTime.Now;
                if (m_dtFirstCheckForUpdates == DateTime.MinValue)
                {
                    // The first successful retrieval is recorded only once. CalcNextActionDate
                    // compares against it.
                    m_dtFirstCheckForUpdates = dtNow;
                }
                m_dtLastCheckForUpdates = dtNow;
                m_nUpdateRetryCount = 0;

                lblLastUpdateValue.Text = m_dtLastCheckForUpdates.ToShortDateString() + " " + m_dtLastCheckForUpdates.ToShortTimeString();
                // Because m_dtLastCheckForUpdates was just set, the usual result is now plus
                // m_nBgCheckInterval minutes.
                m_dtNextActionDate = CalcNextActionDate();
                SaveSettings();
            }

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Reports audit mode only when the ImageState read succeeds and the value is something
        /// other than IMAGE_STATE_COMPLETE. A failed read counts as not in audit mode.
        /// </summary>
        private bool CheckPreinstallAuditMode()
        {
            bool bMachineInPreAudit = false;
            string sImageValue = "";

            CMachInfo objCMachInfo = new CMachInfo();
            CMachInfo.ReturnCode nRet = objCMachInfo.ReadRegistry(out sImageValue,
                @"HKLM\Software\Microsoft\Windows\CurrentVersion\Setup\State", "ImageState");

            CheckServiceRc(nRet, "[CheckAuditMode]");

            if ((nRet == CMachInfo.ReturnCode.CMD_SUCCESS) &&
                (sImageValue != "IMAGE_STATE_COMPLETE"))
            {
                bMachineInPreAudit = true;
            }

            return bMachineInPreAudit;
		}

        /// <summary>
        /// Reads the AccessAgreementAccepted DWORD, where only 1 counts as accepted. If a
        /// PrivacyAgreementAcceptedDate string is present, it is deleted, and when the DWORD was
        /// not 1, a parsable date is converted into a DWORD of 1. Any exception returns what was
        /// found so far.
        /// </summary>
        private bool GetAccessAgreementStatus()
        {
            bool bAcceptancePresent = false;

            try
            {
                //
                // Check for Access Agreement accepted DWORD value first.
                //
                CMachInfo cMachInfo = new CMachInfo();
                CMachInfo.ReturnCode nRet;
                int nAccessAgreementAccepted = 0;

                nRet = cMachInfo.ReadRegistry(ref nAccessAgreementAccepted, m_csRegKey, m_csAccessAgreementAccepted);
                bAcceptancePresent = (nAccessAgreementAccepted == 1);

                //
                // If not yet present, but there is a Privacy Date string value, convert to Access Agreement DWORD value.
                //
                string sPrivacyAgreementAcceptedDate = "";
                nRet = cMachInfo.ReadRegistry(out sPrivacyAgreementAcceptedDate, m_csRegKey, m_csPrivacyAgreementAcceptedDate);
                if (nRet == CMachInfo.ReturnCode.CMD_SUCCESS && sPrivacyAgreementAcceptedDate.Length > 0)
                {
                    // The string value is deleted before it is parsed, so an unparsable date is
                    // removed and acceptance stays false.
                    cMachInfo.DeleteRegistry(m_csRegKey, m_csPrivacyAgreementAcceptedDate);

                    if (!bAcceptancePresent)
                    {
                        DateTime dtPrivacyDate = DateTime.Parse(sPrivacyAgreementAcceptedDate, CultureInfo.InvariantCulture);
                        bAcceptancePresent = (dtPrivacyDate > DateTime.MinValue);

                        cMachInfo.WriteRegistryDword(m_csRegKey, m_csAccessAgreementAccepted, (uint)(bAcceptancePresent ? 1 : 0));
                    }
                }
            }
            catch (Exception)
            {
            }

            return bAcceptancePresent;
        }

        /// <summary>
        /// Returns true, which makes Load exit, only for a hidden start that Program.Signalled does
        /// not mark, while TEW is active and the agreement is not accepted. It always refreshes
        /// m_bAccessAgreementAccepted from the registry.
        /// </summary>
        private bool CheckTEWActiveEULAState()
        {
            bool bFail = false;
            // Ensure TEW handles EULA if active.  If TEW is active, set to follow EULA status
            SolvimexEulaWizard solvimexEulaWizard = new SolvimexEulaWizard();
            bool IsTEWActive = solvimexEulaWizard.TEWActive();
            m_bAccessAgreementAccepted = GetAccessAgreementStatus();
            if (m_bHide && !Program.Signalled)
            {
                if (IsTEWActive)
                {
                    // If EULA flag is not set, fail Audit Mode.
                    bFail = !m_bAccessAgreementAccepted;
                }
            }

            return bFail;
        }

        /// <summary>
        /// Shows the privacy dialog only if the agreement is not yet accepted. No or Cancel closes
        /// the program as rejected. Yes accepts, schedules, enables run-at-startup and saves. Any
        /// other result is a reminder choice, for example 7 days gives 7 * 24 * 60 = 10080 minutes.
        /// Returns true only when acceptance happened in this call.
        /// </summary>
        private bool CheckAccessAgreement()
        {
            bool bNeedToSaveSettings = false;

            if (AccessAgreementAccepted == false)
            {
                PrivacyForm frmPrivacy = new PrivacyForm(false, m_sRegion, m_bTSSOOBEActivated);
                DialogResult dlgRes = frmPrivacy.ShowDialog();
                if (dlgRes == DialogResult.No || dlgRes == DialogResult.Cancel)
                {
                    m_nExitCode = ExitCode.AccessAgreementRejected;
                    m_bAllowQuit = true;
                    Close();
                }
                else if (dlgRes == DialogResult.Yes)
                {
                    bNeedToSaveSettings = true;

                    m_bAccessAgreementAccepted = true;
                    m_dtNextActionDate = CalcNextActionDate();
                    EnableRunAtStartup(true);
                    SaveSettings();
                }
                else
                {
                    int nNewDays = frmPrivacy.RemindMeDays;

                    m_nBubbleInterval = nNewDays * 24 * 60;
                    m_dtNextActionDate = CalcNextActionDate();
                    SaveSettings();
                }
            }

            // ShowUI uses the true result to start plugins that were not running while the
            // agreement was missing.
            return bNeedToSaveSettings;
        }

        /// <summary>
        /// Turns a CMachInfo result into readable text and writes it to the event log as a warning,
        /// but only for results other than CMD_SUCCESS.
        /// </summary>
        private void CheckServiceRc(CMachInfo.ReturnCode nRc, string sPrefix)
        {
            StringBuilder sbErrorLog = new StringBuilder(sPrefix);
            sbErrorLog.Append(": ");
            switch (nRc)
            {
                case CMachInfo.ReturnCode.CMD_SUCCESS:
                    sbErrorLog.Append("Success");
                    break;
                case CMachInfo.ReturnCode.CMD_NOT_FOUND:
                    sbErrorLog.Append("Resource Not Found");
                    break;
                case CMachInfo.ReturnCode.CMD_ACCES_DENIED:
                    sbErrorLog.Append("Access Denied");
                    break;
                case CMachInfo.ReturnCode.CMD_FAILED_OR_NOT_SET:
                    sbErrorLog.Append("Failure");
                    break;
                case CMachInfo.ReturnCode.CMD_INTERNAL_ERROR_COMMUNICATE:
                    sbErrorLog.Append("Communication Error");
                    break;
                case CMachInfo.ReturnCode.CMD_INTERNAL_ERROR_SERVICE_NOT_RUNNING:
                    sbErrorLog.Append("Service Unavailable");
                    break;
                case CMachInfo.ReturnCode.CMD_INTERNAL_ERROR_NETWORK:
                    sbErrorLog.Append("Network Error");
                    break;
                case CMachInfo.ReturnCode.CMD_INTERNAL_ERROR_DLL_VERIFICATION:
                    sbErrorLog.Append("Update File Verification Error");
                    break;

                default:
                    sbErrorLog.Append("Unknown return code!");
                    break;
            }

            if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS)
            {
                ErrorLog(null, SeverityLevel.WARNING, sbErrorLog.ToString());
            }
        }

        /// <summary>
        /// Starts the TMachInfo service if it is stopped or stopping, waits up to 60 seconds for
        /// Running, and then confirms the service actually answers by making a GetManufacturer
        /// call. A timeout or any controller error is logged and gives false.
        /// </summary>
        private bool CheckServiceRunning()
        {
            bool bRc = false;

            try
            {
                ServiceController scTServiceController = new ServiceController("TMachInfo");

                if (scTServiceController.Status == ServiceControllerStatus.Stopped || scTServiceController.Status == ServiceControllerStatus.StopPending)
                {
                    scTServiceController.Start();
                }

                TimeSpan tsMax = TimeSpan.FromMilliseconds(60000);
                scTServiceController.WaitForStatus(ServiceControllerStatus.Running, tsMax);

                if (scTServiceController.Status == ServiceControllerStatus.Running)
                {
                    CMachInfo objMachInfo = new CMachInfo();
                    string sManufacturer = null;
                    CMachInfo.ReturnCode rcGetManufacturer = objMachInfo.GetManufacturer(ref sManufacturer);
                    bRc = (rcGetManufacturer == CMachInfo.ReturnCode.CMD_SUCCESS);
                }
            }
            catch (Exception exc)
            {
				ErrorLog(null, SeverityLevel.ERROR, exc.Message);
            }

            return bRc;
        }

        /// <summary>
        /// Clones btnUpdate's resources and look into a tab button for one plugin. The button's
        /// Name is the plugin's Name, which is how SwitchPluginPage, SetTabImage,
        /// ProcessUserMessage and the click handlers find it again.
        /// </summary>
        private string CreatePluginButton(string sName, string sCaption, Bitmap bmpImg, uint nButtonCount)
        {     
            //Break the line ( if we need to ) to make text display all in a button.
            //This is done because Button MaximumSize can't be set in Designer mode, and ResourceMgr is pulling
            //Maximum Size from btnUpdate.
            string sConvertedCaption = sCaption;
            // For cultures whose name contains "ja", a line break is inserted before "(" so the
            // caption wraps inside the fixed button size copied from btnUpdate.
            if (Thread.CurrentThread.CurrentUICulture.ToString().Contains("ja"))
            {
                sConvertedCaption = sConvertedCaption.Replace("(", "\r\n(");
            }

            Button btn = new Button();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TSSForm));
            resources.ApplyResources(btn, "btnUpdate");

            btn.Name = sName;
            btn.Text = sConvertedCaption;

            btn.Width = btnUpdate.Width;
            btn.Height = btnUpdate.Height;
            btn.BackColor = btnUpdate.BackColor;
            btn.ForeColor = btnUpdate.ForeColor;
            btn.FlatAppearance.BorderColor = btnUpdate.FlatAppearance.BorderColor;
            btn.FlatAppearance.BorderSize = btnUpdate.FlatAppearance.BorderSize;
            btn.FlatAppearance.MouseDownBackColor = btnUpdate.FlatAppearance.MouseDownBackColor;
            btn.FlatAppearance.MouseOverBackColor = btnUpdate.FlatAppearance.MouseOverBackColor;
            btn.UseVisualStyleBackColor = btnUpdate.UseVisualStyleBackColor;
            
            btn.Image = bmpImg;
            btn.Click += new EventHandler(this.OnPluginButton);
            btn.MouseLeave += new EventHandler(this.OnPluginButtonMouseLeave);
            btn.Visible = true;

			flpTabs.Controls.Add(btn);      

			// The tooltip carries the original caption. ProcessUserMessage may later replace it
			// with a message text, and the click and mouse-leave handlers put the caption back.
			toolTipGeneral.SetToolTip(btn, sCaption);

            return btn.Name;
        }
         /// <summary>
         /// Asks the service to add or remove the run-at-startup registration. A failure is only
         /// logged.
         /// </summary>
         private void EnableRunAtStartup(bool bEnable)
        {
            //Set registry to run at startup.
            CMachInfo objMachInfo = new CMachInfo();
            CMachInfo.ReturnCode nRc = objMachInfo.EnableRunAtStartup(bEnable);
            CheckServiceRc(nRc, "[EnableRunAtStartup]");
        }

        /// <summary>
        /// Linear search by Caption over m_aPlugins, starting at the first entry, so the list must
        /// not be empty. OnPluginMenu passes tray menu texts, which ShowPluginButtons built from
        /// plugin captions.
        /// </summary>
        private Plugin FindPluginFromCaption(string sCaption)
        {
            int i = 0;
            Plugin plg = (Plugin)m_aPlugins[i];
            while (sCaption != plg.Caption && i < m_aPlugins.Count)
            {
                plg = (Plugin)m_aPlugins[++i];
            }

            if (sCaption != plg.Caption)
                return null;

            return plg;
        }

        /// <summary>
        /// Linear search by Name over m_aPlugins, starting at the first entry. Callers pass tab
        /// button names, which CreatePluginButton set to plugin names.
        /// </summary>
        private Plugin FindPluginFromName(string sName)
        {
            int i = 0;
            Plugin plg = (Plugin)m_aPlugins[i];
            while (sName != plg.Name && i < m_aPlugins.Count)
            {
                plg = (Plugin)m_aPlugins[++i];
            }

            if (sName != plg.Name)
                return null;

            return plg;
        }

        /// <summary>
        /// Reads the integer content of the first tsu:update_interval element below the document's
        /// root element and returns it as minutes. Empty input, a missing element or any parse
        /// error returns the current m_nBgCheckInterval unchanged.
        /// </summary>
        private int GetBgCheckIntervalFromXml(string sData)
        {
            int nInterval = m_nBgCheckInterval;

            if (sData != "")
            {
                try
                {
                    XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                    xmlReaderSettings.IgnoreComments = true;
                    xmlReaderSettings.IgnoreWhitespace = true;

                    StringReader stringReader = new StringReader(sData);
                    XmlReader xmlReader = XmlReader.Create(stringReader, xmlReaderSettings);
                    xmlReader.MoveToContent();

                    if (xmlReader.ReadToDescendant("tsu:update_interval"))
                    {
                        nInterval = xmlReader.ReadElementContentAsInt();
                    }

                    xmlReader.Close();
                }
                catch (Exception)
                {
                }
            }

            return nInterval;
        }

        /// <summary>
        /// Sum of all plugins' active item counts. HideUI shows the tray icon only when this is
        /// non-zero.
        /// </summary>
        private uint GetPluginActiveItems()
        {
            uint nTotal = 0;
            foreach (Plugin plugin in m_aPlugins)
            {
                nTotal += plugin.GetActiveItemCount();
            }

            return nTotal;
        }

        /// <summary>
        /// Re-opens the agreement with its current state. Only a No answer withdraws acceptance and
        /// exits as rejected; every other result leaves things as they were.
        /// </summary>
        private void linkAccessAgreement_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            PrivacyForm frmPrivacy = new PrivacyForm(AccessAgreementAccepted, m_sRegion, m_bTSSOOBEActivated);

            DialogResult dlgRes = frmPrivacy.ShowDialog();
            if (dlgRes == DialogResult.No)
            {
                m_bAccessAgreementAccepted = false;
                m_nExitCode = ExitCode.AccessAgreementRejected;
                m_bAllowQuit = true;
                Close();
            }
        }

        private void linkBreadcrumbs_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Returns to the first page of the current plugin.
            SwitchPluginPage(m_pluginCurrent, 0);
        }

		/// <summary>
		/// Shows the first page of the clicked tab's plugin and restores the button's tooltip to
		/// the plugin caption.
		/// </summary>
		private void OnPluginButton(object sender, EventArgs e)
		{
			string sSenderName = ((Button)sender).Name;
			Plugin plg = FindPluginFromName(sSenderName);
			if (plg == null)
			{
				return;
			}

			SwitchPluginPage(plg, 0);

			toolTipGeneral.SetToolTip((Button)sender, plg.Caption);
		}

		/// <summary>
		/// Resets the current plugin's tab tooltip to its caption, which may have been replaced by
		/// a message text in ProcessUserMessage.
		/// </summary>
		private void OnPluginButtonMouseLeave(object sender, EventArgs e)
		{
			string sSenderName = ((Button)sender).Name;
			Plugin plg = FindPluginFromName(sSenderName);
			if (plg == null)
			{
				return;
			}

			if (plg.Name == m_pluginCurrent.Name)
			{
				toolTipGeneral.SetToolTip((Button)sender, plg.Caption);
			}
		}

		private void OnPluginMenu(Object sender, EventArgs e)
		{
			// ToolStripItem.ToString returns the item's Text, and ShowPluginButtons set that to
			// the plugin caption.
			string sSenderName = sender.ToString();
			
			Plugin plg = FindPluginFromCaption(sSenderName);

			if (plg != null)
			{
				SwitchPluginPage(plg, 0);
			}

			// The window is shown even when no plugin matched the caption.
			ShowUI();
		}

        /// <summary>
        /// True only when the service returns a non-empty manufacturer string that contains the
        /// vendor literal in the check below, compared case-insensitively. A service failure is
        /// logged and counts as unsupported.
        /// </summary>
        private bool IsSolvimexSystem()
        {
            CMachInfo objMachInfo = new CMachInfo();
            CMachInfo.ReturnCode nRc;

            //checking TMachInfo for Solvimex System Identification.
            bool bIsSolvimexSystem = true;
            string sManufacturer = "";
            nRc = objMachInfo.GetManufacturer(ref sManufacturer);
            if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS)
            {
                CheckServiceRc(nRc, "[GetManufacturer]");
                bIsSolvimexSystem = false;
            }
            else if ((sManufacturer == "") || (sManufacturer.IndexOf("SOLVIMEX", StringComparison.InvariantCultureIgnoreCase) < 0))
            {
                bIsSolvimexSystem = false;
            }

            return bIsSolvimexSystem;
        }

        /// <summary>
        /// Loads machine identity, stored dates, the retry count and the OOBE flag through the
        /// service. A failed required call throws, so the method returns false, and m_bSettingsRead
        /// is set only when every step has passed. For the dates, a missing registry value falls
        /// back to MinValue or a computed default, but any other read error aborts.
        /// </summary>
        private bool ReadSettings()
        {
            bool bRc = false;

            try
            {
                CMachInfo cMachInfo = new CMachInfo();
                CMachInfo.ReturnCode nRc;

                DateTime dtDefaultDateTime = new DateTime(2001, 01, 01);

                nRc = cMachInfo.GetRegion(ref m_sRegion);
                if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS)
                {
                    CheckServiceRc(nRc, "[ReadSettings] GetRegion");
                    throw new Exception("Call to service failed with " + nRc);
                }

                nRc = cMachInfo.GetValue(ref m_sModel, CMachInfo.eGetValue.MODEL);
                if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS)
                {
                    CheckServiceRc(nRc, "[ReadSettings] GetModel");
                    throw new Exception("Call to service failed with " + nRc);
                }

                nRc = cMachInfo.GetValue(ref m_sSerial, CMachInfo.eGetValue.SERIAL_NUMBER);
                if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS)
                {
                    CheckServiceRc(nRc, "[ReadSettings] GetSerialNum");
                    throw new Exception("Call to service failed with " + nRc);
                }

                nRc = cMachInfo.GetValue(ref m_sPartNum, CMachInfo.eGetValue.SKU);
                if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS)
                {
                    CheckServiceRc(nRc, "[ReadSettings] GetSKU");
                    throw new Exception("Call to service failed with " + nRc);
                }

                // The OS name and service pack are optional. Their results are not checked, so the
                // fields may stay null.
                cMachInfo.GetValue(ref m_sOsName, CMachInfo.eGetValue.OS);
                cMachInfo.GetValue(ref m_sOsServicePack, CMachInfo.eGetValue.OSSP);

                string sFirstServiceDate = "";
                nRc = cMachInfo.GetFirstBootDate(ref m_dtFirstServiceDate);
                // A boot date from the service that fails, or equals the fixed default above, is
                // treated as unknown, and the FirstServiceDate stored earlier by SaveSettings is
                // used instead.
                if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS || m_dtFirstServiceDate == dtDefaultDateTime)
                {
                    nRc = cMachInfo.ReadRegistry(out sFirstServiceDate, m_csRegKey, m_csFirstServiceDate);
                    if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS && nRc != CMachInfo.ReturnCode.CMD_NOT_FOUND)
                    {
                        CheckServiceRc(nRc, "[ReadSettings] FirstServiceDate");
                        throw new Exception("Call to service failed with " + nRc);
                    }
                    else if (sFirstServiceDate != "")
                    {
                        m_dtFirstServiceDate = DateTime.Parse(sFirstServiceDate, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        //Can't read Registry, so set default
                        m_dtFirstServiceDate = DateTime.MinValue;
                        ErrorLog(null, SeverityLevel.INFORMATION, "Using default value for FirstServiceDate");
                    }
                }

                //
                // Read from TSS settings
                //
                string sNextActionDate = "";
                nRc = cMachInfo.ReadRegistry(out sNextActionDate, m_csRegKey, m_csNextActionDate);
                if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS && nRc != CMachInfo.ReturnCode.CMD_NOT_FOUND)
                {
                    CheckServiceRc(nRc, "[ReadSettings] NextActionDate");
                    throw new Exception("Call to service failed with " + nRc);
                }
                else if (sNextActionDate != "")
                {
                    m_dtNextActionDate = DateTime.Parse(sNextActionDate, CultureInfo.InvariantCulture);
                }
                // Runs CalcNextActionDate before the check-for-updates dates below have been read,
                // so at this point it sees only the first service date and the acceptance flag.
                if (m_dtNextActionDate == DateTime.MinValue)
                {
                    //Can't read Registry, so set default
                    m_dtNextActionDate = CalcNextActionDate();
                    ErrorLog(null, SeverityLevel.INFORMATION, "Using default value for NextActionDate");
                }

                //Read Check For updates values.
                string sLastCheckForUpdates = "";
                nRc = cMachInfo.ReadRegistry(out sLastCheckForUpdates, m_csRegKey, m_csLastCheckForUpdates);
                if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS && nRc != CMachInfo.ReturnCode.CMD_NOT_FOUND)
                {
                    CheckServiceRc(nRc, "[ReadSettings] LastCheckForUpdates");
                    throw new Exception("Call to service failed with " + nRc);
                }
                else if (sLastCheckForUpdates != "")
                {
                    m_dtLastCheckForUpdates = DateTime.Parse(sLastCheckForUpdates, CultureInfo.InvariantCulture);
                }
                else
                {
                    //Can't read Registry, so set default
                    m_dtLastCheckForUpdates = DateTime.MinValue;
                    ErrorLog(null, SeverityLevel.INFORMATION, "Using default value for LastCheckForUpdates");
                }

                string sFirstCheckForUpdates = "";
                nRc = cMachInfo.ReadRegistry(out sFirstCheckForUpdates, m_csRegKey, m_csFirstCheckForUpdates);
                if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS && nRc != CMachInfo.ReturnCode.CMD_NOT_FOUND)
                {
                    CheckServiceRc(nRc, "[ReadSettings] FirstCheckForUpdates");
                    throw new Exception("Call to service failed with " + nRc);
                }
                else if (sFirstCheckForUpdates != "")
                {
                    m_dtFirstCheckForUpdates = DateTime.Parse(sFirstCheckForUpdates, CultureInfo.InvariantCulture);
                }
                else
                {
                    //Can't read Registry, so set default
                    m_dtFirstCheckForUpdates = DateTime.MinValue;
                    ErrorLog(null, SeverityLevel.INFORMATION, "Using default value for FirstCheckForUpdates");
                }

                int nUpdateRetryCount = 0;
                nRc = cMachInfo.ReadRegistry(ref nUpdateRetryCount, m_csRegKey, m_csUpdateRetryCount);
                if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS && nRc != CMachInfo.ReturnCode.CMD_NOT_FOUND)
                {
                    CheckServiceRc(nRc, "[ReadSettings] UpdateRetryCount");
                    throw new Exception("Call to service failed with " + nRc);
                }
                else if (nRc == CMachInfo.ReturnCode.CMD_NOT_FOUND)
                {
                    m_nUpdateRetryCount = 0;
                }
                else
                {
                    m_nUpdateRetryCount = (uint)nUpdateRetryCount;
                }

                int nTSSOOBEActivated = 0;
                nRc = cMachInfo.ReadRegistry(ref nTSSOOBEActivated, m_csTSSOOBEActivatedPath, m_csTSSOOBEActivatedValue);
                if (nRc != CMachInfo.ReturnCode.CMD_SUCCESS && nRc != CMachInfo.ReturnCode.CMD_NOT_FOUND)
                {
                    CheckServiceRc(nRc, "[ReadSettings] TSS OOBE Activated");
                    throw new Exception("Call to service failed with " + nRc);
                }

                m_bTSSOOBEActivated = (nTSSOOBEActivated == 1);

                // The update XML cached by the service (the false argument), if there is one,
                // supplies the background interval before any new fetch.
                string sServerUpdateData;
                nRc = cMachInfo.GetUpdateXML(out sServerUpdateData, false);
                if (nRc == CMachInfo.ReturnCode.CMD_SUCCESS && sServerUpdateData != "")
                {
                    m_nBgCheckInterval = GetBgCheckIntervalFromXml(sServerUpdateData);
                }

                // With no boot date and no stored date, the service period starts now, and
                // SaveSettings later persists this value.
                if (m_dtFirstServiceDate == DateTime.MinValue)
                {
                    m_dtFirstServiceDate = DateTime.Now;
                }

                bRc = true;
                m_bSettingsRead = true;
            }
            catch (Exception)
            {
            }

            return bRc;
        }

        /// <summary>
        /// Writes every persistent field under m_csRegKey. Each write is separately checked and
        /// logged, so one failure does not stop the others. The invariant "MM/dd/yyyy HH:mm:ss"
        /// format matches the invariant DateTime.Parse in ReadSettings.
        /// </summary>
        private void SaveSettings()
        {
            CMachInfo cMachInfo = new CMachInfo();

            CMachInfo.ReturnCode nRc = cMachInfo.WriteRegistry(m_csRegKey, m_csFirstServiceDate, m_dtFirstServiceDate.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            CheckServiceRc(nRc, "[SaveSettings] FirstServiceDate");
            
            nRc = cMachInfo.WriteRegistry(m_csRegKey, m_csNextActionDate, m_dtNextActionDate.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            CheckServiceRc(nRc, "[SaveSettings] NextActionDate");

            uint nAgreementAccepted = (uint)(AccessAgreementAccepted ? 1 : 0);
            nRc = cMachInfo.WriteRegistryDword(m_csRegKey, m_csAccessAgreementAccepted, nAgreementAccepted);
            CheckServiceRc(nRc, "[SaveSettings] AccessAgreementAccepted");

            nRc = cMachInfo.WriteRegistry(m_csRegKey, m_csLastCheckForUpdates, m_dtLastCheckForUpdates.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            CheckServiceRc(nRc, "[SaveSettings] LastCheckForUpdates");

            nRc = cMachInfo.WriteRegistry(m_csRegKey, m_csFirstCheckForUpdates, m_dtFirstCheckForUpdates.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            CheckServiceRc(nRc, "[SaveSettings] FirstCheckForUpdates");

            nRc = cMachInfo.WriteRegistry(m_csRegKey, m_csUpdateRetryCount, (int)m_nUpdateRetryCount);
            CheckServiceRc(nRc, "[SaveSettings] UpdateRetryCount");
        }
        /// <summary>
        /// Sorts the plugins by DisplayOrder and creates a tab button and a tray menu entry for
        /// each. Menu entries are inserted at indexes 0, 1, 2 and so on, so they stay in that order
        /// above the separator, Restore and Exit items from the designer. Finally it selects the
        /// first plugin.
        /// </summary>
        private void ShowPluginButtons()
        {
            IComparer myPluginComparer = new myPluginCompareClass();
            m_aPlugins.Sort(myPluginComparer);

            //Create menu items in tray as well.
            uint nButtonCount = 0;
            foreach (Plugin plg in m_aPlugins)
            {
                CreatePluginButton(plg.Name, plg.Caption, plg.TabImage, nButtonCount);

                ToolStripMenuItem tsmiMenuItem = new ToolStripMenuItem(plg.Caption, null, OnPluginMenu);
                mnuNotify.Items.Insert((int)nButtonCount, tsmiMenuItem);

                nButtonCount++;
            }

            //Display the first plugin
            SwitchPluginPage((Plugin)m_aPlugins[0], 0);
        }

        /// <summary>
        /// Does nothing until the agreement is accepted. It feeds the cached update XML to every
        /// plugin and starts each plugin whose data was accepted, logging every failure with the
        /// plugin's own error text. Without cached XML no plugin is started. The first
        /// critical-item check is scheduled 30 minutes from now.
        /// </summary>
        private void StartPlugins()
        {
            try
            {
                if (!AccessAgreementAccepted)
                {
                    throw new Exception("Privacy agreement not accepted.");
                }

                string sServerUpdateData = "";
                CMachInfo cMachInfo = new CMachInfo();

                CMachInfo.ReturnCode nRc = cMachInfo.GetUpdateXML(out sServerUpdateData, false);
                CheckServiceRc(nRc, "[StartPlugins]");

                if (nRc == CMachInfo.ReturnCode.CMD_SUCCESS && sServerUpdateData != "")
                {
                    //Schedule the next check for critical items.
                    m_dtCheckForCriticalItems = DateTime.Now.AddMinutes(m_cnCriticalItemCheckInterval);

                    foreach (Plugin plg in m_aPlugins)
                    {
						uint nRc2 = plg.ProcessServerData(sServerUpdateData);

						if (nRc2 == (uint)PluginLib.PluginReturnCode.SUCCESS)
						{
							nRc2 = plg.Start();
						}
						if (nRc2 != (uint)PluginLib.PluginReturnCode.SUCCESS)
						{
							string sError = plg.ErrorCodeToString(nRc2);
							ErrorLog(plg, SeverityLevel.WARNING, sError);
						}
					}
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops every plugin even if an earlier one fails. Failures are logged with the plugin
        /// caption and its error text.
        /// </summary>
        private void StopPlugins()
        {
            foreach (Plugin plg in m_aPlugins)
            {
                uint nRc = plg.Stop();
                if (nRc != (uint)PluginLib.PluginReturnCode.SUCCESS)
                {
                    string sError = string.Format(TSS.Properties.Resources.PluginStopFailed, plg.Caption, plg.ErrorCodeToString(nRc));
                    ErrorLog(plg, SeverityLevel.ERROR, sError);
                }
            }
        }

        /// <summary>
        /// Shared by the tray icon's double click and the Restore menu item.
        /// </summary>
        private void SysTrayRestore(object sender, EventArgs e)
        {
            ShowUI();
        }

        private void SysTrayExit(object sender, EventArgs e)
        {
            m_bAllowQuit = true;
            Close();
        }

        /// <summary>
        /// Turns the background timer on (subject to EnableBgCheckTimer's gate), keeps the tray
        /// icon only when some plugin has active items, and hides the window.
        /// </summary>
        private void HideUI()
        {
            EnableBgCheckTimer(true);

            notifyIcon.Text = TSS.Properties.Resources.ApplicationTitle;
            notifyIcon.Visible = (GetPluginActiveItems() != 0);
            this.Hide();
        }

        /// <summary>
        /// Restores a hidden window: the background timer is stopped while the UI is up, the
        /// agreement is prompted if it is missing, and the form is brought to the front. If the
        /// agreement is still not accepted afterwards, the form hides again. An already visible
        /// window is only brought to the front.
        /// </summary>
        private void ShowUI()
        {
            if (!Visible)
            {
                EnableBgCheckTimer(false);

                notifyIcon.Visible = true;

				Show();

                if (WindowState == FormWindowState.Minimized)
                {
                    WindowState = FormWindowState.Normal;
                }

                panelPlugin.Refresh();

                this.BringToFront();
                
                // A rejection here closes the form from inside CheckAccessAgreement.
                bool bStartPlugins = CheckAccessAgreement();
                if (bStartPlugins)
                {
                    //If access agreement was changed then start/stop plugins.
                    StartPlugins();
                }

                //Set TSS to be in the foreground.
                NativeMethods.User32.SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);

                if (AccessAgreementAccepted)
                {
                    m_bHide = false;
                }
                else
                {
                    HideUI();
                }
            }
            else
            {
                //Set TSS to be in the foreground.
                SingletonApp.SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);
            }
        }

		/// <summary>
		/// Hides the previous page, resets the previous tab's border to btnUpdate's colour, marks
		/// the new tab with the header colour and shows the requested page. The heading reads
		/// "Caption (PageCaption)". nPageIndex must be a valid index into the plugin's pages, and
		/// the plugin must have a tab button.
		/// </summary>
		private void SwitchPluginPage(Plugin pluginNew, uint nPageIndex)
        {
            //Find current button
			Button btnNew = (Button)this.Controls.Find(pluginNew.Name, true)[0];

            if (m_pluginCurrent != null && m_pluginPageCurrent != null)
            {
                m_pluginPageCurrent.Visible = false; 

                if (m_pluginCurrent.Name != pluginNew.Name)
                {
                    Button btnPrev = (Button)this.Controls.Find(m_pluginCurrent.Name, true)[0];
                    btnPrev.FlatAppearance.BorderColor = btnUpdate.FlatAppearance.BorderColor;
                }
            }
            btnNew.FlatAppearance.BorderColor = tlpHeader.BackColor;

            //Switch plugins.
            m_pluginCurrent = pluginNew;

			//Switch pages.
            m_pluginPageCurrent = m_pluginCurrent.GetPluginPages()[nPageIndex];

            //Diaplay page.
            m_pluginPageCurrent.Visible = true;

            labelPluginHeading.Text = m_pluginCurrent.Caption + " (" + m_pluginPageCurrent.Caption + ")";
        }

        /// <summary>
        /// Asks every plugin to check critical items once the scheduled time has passed, then
        /// schedules the next pass 30 minutes after dtNow. If the stored time is more than 30
        /// minutes ahead, the clock went back, and it is pulled in to dtNow plus 30 minutes so
        /// checks do not stall.
        /// </summary>
        private void CheckForCriticalItems(DateTime dtNow)
        {
            DateTime dtNext = dtNow.AddMinutes(m_cnCriticalItemCheckInterval);

            if (dtNow >= m_dtCheckForCriticalItems)
            {
                m_dtCheckForCriticalItems = dtNext;
                
                foreach (Plugin plg in m_aPlugins)
                {
                    plg.CheckForCriticalItems();
                }
            }
            else if (m_dtCheckForCriticalItems > dtNext)
            {
                //Clock has been turned back.
                m_dtCheckForCriticalItems = dtNext;
            }
        }

        /// <summary>
        /// When the schedule is due, the timer is paused so the slow retrieval cannot re-enter from
        /// another tick. It is re-armed only if the window is still hidden, because ShowUI disables
        /// it while visible.
        /// </summary>
        private void CheckForUpdates(DateTime dtNow)
        {
            if (dtNow > m_dtNextActionDate)
            {
                //Disable background check while Getting Server Data
                EnableBgCheckTimer(false);

                RetrieveGabaiUpdates(false);

                //Get back on background update schedule if UI is not shown.
                if (!Visible)
                {
                    EnableBgCheckTimer(true);
                }
            }
        }

        /// <summary>
        /// When the reminder is due, it queues the initial agreement message as IMMEDIATE and
        /// reschedules. With the agreement unaccepted, CalcNextActionDate usually gives now plus
        /// m_nBubbleInterval.
        /// </summary>
        private void CheckForAccessAgreement(DateTime dtNow)
        {
			if (dtNow > m_dtNextActionDate)
			{
				ShowUserMessage(null, "", TSS.Properties.Resources.InitialBubbleMessage, UserMessageFlags.IMMEDIATE, SeverityLevel.INFORMATION);
				m_dtNextActionDate = CalcNextActionDate();
				SaveSettings();
			}
        }

        /// <summary>
        /// Fires every 10 seconds (the designer interval) while enabled, which is only while the
        /// window is hidden. Until the agreement is accepted, only the reminder runs; after that,
        /// critical-item checks run first and then scheduled update retrieval.
        /// </summary>
        private void timerBgCheck_Tick(object sender, EventArgs e)
        {
            DateTime dtNow = DateTime.Now;

            if (AccessAgreementAccepted)
            {
                //First, check for critical items
                CheckForCriticalItems(dtNow);

                //Next, see if any checks for updates are needed
                CheckForUpdates(dtNow);
            }
            else
            {
                //Prompt user for privacy agreement if not already accepted
                CheckForAccessAgreement(dtNow);
            }
        }

        /// <summary>
        /// If TNC accepts the message, a real owner ID (anything but 0xFFFFFFFF) is matched against
        /// each plugin's DisplayOrder to open that plugin. The window is shown in every accepted
        /// case.
        /// </summary>
        private void ProcessTNCNotification(ref System.Windows.Forms.Message msg)
        {
            TNC.TNC_RESPONSE_ENUM eResponse = TNC.TNC_RESPONSE_ENUM.TNC_RESPONSE_OPEN;
            uint nOwnerID = 0;
            if (m_TosNcCom.ProcessNotifyMessage(ref msg, out eResponse, out nOwnerID))
            {
                if (nOwnerID != 0xFFFFFFFF)
                {
                    foreach (Plugin plg in m_aPlugins)
                    {
                        if (plg.DisplayOrder == nOwnerID)
                        {
                            SwitchPluginPage(plg, 0);
                            break;
                        }
                    }
                }

                ShowUI();
            }
        }

        ///////////////////////////////////////////////////////////////
        //
        // Handler for a restore from within a 2nd instance of TSS launched from TSU and TSRT.
        protected override void WndProc(ref Message m)
        {
            // The custom and TNC messages return without reaching base.WndProc. The standard
            // messages below fall through to base.WndProc after their handling.
            if (m.Msg == wm_ShowOrigInstance)
            {
                //Online Update Toast clicked. Note that ShowUI is using SetForegroundApp with itself - there is no risk of app being hijavked.
                //This has to be done b/c TakeForegroundProcess with SendMessage in SingletonApp is falling when TSS is hidden.
                ShowUI();
                return;
            }
            else if (m.Msg == wm_ExitOrigInstance)
            {
                m_bAllowQuit = true;
                Close();
                return;
            }
            else if (m.Msg == wm_RejectAgreement)
            {
                m_nExitCode = ExitCode.AccessAgreementRejected;
                m_bAllowQuit = true;
                m_bAccessAgreementAccepted = false;
                Close();
                return;
            }
            else if (m_nTNCResponseMessage != 0 && m.Msg == m_nTNCResponseMessage)
            {
                ProcessTNCNotification(ref m);
                return;
            }

            switch (m.Msg)
            {
                // A non-zero wParam means the program is being activated, so every plugin
                // refreshes its UI.
                case WM_ACTIVATEAPP:
                    //
                    // This indicates that the application is being activated.  Let the plugins refresh their UI.
                    //
                    if (m.WParam.ToInt32() != 0)
                    {
                        foreach (Plugin plg in m_aPlugins)
                        {
                            plg.RefreshUI();
                        }
                    }
                    break;

                // Setting this lets the coming close really exit instead of hiding, because
                // FormClosing would otherwise cancel it during logoff.
                case WM_QUERYENDSESSION:
                    //
                    // This message is sent when the user wants to end the session or shut down the system.
                    //
                    m_bAllowQuit = true;
                    break;

                case WM_ENDSESSION:
                    //
                    // This message is sent after the system has processed the results of WM_QUERYENDSESSION.
                    //
                    m_bAllowQuit = true;
                    Close();
                    break;
				
                case WM_POWERBROADCAST:
				{
					//
                    // Message Handler for Handling Suspend or Resume
					//
					PowerBroadcastDelegate pbd = new PowerBroadcastDelegate(PowerBroadcastHandler);
					object[] objArray = { (int)m.WParam };					
					BeginInvoke(pbd, objArray);
					break;
				}
            }

            base.WndProc(ref m);
        }

        private delegate void PowerBroadcastDelegate(int nWParam);

        /// <summary>
        /// On suspend: stop the timer and plugins, then save settings. On resume: restart the
        /// plugins, and re-arm the timer only while hidden. Other power events are ignored.
        /// </summary>
        public void PowerBroadcastHandler(int nWParam)
        {
            switch (nWParam)
            {
                case PBT_APMSUSPEND:
                    //
                    // This indicates that the system hardware is suspending operations.
                    //
                    EnableBgCheckTimer(false);
                    StopPlugins();
                    SaveSettings();
                    break;

                case PBT_APMRESUMESUSPEND:
                    //
                    // This indicates that the system has resumed operation.
                    //
                    StartPlugins();
                    if (Visible == false)
                    {
                        EnableBgCheckTimer(true);
                    }
                    break;
            }
        }

        #region IPluginContainer Members

        /// <summary>
        /// The timer can run only while btnUpdate is enabled, that is, while no plugin has disabled
        /// update checks. While it is off, the critical-item and agreement checks in the tick are
        /// paused too.
        /// </summary>
        private void EnableBgCheckTimer(bool bEnabled)
        {
            timerBgCheck.Enabled = (bEnabled && btnUpdate.Enabled);
        }

        /// <summary>
        /// Adds or removes the sender's Name in the blocking list, removing every copy on enable
        /// and never adding a duplicate on disable. The update button is enabled only when the list
        /// is empty, and the timer runs only then and while hidden.
        /// </summary>
        public void EnableCheckForUpdates(Plugin sender, bool bEnable)
        {
            if (bEnable)
            {
                while (m_aDisableUpdatePlugins.Contains(sender.Name))
                {
                    m_aDisableUpdatePlugins.Remove(sender.Name);
                }
            }
            else if (!m_aDisableUpdatePlugins.Contains(sender.Name))
            {
                m_aDisableUpdatePlugins.Add(sender.Name);
            }

            btnUpdate.Enabled = (m_aDisableUpdatePlugins.Count == 0);
            EnableBgCheckTimer(btnUpdate.Enabled && !Visible);
        }

		/// <summary>
		/// Maps the severity to an event log entry type, with unknown severities mapped to
		/// Information. The application-titled source is registered in the Application log on first
		/// use. Any event log failure is swallowed, so logging never throws to callers.
		/// </summary>
		public void ErrorLog(Plugin sender, SeverityLevel slSeverity, string sError)
        {
			string sEventSource = TSS.Properties.Resources.ApplicationTitle;

			EventLogEntryType eventLogEntryType;
			switch (slSeverity)
			{
				case SeverityLevel.ERROR:       eventLogEntryType = EventLogEntryType.Error;       break;
				case SeverityLevel.WARNING:     eventLogEntryType = EventLogEntryType.Warning;     break;
				case SeverityLevel.INFORMATION: eventLogEntryType = EventLogEntryType.Information; break;
				default:                        eventLogEntryType = EventLogEntryType.Information; break;
			}

            try
            {
				if (!EventLog.SourceExists(sEventSource))
				{
					EventLog.CreateEventSource(sEventSource, "Application");
				}

				EventLog.WriteEntry(sEventSource, sError, eventLogEntryType);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the tray icon as soon as a plugin reports active items, even if the UI was hidden
        /// with the icon off.
        /// </summary>
        public void PluginReady(Plugin sender)
        {
            if (!notifyIcon.Visible && sender.GetActiveItemCount() > 0)
            {
                notifyIcon.Visible = true;
            }
        }

        /// <summary>
        /// Replaces the image on the sender's tab button. An unknown sender or a missing button is
        /// ignored.
        /// </summary>
        public void SetTabImage(Plugin sender, Bitmap bmTabImage)
        {
            if (sender != null)
            {
                Control[] buttons = Controls.Find(sender.Name, true);

                if (buttons.Length > 0)
                {
                    Button Tab = (Button)buttons[0];
                    Tab.Image = bmTabImage;
                }
            }
        }

        /// <summary>
        /// Sets m_bBubbleMessageActive right away rather than waiting for BalloonTipShown, so the
        /// message timer cannot send another message in between.
        /// </summary>
        public void ShowBubbleMessage(Plugin sender, string sTitle, string sMessage, ToolTipIcon ttiIcon)
        {
            try
            {
                notifyIcon.Visible = true;
                m_pluginMessage = sender;
                notifyIcon.ShowBalloonTip(BUBBLE_TIMEOUT, sTitle, sMessage, ttiIcon);

                m_bBubbleMessageActive = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Prefixes the title with the application title and queues the message. A message equal to
        /// the one in transit, or already queued, is dropped. The timer is started if it is idle,
        /// and the messages are then sent one per tick.
        /// </summary>
        public void ShowUserMessage(Plugin sender, string sTitle, string sMessage, UserMessageFlags nMessageFlags, SeverityLevel nSeverity)
        {
            StringBuilder sbTitle = new StringBuilder(TSS.Properties.Resources.ApplicationTitle);
            if(!String.IsNullOrEmpty(sTitle))
            {
                sbTitle.Append(": ");
                sbTitle.Append(sTitle);
            }

            try
            {
                UserMessage umsgUserMessage = new UserMessage(sender, sbTitle.ToString(), sMessage, nMessageFlags, nSeverity);

                if (umsgUserMessage != m_umsgLastUserMessage && !m_qMessages.Contains(umsgUserMessage))
                {
                    m_qMessages.Enqueue(umsgUserMessage);
                    if (!m_timerUserMessage.Enabled)
                    {
                        m_timerUserMessage.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

		/// <summary>
		/// Only "Region" and "TSSOOBEActivated" are supported. The OOBE flag comes back as
		/// bool.ToString() text, "True" or "False". Any other name throws ArgumentException.
		/// </summary>
		public string GetProperty(string sPropertyName)
		{
			string sProperty = "";

			if (sPropertyName == "Region")
			{
				sProperty = m_sRegion;
			}
            else if (sPropertyName == "TSSOOBEActivated")
            {
                sProperty = m_bTSSOOBEActivated.ToString();
            }
			else
			{
				throw new ArgumentException(sPropertyName);
			}

			return sProperty;
		}

		#endregion

        /// <summary>
        /// Sends one queued message per tick unless a balloon is active. The timer stops once a
        /// tick leaves the queue empty: with two queued messages, the first tick returns 1 and the
        /// second returns 0 and stops the timer.
        /// </summary>
        private void TimerUserMessage_Tick(object sender, EventArgs e)
        {
			// Wait while a bubble/dialog is being shown and needs to be seen/removed by the user
			if (!m_bBubbleMessageActive)
			{
				uint uProcessed = ProcessUserMessage();
				if (uProcessed == 0)
				{
					m_timerUserMessage.Stop();
				}
			}
		}

		/// <summary>
		/// Dequeues one message, copies its text into the owning plugin's tab tooltip, and sends it
		/// through TNC. If TNC is not initialized or the send throws, a tray balloon is shown
		/// instead, and the message stays in m_umsgLastUserMessage until the balloon closes.
		/// Returns how many messages are still queued.
		/// </summary>
		private uint ProcessUserMessage()
		{
            int nCount = m_qMessages.Count;

			m_pluginMessage = null;

			if (nCount > 0)
			{
			    m_umsgLastUserMessage = (UserMessage)m_qMessages.Dequeue();
                nCount = m_qMessages.Count;

                if (m_umsgLastUserMessage.Plugin != null)
                {
                    Button pluginButton = (Button)Controls.Find(m_umsgLastUserMessage.Plugin.Name, true)[0];
                    toolTipGeneral.SetToolTip(pluginButton, m_umsgLastUserMessage.Message);
                }

                try
                {
                    if (!m_TosNcCom.Initialized)
                    {
                        throw new Exception("TNC is not active on this system.");
                    }

                    TNC.TNC_FLAG_ENUM eFlags = 0;
                    if ((m_umsgLastUserMessage.MessageFlags & UserMessageFlags.IMMEDIATE) != 0)
                    {
                        eFlags |= TNC.TNC_FLAG_ENUM.TNC_FLAG_IMMEDIATE;
                    }
                    if ((m_umsgLastUserMessage.MessageFlags & UserMessageFlags.TRANSIENT) != 0)
                    {
                        eFlags |= TNC.TNC_FLAG_ENUM.TNC_FLAG_TRANSIENT;
                    }

                    m_TosNcCom.SendMsg(eFlags, m_umsgLastUserMessage.OwnerID, m_umsgLastUserMessage.Message, "");

                    // Cleared after a TNC send, because no balloon will close to clear it.
                    m_umsgLastUserMessage = null;
                }
                catch (Exception)
                {
                    ShowBubbleMessage(m_umsgLastUserMessage.Plugin, m_umsgLastUserMessage.Title, m_umsgLastUserMessage.Message, m_umsgLastUserMessage.Icon);
                }
			}
			else
			{
			    m_umsgLastUserMessage = null;
            }

			return (uint)nCount;
		}

		/// <summary>
		/// Switches pages only within the plugin that is currently shown, finding the page by
		/// PageName. An unknown page name or a call from another plugin does nothing.
		/// </summary>
		public void SwitchPlugin(Plugin sender, string sNewPluginPage)
        {
            if (sender.Name == m_pluginCurrent.Name)
            {
                PluginPage[] pages = sender.GetPluginPages();
                uint nPageIndex = 0;
                while (nPageIndex < pages.Length && sNewPluginPage != pages[nPageIndex].PageName)
                {
                    nPageIndex++;
                }

                if (nPageIndex < pages.Length)
                {
                    SwitchPluginPage(sender, nPageIndex);
                }
            }
        }

        /// <summary>
        /// Lets a plugin move the schedule. A past date throws ArgumentException, and an accepted
        /// date is persisted at once.
        /// </summary>
        public void SetNextActionDate(DateTime dtNextAction)
        {
            if (dtNextAction < DateTime.Now)
            {
                throw new ArgumentException("[SetNextActionDate] Invalid date specified: " + dtNextAction.ToString());
            }

            m_dtNextActionDate = dtNextAction;
            SaveSettings();
        }

        /// <summary>
        /// Orders plugins by ascending DisplayOrder. Equal values compare as 0, and since
        /// ArrayList.Sort is not stable, plugins with the same DisplayOrder may appear in any
        /// order.
        /// </summary>
        public class myPluginCompareClass : IComparer
        {
            public int Compare(object x, object y)
            {
                int nCompareResult = 0;
                Plugin plgx = (Plugin)x;
                Plugin plgy = (Plugin)y;
                if (plgx.DisplayOrder < plgy.DisplayOrder)
                {
                    nCompareResult = -1;
                }
                else if (plgx.DisplayOrder > plgy.DisplayOrder)
                {
                    nCompareResult = 1;
                }

                return nCompareResult;
            }
        }
    }
}
