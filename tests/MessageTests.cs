using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using PluginLib;
using Xunit;

namespace TSS.Tests
{
    public class MessageTests : TssFixture
    {
        private string Tnc { get { return Path.Combine(DataDir, "tnc"); } }
        private NotifyIcon TrayIcon { get { return Get<NotifyIcon>("notifyIcon"); } }

        private void StartWithMessenger()
        {
            Directory.CreateDirectory(Tnc);
            Environment.SetEnvironmentVariable("TNC_DIR", Tnc);
            Accepted();
            Start(true);
        }

        private void Show(string sMessage)
        {
            Form.ShowUserMessage(StandIn, "Critical update", sMessage, UserMessageFlags.IMMEDIATE | UserMessageFlags.TRANSIENT, SeverityLevel.WARNING);
        }

        private void Tick()
        {
            // The tick handler is invoked directly, so a queued message is handled at once instead
            // of after the timer interval.
            Call("TimerUserMessage_Tick", null, EventArgs.Empty);
        }

        private void Reply(int nResponse, int nOwner)
        {
            // This imitates the messenger's reply. The message number is the one the form
            // registered, the response goes in wParam and the owner id in lParam, matching how
            // ProcessNotifyMessage reads them in RuleTests.
            Message m = Message.Create(Form.Handle, (int)Get<uint>("m_nTNCResponseMessage"), (IntPtr)nResponse, (IntPtr)nOwner);
            Call("WndProc", m);
        }

        [Fact]
        public void UserMessageGoesToTheMessenger()
        {
            StartWithMessenger();

            Show("BIOS 1.30");
            Tick();
            StopMessageTimer();

            // The title "Critical update" does not appear in the line. The owner and component
            // come from the form, and only the message text is written.
            Assert.Equal(new[] { "1\t1\t17\t1\tSolvimex\tTSS\tBIOS 1.30" }, File.ReadAllLines(Path.Combine(Tnc, "notifications.txt")));
            // With a messenger present no balloon is raised; the text ends up as the tooltip of
            // the plugin's button.
            Assert.False(Get<bool>("m_bBubbleMessageActive"));
            Assert.Equal("BIOS 1.30", Get<ToolTip>("toolTipGeneral").GetToolTip(Find("StandIn")));
        }

        [Fact]
        public void WithoutMessengerUserMessageIsABalloonAndDuplicatesAreSkipped()
        {
            Accepted();
            Start(true);
            Queue messages = Get<Queue>("m_qMessages");
            // The tray icon is hidden first so the assert after the tick can show that the balloon
            // made it visible again.
            TrayIcon.Visible = false;

            Show("BIOS 1.30");
            Show("BIOS 1.30");
            // The second, equal message is not queued. UserMessage equality is by content, as
            // RuleTests shows.
            Assert.Single(messages);

            Tick();
            Assert.True(Get<bool>("m_bBubbleMessageActive"));
            Assert.True(TrayIcon.Visible);
            Assert.Same(StandIn, Get<Plugin>("m_pluginMessage"));

            Show("BIOS 1.30"); // the balloon on show
            Show("Audio 6.1");
            Tick(); // waits for the balloon
            StopMessageTimer();
            TrayIcon.Visible = false; // takes the balloon down, or Mono's finalizer fails at exit
            // Only the new text is left in the queue. The repeat of the message on show was never
            // queued, and the tick did not take Audio 6.1 while the balloon was active.
            Assert.Equal("Audio 6.1", ((UserMessage)messages.Dequeue()).Message);
            Assert.Empty(messages);
        }

        [Fact]
        public void MessengerReplyOpenShowsTheWindowOnThatPlugin()
        {
            StartWithMessenger();
            Call("SwitchPluginPage", StandIn, 1u);

            Reply(2, 1); // accept: not an open request
            Assert.False(Form.Visible);

            // Response 0 is the only reply ProcessNotifyMessage accepts, so only this reply shows
            // the window.
            Reply(0, 1);
            Assert.True(Form.Visible);
            Assert.Equal("Updates (Available updates)", Find("labelPluginHeading").Text);
        }

        [Fact]
        public void UpdateButtonIsDisabledWhileAPluginAsks()
        {
            Accepted();
            Start(true);
            Timer timer = Get<Timer>("timerBgCheck");

            Form.EnableCheckForUpdates(StandIn, false);
            Form.EnableCheckForUpdates(StandIn, false);
            // Two disables from the same plugin are undone by one enable below. Requests are not
            // counted per call.
            Assert.False(Find("btnUpdate").Enabled);
            Assert.False(timer.Enabled);

            Form.EnableCheckForUpdates(StandIn, true);
            Assert.True(Find("btnUpdate").Enabled);
            Assert.True(timer.Enabled);
        }

        [Fact]
        public void GetPropertyKnowsRegionAndOobeOnly()
        {
            Accepted();
            Start(true);

            Assert.Equal("EU", Form.GetProperty("Region"));
            Assert.Equal("False", Form.GetProperty("TSSOOBEActivated"));
            // Values come back as strings, so the flag reads "False". Any other name throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Form.GetProperty("Model"));
        }

        [Fact]
        public void SetTabImageChangesThePluginButton()
        {
            Accepted();
            Start(true);
            Bitmap bmp = new Bitmap(8, 8);

            Form.SetTabImage(StandIn, bmp);
            Form.SetTabImage(null, new Bitmap(8, 8));

            Assert.Same(bmp, ((Button)Find("StandIn")).Image);
        }

        [Fact]
        public void PluginReadyShowsTheTrayIconWhenItHasItems()
        {
            Accepted();
            Start(true);
            TrayIcon.Visible = false;

            StandIn.Stop();
            Form.PluginReady(StandIn);
            Assert.False(TrayIcon.Visible);

            StandIn.Start();
            TrayIcon.Visible = false;
            Form.PluginReady(StandIn);
            Assert.True(TrayIcon.Visible);
        }

        [Fact]
        public void SetNextActionDateStoresFutureDatesOnly()
        {
            Accepted();
            Start(true);
            DateTime dt = DateTime.Now.AddDays(3);

            Form.SetNextActionDate(dt);
            // A past date throws ArgumentException and leaves the stored date unchanged.
            Assert.Throws<ArgumentException>(() => Form.SetNextActionDate(DateTime.Now.AddMinutes(-1)));

            // The date is stored in the invariant format MM/dd/yyyy HH:mm:ss, so it loses any
            // fraction of a second.
            Assert.Equal(dt.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), Reg("NextActionDate"));
        }

        [Fact]
        public void ErrorLogWritesAnEventLogEntry()
        {
            Accepted();
            Start(true);
            string sLog = Path.Combine(DataDir, "eventlog");

            // A local: value makes Mono's EventLog write entries as files under that folder, one
            // subfolder per log. The setting is cleared in finally so later tests are not
            // affected.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + sLog);
            try
            {
                Form.ErrorLog(StandIn, SeverityLevel.ERROR, "Plugin failed");
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }

            Assert.Contains(Directory.GetFiles(Path.Combine(sLog, "Application"), "*", SearchOption.AllDirectories),
                f => File.ReadAllText(f).Contains("Plugin failed"));
        }
    }
}
