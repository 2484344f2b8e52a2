/*
 * Defines the contract between the host and its plugins: a plugin subclasses Plugin, gets in Init
 * an IPluginContainer through which it calls back into the host, and hands its screens to the host
 * as PluginPage controls. Init, Start, Stop and ProcessServerData report a uint status, and
 * PluginReturnCode names three such values. SeverityLevel and UserMessageFlags qualify what a
 * plugin sends back through the container. Util adds an administrator check.
 */
using System;
using System.Drawing;
using System.Security.Principal;
using System.Windows.Forms;

namespace PluginLib
{
    /// <summary>
    /// A plugin that TSS loads from its Plugins folder and shows on its own button and pages.
    /// </summary>
    public abstract class Plugin
    {
        public abstract string Name { get; }
        public abstract string Caption { get; }
        public abstract Bitmap TabImage { get; }
        /// <summary>
        /// UserMessage.OwnerID also reads this value as the identifier of the plugin that sent a
        /// message.
        /// </summary>
        public abstract uint DisplayOrder { get; }

        /// <summary>
        /// Returns 0 on success; any other value is a code for ErrorCodeToString.
        /// </summary>
        public abstract uint Init(IPluginContainer container);
        public abstract PluginPage[] GetPluginPages();
        public abstract uint Start();
        public abstract uint Stop();
        public abstract uint ProcessServerData(string sServerData);
        public abstract void Save();
        public abstract void CheckForCriticalItems();
        public abstract void RefreshUI();
        public abstract void NotificationMessageClicked();
        public abstract uint GetActiveItemCount();
        public abstract string ErrorCodeToString(uint nErrorCode);
    }

    public class PluginPage : UserControl
    {
        public string Caption { get; set; }
        public string PageName { get; set; }
    }

    /// <summary>
    /// What TSS offers its plugins.
    /// </summary>
    public interface IPluginContainer
    {
        void EnableCheckForUpdates(Plugin sender, bool bEnable);
        void ErrorLog(Plugin sender, SeverityLevel slSeverity, string sError);
        void PluginReady(Plugin sender);
        void SetTabImage(Plugin sender, Bitmap bmTabImage);
        void ShowBubbleMessage(Plugin sender, string sTitle, string sMessage, ToolTipIcon ttiIcon);
        void ShowUserMessage(Plugin sender, string sTitle, string sMessage, UserMessageFlags nMessageFlags, SeverityLevel nSeverity);
        string GetProperty(string sPropertyName);
        void SwitchPlugin(Plugin sender, string sNewPluginPage);
        void SetNextActionDate(DateTime dtNextAction);
    }

    /// <summary>
    /// FAILURE and INVALID_SERVER_DATA take 1 and 2 by implicit numbering. Casting any other uint
    /// status to this enum gives an unnamed value rather than an error.
    /// </summary>
    public enum PluginReturnCode : uint
    {
        SUCCESS = 0,
        FAILURE,
        INVALID_SERVER_DATA
    }

    public enum SeverityLevel
    {
        ERROR,
        WARNING,
        INFORMATION
    }

    /// <summary>
    /// Each value is a separate bit, so IMMEDIATE | TRANSIENT is 3 and carries both. No named value
    /// stands for 0, which means no flags.
    /// </summary>
    [Flags]
    public enum UserMessageFlags
    {
        IMMEDIATE = 0x1,
        TRANSIENT = 0x2
    }

    public static class Util
    {
        /// <summary>
        /// Asks whether the current Windows identity is in the Administrators role. Under UAC, a
        /// non-elevated process run by an administrator gets false, because its filtered token
        /// lacks that group.
        /// </summary>
        public static bool IsProcessElevated()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
