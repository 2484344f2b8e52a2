/*
 * Tests of the access agreement. Each test sets how the next dialog is answered, with a button
 * name or null to close it, and starts TSS visible (false) or hidden (true). It then checks the
 * form and the agreement and run-at-startup values read back from the registry. Accepting stores 1
 * and adds the run entry. Declining or rejecting stores 0, removes the entry and disposes the
 * form. Reminding keeps the form alive but hidden.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace TSS.Tests
{
    public class AgreementTests : TssFixture
    {
        [Fact]
        public void AcceptOpensTheWindowAndRegistersTheHiddenRun()
        {
            Answer("btnAccept");
            Start(false);

            Assert.True(Form.Visible);
            Assert.Equal("1", Reg("AccessAgreementAccepted"));
            Assert.NotNull(Reg("TSS", RunKey));
        }

        [Fact]
        public void DeclineEndsTSSWithTheAgreementNotAccepted()
        {
            // The run entry is added first, so its absence afterwards shows that decline removes
            // it.
            SetReg("TSS", "sz", "TSS.exe /hide", RunKey);
            Answer("btnDecline");
            Start(false);

            Assert.True(Form.IsDisposed);
            Assert.Equal("0", Reg("AccessAgreementAccepted"));
            Assert.Null(Reg("TSS", RunKey));
        }

        [Fact]
        public void RemindMeLaterKeepsTSSInTheTrayUntilTheChosenDay()
        {
            // The callback sets three reminder days before the button is pressed. The date is
            // stored before the assert reads the clock, so the range runs from one minute before
            // now plus three days up to now plus three days.
            Answer("btnRemind", dialog => ((NumericUpDown)dialog.Controls.Find("nudRemindDays", true)[0]).Value = 3);
            Start(false);

            Assert.False(Form.IsDisposed);
            Assert.False(Form.Visible);
            DateTime dtNext = Date(Reg("NextActionDate"));
            Assert.InRange(dtNext, DateTime.Now.AddDays(3).AddMinutes(-1), DateTime.Now.AddDays(3));
        }

        [Fact]
        public void DeclineFromTheLinkWithdrawsTheAgreement()
        {
            Accepted();
            Start(false);

            // Closing the dialog changes nothing.
            Answer(null);
            Call("linkAccessAgreement_LinkClicked", null, null);
            Assert.True(Form.Visible);

            Answer("btnDecline");
            Call("linkAccessAgreement_LinkClicked", null, null);
            Assert.True(Form.IsDisposed);
            Assert.Equal("0", Reg("AccessAgreementAccepted"));
            Assert.Null(Reg("TSS", RunKey));
        }

        [Fact]
        public void OtherProgramsShowCloseOrRejectThroughWindowMessages()
        {
            Accepted();
            Start(true);

            Post(TSSForm.wm_ShowOrigInstance);
            Assert.True(Form.Visible);

            // Exit disposes the form and hides the tray icon but keeps the agreement at 1, unlike
            // reject below.
            Post(TSSForm.wm_ExitOrigInstance);
            Assert.True(Form.IsDisposed);
            Assert.False(Get<NotifyIcon>("notifyIcon").Visible);
            Assert.Equal("1", Reg("AccessAgreementAccepted"));

            Start(true);
            Post(TSSForm.wm_RejectAgreement);
            Assert.True(Form.IsDisposed);
            Assert.Equal("0", Reg("AccessAgreementAccepted"));
            Assert.Null(Reg("TSS", RunKey));
        }
    }
}
