using System.Diagnostics;

namespace TSS
{
    /// <summary>
    /// The Solvimex EULA wizard (TEW), which handles the agreement while it runs.
    /// </summary>
    public class SolvimexEulaWizard
    {
        private const string m_csTEWProcessName = "TEW";

        public bool TEWActive()
        {
            return Process.GetProcessesByName(m_csTEWProcessName).Length > 0;
        }
    }
}
