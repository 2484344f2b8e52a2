/*
 * Tests of the form's scheduling and settings rules and of its TNC wrapper. Private methods are
 * run through reflection with Call, and private fields are set with Set before each case. Covered
 * here are the next action date, the retry timeout, the background interval read from server XML
 * and the checks ReadSettings makes. The tests also cover TosNcCom's init, send and reply
 * handling, UserMessage equality, the five-year expiry, and the power and end-of-session window
 * messages.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PluginLib;
using TNC;
using Xunit;

namespace TSS.Tests
{
    public class RuleTests : TssFixture
    {
        private DateTime Next() { return (DateTime)Call("CalcNextActionDate"); }

        private void Send(int nMsg, int nWParam)
        {
            Call("WndProc", Message.Create(Form.Handle, nMsg, (IntPtr)nWParam, IntPtr.Zero));
            Pump();
        }

        [Fact]
        public void CalcNextActionDateFollowsTheAgreementAndTheLastCheck()
        {
            Accepted();
            Start(true);
            DateTime dtFirst = DateTime.Now.AddDays(-100), dtBefore = DateTime.Now;
            Set("m_dtFirstServiceDate", dtFirst);
            // The interval is in minutes. With the last check on the first service date plus one
            // day, the next action is that time plus 600 minutes, that is ten hours later.
            Set("m_nBgCheckInterval", 600);

            Set("m_dtLastCheckForUpdates", dtFirst.AddDays(1));
            Assert.Equal(dtFirst.AddDays(1).AddMinutes(600), Next());

            Set("m_dtLastCheckForUpdates", DateTime.MinValue); // never checked: a random time within two weeks
            Set("m_dtNextActionDate", DateTime.MinValue);
            Assert.InRange(Next(), dtBefore, DateTime.Now.AddDays(14));

            Set("m_dtFirstCheckForUpdates", dtFirst.AddDays(2)); // next action already the first check: kept
            Set("m_dtNextActionDate", dtFirst.AddDays(2));
            Assert.Equal(dtFirst.AddDays(2), Next());

            Set("m_bAccessAgreementAccepted", false); // after a reminder: the bubble interval
            Set("m_nBubbleInterval", 4320);
            // The bubble interval is also in minutes: 4320 minutes is three days, which gives the
            // bounds here.
            Assert.InRange(Next(), dtBefore.AddDays(3), DateTime.Now.AddDays(3));

            Set("m_dtNextActionDate", dtFirst.AddDays(-1)); // first reminder: in ten minutes
            Assert.InRange(Next(), dtBefore.AddMinutes(10), DateTime.Now.AddMinutes(10));
        }

        [Fact]
        public void RetryTimesOutSixMonthsAfterTheLastCheck()
        {
            Accepted();
            Start(true);
            // Each case pairs a last-check date with the expected timeout. Never checked gives
            // false. Six months less a day ago gives false. Six months and a day ago gives true.
            foreach (var c in new[] { Tuple.Create(DateTime.MinValue, false), Tuple.Create(DateTime.Now.AddMonths(-6).AddDays(1), false),
                                      Tuple.Create(DateTime.Now.AddMonths(-6).AddDays(-1), true) })
            {
                Set("m_dtLastCheckForUpdates", c.Item1);
                Assert.Equal(c.Item2, (bool)Call("CheckRetryTimeout"));
            }
        }

        [Fact]
        public void BgCheckIntervalKeepsTheCurrentOneWithoutAGoodValue()
        {
            Accepted();
            Start(true);
            Set("m_nBgCheckInterval", 777);
            string sXml = "<tsu:updates xmlns:tsu='urn:solvimex:tsu'>{0}</tsu:updates>";

            // A numeric update_interval element is returned as an int. The call returns an object,
            // so the expected value must be an int too.
            Assert.Equal(60, Call("GetBgCheckIntervalFromXml", string.Format(sXml, "<tsu:update_interval>60</tsu:update_interval>")));
            // Empty input, text that is not XML, XML without the element and a value that is not a
            // number all return the current 777.
            foreach (string sData in new[] { "", "not xml", string.Format(sXml, "<tsu:item>BIOS</tsu:item>"),
                                             string.Format(sXml, "<tsu:update_interval>soon</tsu:update_interval>") })
                Assert.Equal(777, Call("GetBgCheckIntervalFromXml", sData));
        }

        [Fact]
        public void ReadSettingsFailsOnEachFailingServiceCall()
        {
            Accepted();
            Start(true);
            string sMachine = Path.Combine(DataDir, "machine.txt"), sRegistry = Path.Combine(DataDir, "registry.txt");
            string[] asMachine = File.ReadAllLines(sMachine);
            string sSaved = File.ReadAllText(sRegistry);
            // ReadSettings succeeds on the files the fixture prepared. The original contents are
            // saved above so that each case below can be undone.
            Assert.True((bool)Call("ReadSettings"));

            foreach (string sKey in new[] { "Region", "Model", "SerialNumber", "SKU" })
            {
                // Each pass removes only the one line starting with that key from the machine
                // data, so a failure points to that key alone.
                File.WriteAllLines(sMachine, asMachine.Where(l => !l.StartsWith(sKey + "=")).ToArray());
                Assert.False((bool)Call("ReadSettings"), sKey);
            }
            File.WriteAllLines(sMachine, asMachine);

            // Each pair names a value and a registry type it is written with: the dates as dword
            // and RetryCount as sz. The registry file is restored before each write, so only one
            // value is wrong at a time.
            foreach (string[] bad in new[] { new[] { "FirstServiceDate", "dword" }, new[] { "NextActionDate", "dword" },
                new[] { "LastCheckForUpdates", "dword" }, new[] { "FirstCheckForUpdates", "dword" }, new[] { "RetryCount", "sz" } })
            {
                File.WriteAllText(sRegistry, sSaved);
                SetReg(bad[0], bad[1], "1");
                Assert.False((bool)Call("ReadSettings"), bad[0]);
            }
            File.WriteAllText(sRegistry, sSaved);
            SetReg("TSS OOBE Activated", "sz", "1", @"HKLM\SOFTWARE\SOLVIMEX\OOBE_EULA");
            // A string value under the OOBE key also makes ReadSettings fail.
            Assert.False((bool)Call("ReadSettings"));
        }

        [Fact]
        public void TosNcComSendsOnlyWhileTheMessengerIsThere()
        {
            TosNcCom tnc = new TosNcCom();
            // Without a messenger Init returns 0 and leaves Initialized false, and SendMsg throws
            // a plain Exception.
            Assert.Equal(0u, tnc.Init("TSS", "Solvimex", "TSS_TNCResponse"));
            Assert.False(tnc.Initialized);
            Assert.Throws<Exception>(() => tnc.SendMsg(0, 1, "BIOS", ""));

            string sDir = Path.Combine(DataDir, "tnc");
            Directory.CreateDirectory(sDir);
            Environment.SetEnvironmentVariable("TNC_DIR", sDir);
            Assert.NotEqual(0u, tnc.Init("TSS", "Solvimex", "TSS_TNCResponse")); // a failed Init may be retried
            // Init returns the registered reply message number, which is nonzero once the
            // messenger folder exists. The next test uses that number as the reply message.
            tnc.SendMsg(0, 1, "BIOS", "");
            Assert.Single(File.ReadAllLines(Path.Combine(sDir, "notifications.txt")));

            Directory.Delete(sDir, true);
            // Once the folder is gone, SendMsg throws again even though Init succeeded.
            Assert.Throws<Exception>(() => tnc.SendMsg(0, 1, "BIOS", ""));
        }

        [Fact]
        public void ProcessNotifyMessageAcceptsOnlyOpenReplies()
        {
            Directory.CreateDirectory(Path.Combine(DataDir, "tnc"));
            Environment.SetEnvironmentVariable("TNC_DIR", Path.Combine(DataDir, "tnc"));
            TosNcCom tnc = new TosNcCom();
            int nReply = (int)tnc.Init("TSS", "Solvimex", "TSS_TNCResponse");
            Assert.Equal((uint)nReply, tnc.Init("TSS", "Solvimex", "TSS_Other")); // a second Init keeps the reply message
            TNC_RESPONSE_ENUM nResponse;
            uint nId;

            Message other = Message.Create(IntPtr.Zero, nReply + 1, (IntPtr)2, (IntPtr)7);
            // A message with a different number is refused. The out values are still set, to
            // response 0 (OPEN) and id 0.
            Assert.False(tnc.ProcessNotifyMessage(ref other, out nResponse, out nId));
            Assert.Equal(TNC_RESPONSE_ENUM.TNC_RESPONSE_OPEN, nResponse);
            Assert.Equal(0u, nId);

            for (int n = 0; n < 4; n++)
            {
                Message reply = Message.Create(IntPtr.Zero, nReply, (IntPtr)n, (IntPtr)(-1));
                // Only response 0 makes ProcessNotifyMessage return true, but each response is
                // passed out. An lParam of -1 comes back as id 0xFFFFFFFF, read as an unsigned
                // 32-bit value.
                Assert.Equal(n == 0, tnc.ProcessNotifyMessage(ref reply, out nResponse, out nId));
                Assert.Equal((TNC_RESPONSE_ENUM)n, nResponse);
                Assert.Equal(0xFFFFFFFF, nId);
            }
        }

        [Fact]
        public void UserMessagesAreEqualByContent()
        {
            Func<string, UserMessageFlags, SeverityLevel, UserMessage> make = (s, f, l) => new UserMessage(null, "TSS", s, f, l);
            UserMessage a = make("BIOS", UserMessageFlags.IMMEDIATE, SeverityLevel.WARNING), b = make("BIOS", UserMessageFlags.IMMEDIATE, SeverityLevel.WARNING);

            Assert.True(a == b && !(a != b) && a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            foreach (UserMessage c in new[] { make("Audio", UserMessageFlags.IMMEDIATE, SeverityLevel.WARNING),
                make("BIOS", UserMessageFlags.TRANSIENT, SeverityLevel.WARNING), make("BIOS", UserMessageFlags.IMMEDIATE, SeverityLevel.ERROR),
                new UserMessage(null, "Other", "BIOS", UserMessageFlags.IMMEDIATE, SeverityLevel.WARNING) })
                Assert.True(a != c && !a.Equals(c));
            UserMessage none = null;
            Assert.True(a != null && null != a && none == null && !a.Equals(null) && !a.Equals("BIOS"));
            // A message made with no plugin has the owner id 0xFFFFFFFF.
            Assert.Equal(0xFFFFFFFF, a.OwnerID);
        }

        [Fact]
        public void HiddenStartFiveYearsAfterFirstServiceExpires()
        {
            Accepted();
            // Six years back is past the five-year limit. The invariant format lets the value be
            // compared exactly after the run.
            string sFirst = DateTime.Now.AddYears(-6).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            SetReg("FirstServiceDate", "sz", sFirst);
            SetReg("TSS", "sz", "TSS.exe /hide", RunKey);
            string sTitle = null;

            // The callback records the dialog's title before the dialog is closed. This dialog
            // shows even though the start is hidden.
            Answer(null, dialog => sTitle = dialog.Text);
            Start(true);

            Assert.Equal("Solvimex System Service", sTitle);
            Assert.True(Form.IsDisposed);
            Assert.Null(Reg("TSS", RunKey));
            // The expired date is kept as stored while the run entry is removed.
            Assert.Equal(sFirst, Reg("FirstServiceDate"));
        }

        [Fact]
        public void SuspendStopsPluginsAndSavesResumeRestartsThem()
        {
            Accepted();
            Start(true);
            Plugin plugin = StandIn;
            // The retry count is set only in memory, so finding it in the registry afterwards
            // shows that suspend saved it.
            Set("m_nUpdateRetryCount", 5u);

            Send(0x218, 4);
            Assert.Equal(0u, plugin.GetActiveItemCount());
            Assert.False(Get<Timer>("timerBgCheck").Enabled);
            Assert.Equal("5", Reg("RetryCount"));

            Send(0x218, 0x12);
            Assert.Equal(3u, plugin.GetActiveItemCount());
            Assert.True(Get<Timer>("timerBgCheck").Enabled);
        }

        [Fact]
        public void EndOfSessionClosesAndSaves()
        {
            Accepted();
            Start(true);
            Set("m_nUpdateRetryCount", 5u);

            // 0x16 is WM_ENDSESSION, and a wParam of 1 means the session is ending.
            Send(0x16, 1);

            Assert.True(Form.IsDisposed);
            Assert.Equal("5", Reg("RetryCount"));
            Assert.NotNull(Reg("TSS", RunKey)); // a normal exit keeps run-at-startup
        }
    }
}
