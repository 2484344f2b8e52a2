/*
 * Tests of how TSS starts. A visible start fills in the machine details and the plugin page. A
 * hidden start stays in the tray and registers the hidden run. Missing plugins, a missing service,
 * audit mode and a non-Solvimex machine each end TSS. The last test reads stored settings back and
 * converts the old privacy date into the agreement flag.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace TSS.Tests
{
    public class StartTests : TssFixture
    {
        [Fact]
        public void VisibleStartShowsTheMachineAndThePlugin()
        {
            Accepted();
            Start(false);

            Assert.True(Form.Visible);
            // Model, serial number and part number are taken from the machine data the fixture
            // provides.
            Assert.Equal("Solvimex Satera T40", Find("lblModelValue").Text);
            Assert.Equal("7C123456H", Find("lblSerialValue").Text);
            Assert.Equal("PST4A-01U00F", Find("lblPartNumValue").Text);
            Assert.EndsWith(" 2.4.0", Form.Text);
            Assert.Equal("Updates", Find("StandIn").Text);
            Assert.Equal("Updates (Available updates)", Find("labelPluginHeading").Text);
            Assert.Equal(3, ((ListBox)Find("lbItems")).Items.Count);
        }

        [Fact]
        public void HiddenStartStaysHiddenAndRegistersTheHiddenRun()
        {
            Accepted();
            Start(true);

            Assert.False(Form.IsDisposed);
            Assert.False(Form.Visible);
            // The run entry holds the quoted program path followed by /hide.
            Assert.EndsWith("TSS.exe\" /hide", Reg("TSS", RunKey));
            Assert.NotNull(Reg("NextActionDate"));
        }

        [Fact]
        public void RefusalsAtStartEndWithoutSavingSettings()
        {
            // No plugins: the message box shows even for a hidden start.
            Directory.SetCurrentDirectory(DataDir);
            Answer(null);
            Start(true);
            Assert.True(Form.IsDisposed);
            // No NextActionDate is stored, which shows that the refusal ended TSS before the
            // settings were saved.
            Assert.Null(Reg("NextActionDate"));

            Directory.SetCurrentDirectory(BaseDir);

            // The service is missing.
            Environment.SetEnvironmentVariable("TMACHINFO_DIR", DataDir + "-missing");
            Start(true);
            Assert.True(Form.IsDisposed);
            Environment.SetEnvironmentVariable("TMACHINFO_DIR", DataDir);

            // Audit mode, visible.
            SetReg("ImageState", "sz", "IMAGE_STATE_UNDEPLOYABLE", @"HKLM\Software\Microsoft\Windows\CurrentVersion\Setup\State");
            Start(false);
            Assert.True(Form.IsDisposed);
            Assert.Null(Reg("NextActionDate"));
            // The registry file is emptied so that the next case starts without the audit-mode
            // value.
            File.WriteAllLines(Path.Combine(DataDir, "registry.txt"), new string[0]);

            // Not a Solvimex system: ends with the hidden start removed and the stored dates kept.
            SetReg("TSS", "sz", "TSS.exe /hide", RunKey);
            SetReg("FirstServiceDate", "sz", "03/02/2024 08:00:00");
            // The machine data is replaced by a single line naming another manufacturer.
            File.WriteAllText(Path.Combine(DataDir, "machine.txt"), "Manufacturer=Other Inc.\n");
            Start(true);
            Assert.True(Form.IsDisposed);
            Assert.Null(Reg("TSS", RunKey));
            Assert.Equal("03/02/2024 08:00:00", Reg("FirstServiceDate"));
        }

        [Fact]
        public void SettingsAreReadBackAndTheOldPrivacyDateBecomesTheAgreementFlag()
        {
            SetReg("PrivacyAgreementAcceptedDate", "sz", "05/01/2020 10:00:00");
            SetReg("FirstServiceDate", "sz", "03/02/2024 08:00:00");
            SetReg("LastCheckForUpdates", "sz", "12/01/2026 09:30:00");
            SetReg("RetryCount", "dword", "2");
            Start(false);

            Assert.True(Form.AccessAgreementAccepted);
            // The old privacy date is turned into the agreement flag and then deleted from the
            // registry.
            Assert.Null(Reg("PrivacyAgreementAcceptedDate"));
            Assert.Equal(new DateTime(2024, 3, 2, 8, 0, 0), Get<DateTime>("m_dtFirstServiceDate"));
            Assert.Equal(2u, Get<uint>("m_nUpdateRetryCount"));
            // The label uses the current culture's time format. Replacing a 12-hour 9:30 AM with
            // 09:30 lets the check pass in either format.
            Assert.Equal("12/01/2026 09:30", Find("lblLastUpdateValue").Text.Replace("9:30 AM", "09:30"));

            // m_bAllowQuit is set before Close, and the values checked next are those the close
            // wrote back. The dates are in the same invariant format they were read in.
            Set("m_bAllowQuit", true);
            Form.Close();
            Assert.Equal("1", Reg("AccessAgreementAccepted"));
            Assert.Equal("03/02/2024 08:00:00", Reg("FirstServiceDate"));
            Assert.Equal("12/01/2026 09:30:00", Reg("LastCheckForUpdates"));
            Assert.Equal("2", Reg("RetryCount"));
        }
    }
}
