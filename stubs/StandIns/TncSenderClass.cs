// Stand-in for TosNcComLib.TncSenderClass, the TNC messenger's COM class. The messenger is there
// when the setting TNC_DIR names an existing folder; otherwise every call answers
// TNC_RESULT_NO_TNC. Send appends each notification as a tab-separated line to
// notifications.txt in that folder: category, response type, flags, message id, owner, component,
// text. The messenger's reply is a window message posted to TSS (see stubs/user32/postmessage).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TosNcComLib
{
    public class TncSenderClass
    {
        public const string DirSetting = "TNC_DIR";
        private const uint TNC_RESULT_OK = 0;
        private const uint TNC_RESULT_NO_TNC = 3;
        private const uint TNC_RESULT_FAIL_REG_WNDMSG = 5;

        [DllImport("user32.dll")]
        private static extern uint RegisterWindowMessage(string lpString);

        private static string MessengerDir
        {
            get
            {
                string sDir = Environment.GetEnvironmentVariable(DirSetting);
                return (!String.IsNullOrEmpty(sDir) && Directory.Exists(sDir)) ? sDir : null;
            }
        }

        public void SetResponseWndMessage(string sWndMessage, uint cbWndMessage, ref uint nWndMessage, ref uint nResult)
        {
            nWndMessage = 0;
            nResult = TNC_RESULT_NO_TNC;
            if (MessengerDir != null)
            {
                nWndMessage = RegisterWindowMessage(sWndMessage.Substring(0, (int)cbWndMessage));
                nResult = (nWndMessage != 0) ? TNC_RESULT_OK : TNC_RESULT_FAIL_REG_WNDMSG;
            }
        }

        public void IsAvailable(ref uint nResult)
        {
            nResult = (MessengerDir != null) ? TNC_RESULT_OK : TNC_RESULT_NO_TNC;
        }

        public void Send(uint nCategory, uint nResType, uint nFlags, uint nMessageId,
                         string sOwner, uint cbOwner, string sWndMessage, uint cbWndMessage,
                         string sComponent, uint cbComponent, string sMessage, uint cbMessage,
                         string sExtraXml, uint cbExtraXml, ref uint nResult)
        {
            string sDir = MessengerDir;
            nResult = TNC_RESULT_NO_TNC;
            if (sDir != null)
            {
                string sLine = String.Join("\t", nCategory.ToString(), nResType.ToString(), nFlags.ToString(), nMessageId.ToString(),
                    sOwner.Substring(0, (int)cbOwner), sComponent.Substring(0, (int)cbComponent),
                    sMessage.Substring(0, (int)cbMessage).Replace('\t', ' ').Replace('\n', ' '));
                File.AppendAllText(Path.Combine(sDir, "notifications.txt"), sLine + Environment.NewLine);
                nResult = TNC_RESULT_OK;
            }
        }
    }
}
