/*
 * Holds one message that a plugin asks the host to show, and derives its owner ID and tray icon
 * from it. The values are set only in the constructor. Equality compares all five values, with the
 * plugin compared by reference, so the same title and text from the same plugin with equal flags
 * and severity count as one message.
 */
using System;
using System.Windows.Forms;
using PluginLib;

namespace TSS
{
    /// <summary>
    /// A message queued by ShowUserMessage, for the messenger or a tray balloon.
    /// </summary>
    public class UserMessage
    {
        private readonly SeverityLevel m_nSeverity;

        public UserMessage(Plugin plugin, string sTitle, string sMessage, UserMessageFlags nMessageFlags, SeverityLevel nSeverity)
        {
            Plugin = plugin;
            Title = sTitle;
            Message = sMessage;
            MessageFlags = nMessageFlags;
            m_nSeverity = nSeverity;
        }

        public Plugin Plugin { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public UserMessageFlags MessageFlags { get; private set; }

        /// <summary>
        /// The plugin's DisplayOrder, which the messenger's reply hands back; 0xFFFFFFFF without a
        /// plugin.
        /// </summary>
        public uint OwnerID
        {
            get { return (Plugin == null) ? 0xFFFFFFFF : Plugin.DisplayOrder; }
        }

        public ToolTipIcon Icon
        {
            get
            {
                switch (m_nSeverity)
                {
                    case SeverityLevel.ERROR:   return ToolTipIcon.Error;
                    case SeverityLevel.WARNING: return ToolTipIcon.Warning;
                    // INFORMATION, and any number outside the enum, fall to Info.
                    default:                    return ToolTipIcon.Info;
                }
            }
        }

        public override bool Equals(object obj)
        {
            UserMessage other = obj as UserMessage;
            return other != null && Plugin == other.Plugin && Title == other.Title && Message == other.Message &&
                   MessageFlags == other.MessageFlags && m_nSeverity == other.m_nSeverity;
        }

        public override int GetHashCode()
        {
            // Plugin is left out of the hash, which stays consistent with Equals because equal
            // messages still hash alike. A null title or message hashes as an empty string.
            // Severity is shifted by 8 so that it does not overlap flag bits 1 and 2.
            return (Title ?? "").GetHashCode() ^ (Message ?? "").GetHashCode() ^ (int)MessageFlags ^ ((int)m_nSeverity << 8);
        }

        public static bool operator ==(UserMessage a, UserMessage b)
        {
            // Tests a for null first, so that Equals is never called on null. Two nulls are equal.
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(UserMessage a, UserMessage b)
        {
            return !(a == b);
        }
    }
}
