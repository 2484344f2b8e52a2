using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace TSS.Tests
{
    public class UpdateTests : TssFixture
    {
        private string ServerXml { get { return Path.Combine(DataDir, "server", "update.xml"); } }

        /// <summary>
        /// Every "10080" in the server file's text becomes nInterval, so with 600 the next check is
        /// expected 600 minutes after the last one.
        /// </summary>
        private void AddServerItem(string sItem, int nInterval)
        {
            File.WriteAllText(ServerXml, File.ReadAllText(ServerXml).Replace("10080", nInterval.ToString())
                .Replace("</tsu:updates>", "  <tsu:item>" + sItem + "</tsu:item>\n</tsu:updates>"));
        }

        private void BreakUpdateUrl()
        {
            string sMachine = Path.Combine(DataDir, "machine.txt");
            // The check then fails until a file is placed at server/missing.xml.
            File.WriteAllText(sMachine, File.ReadAllText(sMachine).Replace("server/update.xml", "server/missing.xml"));
        }

        private int Items { get { return ((ListBox)Find("lbItems")).Items.Count; } }

        private void Tick()
        {
            // A null sender and EventArgs.Empty, as an EventHandler call would pass.
            Call("timerBgCheck_Tick", null, EventArgs.Empty);
        }

        [Fact]
        public void CheckForUpdatesReloadsThePluginAndSchedulesTheNextCheck()
        {
            Accepted();
            Start(false);
            AddServerItem("Wi-Fi driver 2.2", 600);

            ((Button)Find("btnUpdate")).PerformClick();

            Assert.Equal(4, Items);
            // The first successful check also sets FirstCheckForUpdates to the same value, and
            // NextActionDate lies the server's interval beyond it.
            DateTime dtLast = Date(Reg("LastCheckForUpdates"));
            Assert.InRange(dtLast, DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal(dtLast.ToShortDateString() + " " + dtLast.ToShortTimeString(), Find("lblLastUpdateValue").Text);
            Assert.Equal(dtLast.AddMinutes(600), Date(Reg("NextActionDate")));
            Assert.Equal(Reg("LastCheckForUpdates"), Reg("FirstCheckForUpdates"));
        }

        [Fact]
        public void FailedCheckForUpdatesShowsAMessageAndChangesNothing()
        {
            Accepted();
            Start(false);
            BreakUpdateUrl();
            string sRegistry = File.ReadAllText(Path.Combine(DataDir, "registry.txt"));
            string sTitle = null;

            // Armed before the call, because RetrieveGabaiUpdates(true) shows a modal message box
            // and does not return until the timer closes it; the null button name means close, and
            // the title is kept.
            Answer(null, dialog => sTitle = dialog.Text);
            Call("RetrieveGabaiUpdates", true);

            Assert.Equal("Solvimex System Service", sTitle);
            // The whole registry file is compared, so any write at all fails the test.
            Assert.Equal(sRegistry, File.ReadAllText(Path.Combine(DataDir, "registry.txt")));
            Assert.Equal("Never", Find("lblLastUpdateValue").Text);
            Assert.Equal(3, Items);
        }

        [Fact]
        public void BackgroundTickQueuesCriticalItemsEveryThirtyMinutes()
        {
            Accepted();
            Start(true);
            Queue messages = Get<Queue>("m_qMessages");
            Set("m_dtNextActionDate", DateTime.Now.AddDays(1));

            // The due time for the critical check is about 30 minutes after start, so nothing is
            // queued yet.
            Tick(); // not due yet: the check runs 30 minutes after the plugins start
            Assert.Empty(messages);

            Set("m_dtCheckForCriticalItems", DateTime.Now.AddMinutes(-1));
            Tick();
            StopMessageTimer();
            Assert.Equal("BIOS 1.20: security fix", ((UserMessage)messages.Dequeue()).Message);
            Assert.InRange(Get<DateTime>("m_dtCheckForCriticalItems"), DateTime.Now.AddMinutes(29), DateTime.Now.AddMinutes(30));

            // A due time 5 hours ahead is more than the 30-minute period, so it counts as a clock
            // change: nothing is queued and the time is reset to now plus 30 minutes.
            Set("m_dtCheckForCriticalItems", DateTime.Now.AddHours(5)); // clock turned back
            Tick();
            Assert.Empty(messages);
            Assert.InRange(Get<DateTime>("m_dtCheckForCriticalItems"), DateTime.Now.AddMinutes(29), DateTime.Now.AddMinutes(30));
        }

        [Fact]
        public void BackgroundUpdateCheckBacksOffRecoversAndStopsAfterSixMonths()
        {
            Accepted();
            Start(true);
            Set("m_dtCheckForCriticalItems", DateTime.Now.AddDays(1));
            Set("m_dtLastCheckForUpdates", DateTime.Now.AddMonths(-1));
            BreakUpdateUrl();

            for (int nCount = 1; nCount <= 2; nCount++)
            {
                Set("m_dtNextActionDate", DateTime.Now.AddMinutes(-1));
                Tick();
                Assert.Equal(nCount.ToString(), Reg("RetryCount"));
                // Each failure doubles the wait through 1 << nCount: 2 hours after the first
                // failure and 4 hours after the second.
                Assert.InRange(Date(Reg("NextActionDate")), DateTime.Now.AddHours(1 << nCount).AddMinutes(-1), DateTime.Now.AddHours(1 << nCount));
            }

            Tick(); // not due
            Assert.Equal("2", Reg("RetryCount"));

            // Providing the missing file lets the next check succeed, which resets RetryCount to 0
            // and schedules from the 10080-minute interval in that file.
            File.Copy(Path.Combine(DataDir, "update.xml"), Path.Combine(DataDir, "server", "missing.xml"));
            Set("m_dtNextActionDate", DateTime.Now.AddMinutes(-1));
            Tick();
            Assert.Equal("0", Reg("RetryCount"));
            Assert.Equal(Date(Reg("LastCheckForUpdates")).AddMinutes(10080), Date(Reg("NextActionDate")));
            Assert.True(Get<Timer>("timerBgCheck").Enabled); // back on schedule while hidden

            File.Delete(Path.Combine(DataDir, "server", "missing.xml"));
            // A failure when the last success is over six months old closes the form, which is
            // disposed once messages are pumped; RetryCount goes from 0 back to 1.
            Set("m_dtLastCheckForUpdates", DateTime.Now.AddMonths(-6).AddDays(-1));
            Set("m_dtNextActionDate", DateTime.Now.AddMinutes(-1));
            Tick();
            Pump();
            Assert.True(Form.IsDisposed);
            Assert.Equal("1", Reg("RetryCount"));
        }

        [Fact]
        public void BackgroundTickRemindsOfTheAgreementUntilAccepted()
        {
            Start(true);
            Queue messages = Get<Queue>("m_qMessages");
            // Without acceptance, a past first service date makes the tick queue only the
            // agreement reminder with OwnerID 0xFFFFFFFF, then wait 120 minutes.
            Set("m_dtFirstServiceDate", DateTime.Now.AddDays(-1));
            Set("m_dtCheckForCriticalItems", DateTime.Now.AddMinutes(-1));
            Set("m_dtNextActionDate", DateTime.Now.AddMinutes(-1));

            Tick();
            StopMessageTimer();

            UserMessage umsg = (UserMessage)messages.Dequeue();
            Assert.StartsWith("Please read the Solvimex System Service access agreement", umsg.Message);
            Assert.Equal(0xFFFFFFFF, umsg.OwnerID);
            Assert.Empty(messages); // no critical items before acceptance
            Assert.InRange(Date(Reg("NextActionDate")), DateTime.Now.AddMinutes(119), DateTime.Now.AddMinutes(120));

            Tick(); // not due again
            Assert.Empty(messages);
        }
    }
}
