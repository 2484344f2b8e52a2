// Stand-in for libTMachInfo, the client of the TMachInfo Windows service (machine data, registry
// access with the service's rights, update download). It does that work itself, from the folder
// named by the setting TMACHINFO_DIR:
//   machine.txt   Key=Value lines: Manufacturer, Model, SerialNumber, SKU, Region, OS, OSSP,
//                 FirstBootDate (optional), UpdateURL (absolute, or relative to the folder)
//   registry.txt  one value a line: key <TAB> name <TAB> sz|dword <TAB> value
//   update.xml    the last downloaded update XML
// Every call answers CMD_INTERNAL_ERROR_SERVICE_NOT_RUNNING when the folder is missing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace libTMachInfo
{
    public class CMachInfo
    {
        public enum ReturnCode
        {
            CMD_SUCCESS,
            CMD_NOT_FOUND,
            CMD_ACCES_DENIED,
            CMD_FAILED_OR_NOT_SET,
            CMD_INTERNAL_ERROR_COMMUNICATE,
            CMD_INTERNAL_ERROR_SERVICE_NOT_RUNNING,
            CMD_INTERNAL_ERROR_NETWORK,
            CMD_INTERNAL_ERROR_DLL_VERIFICATION
        }

        public enum eGetValue { MODEL, SERIAL_NUMBER, SKU, OS, OSSP }

        public const string DirSetting = "TMACHINFO_DIR";
        private const string m_csRunKey = @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string m_csRunValue = "TSS";
        /// <summary>
        /// The switch that starts TSS hidden (TSS.Program.HideSwitch).
        /// </summary>
        private const string m_csHideSwitch = "/hide";

        private string m_sCulture = "";
        private string m_sProxy = "";

        /// <summary>
        /// The service's folder, or null when the service is not there.
        /// </summary>
        public static string ServiceDir
        {
            get
            {
                string sDir = Environment.GetEnvironmentVariable(DirSetting);
                return (!String.IsNullOrEmpty(sDir) && Directory.Exists(sDir)) ? sDir : null;
            }
        }

        public ReturnCode GetManufacturer(ref string sValue) { return GetMachineValue("Manufacturer", ref sValue); }

        public ReturnCode GetRegion(ref string sValue) { return GetMachineValue("Region", ref sValue); }

        public ReturnCode GetValue(ref string sValue, eGetValue nValue)
        {
            string[] asKeys = { "Model", "SerialNumber", "SKU", "OS", "OSSP" };
            return GetMachineValue(asKeys[(int)nValue], ref sValue);
        }

        /// <summary>
        /// A machine with no first boot date answers 2001-01-01, as the service does.
        /// </summary>
        public ReturnCode GetFirstBootDate(ref DateTime dtValue)
        {
            string sDate = null;
            ReturnCode nRc = GetMachineValue("FirstBootDate", ref sDate);
            if (nRc == ReturnCode.CMD_NOT_FOUND)
            {
                dtValue = new DateTime(2001, 01, 01);
                return ReturnCode.CMD_SUCCESS;
            }
            if (nRc == ReturnCode.CMD_SUCCESS)
            {
                dtValue = DateTime.Parse(sDate, CultureInfo.InvariantCulture);
            }
            return nRc;
        }

        public ReturnCode SetCultureInfo(string sCulture)
        {
            m_sCulture = sCulture;
            return (ServiceDir == null) ? ReturnCode.CMD_INTERNAL_ERROR_SERVICE_NOT_RUNNING : ReturnCode.CMD_SUCCESS;
        }

        public ReturnCode SetProxyURI(string sProxy)
        {
            m_sProxy = sProxy;
            return (ServiceDir == null) ? ReturnCode.CMD_INTERNAL_ERROR_SERVICE_NOT_RUNNING : ReturnCode.CMD_SUCCESS;
        }

        /// <summary>
        /// bDownload true fetches the update XML from the machine's UpdateURL (through the proxy when
        /// one is set), keeps it and returns it; false returns the kept copy.
        /// </summary>
        public ReturnCode GetUpdateXML(out string sXml, bool bDownload)
        {
            sXml = "";
            string sDir = ServiceDir;
            if (sDir == null)
                return ReturnCode.CMD_INTERNAL_ERROR_SERVICE_NOT_RUNNING;

            string sKept = Path.Combine(sDir, "update.xml");
            if (!bDownload)
            {
                if (!File.Exists(sKept))
                    return ReturnCode.CMD_NOT_FOUND;
                sXml = File.ReadAllText(sKept);
                return ReturnCode.CMD_SUCCESS;
            }

            string sUrl = null;
            ReturnCode nRc = GetMachineValue("UpdateURL", ref sUrl);
            if (nRc != ReturnCode.CMD_SUCCESS)
                return nRc;

            try
            {
                WebRequest request = WebRequest.Create(new Uri(new Uri(sDir + Path.DirectorySeparatorChar), sUrl));
                if (m_sProxy != "")
                    request.Proxy = new WebProxy(m_sProxy);
                if (m_sCulture != "")
                    request.Headers["Accept-Language"] = m_sCulture;

                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    sXml = reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                sXml = "";
                return ReturnCode.CMD_INTERNAL_ERROR_NETWORK;
            }

            File.WriteAllText(sKept, sXml);
            return ReturnCode.CMD_SUCCESS;
        }

        /// <summary>
        /// Writes or deletes TSS's hidden start under the Run key.
        /// </summary>
        public ReturnCode EnableRunAtStartup(bool bEnable)
        {
            if (!bEnable)
                return DeleteRegistry(m_csRunKey, m_csRunValue);

            string sExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TSS.exe");
            return WriteValue(m_csRunKey, m_csRunValue, "sz", "\"" + sExe + "\" " + m_csHideSwitch);
        }

        public ReturnCode ReadRegistry(out string sValue, string sKey, string sName)
        {
            sValue = "";
            string[] asValue;
            ReturnCode nRc = FindValue(sKey, sName, out asValue);
            if (nRc == ReturnCode.CMD_SUCCESS && asValue[2] != "sz")
                nRc = ReturnCode.CMD_FAILED_OR_NOT_SET;
            if (nRc == ReturnCode.CMD_SUCCESS)
                sValue = asValue[3];
            return nRc;
        }

        public ReturnCode ReadRegistry(ref int nValue, string sKey, string sName)
        {
            string[] asValue;
            ReturnCode nRc = FindValue(sKey, sName, out asValue);
            if (nRc == ReturnCode.CMD_SUCCESS && asValue[2] != "dword")
                nRc = ReturnCode.CMD_FAILED_OR_NOT_SET;
            if (nRc == ReturnCode.CMD_SUCCESS)
                nValue = (int)uint.Parse(asValue[3], CultureInfo.InvariantCulture);
            return nRc;
        }

        public ReturnCode WriteRegistry(string sKey, string sName, string sValue) { return WriteValue(sKey, sName, "sz", sValue); }

        public ReturnCode WriteRegistry(string sKey, string sName, int nValue) { return WriteRegistryDword(sKey, sName, (uint)nValue); }

        public ReturnCode WriteRegistryDword(string sKey, string sName, uint nValue)
        {
            return WriteValue(sKey, sName, "dword", nValue.ToString(CultureInfo.InvariantCulture));
        }

        public ReturnCode DeleteRegistry(string sKey, string sName)
        {
            List<string[]> lstValues;
            int nIndex;
            ReturnCode nRc = LoadRegistry(sKey, sName, out lstValues, out nIndex);
            if (nRc == ReturnCode.CMD_SUCCESS && nIndex < 0)
                nRc = ReturnCode.CMD_NOT_FOUND;
            if (nRc == ReturnCode.CMD_SUCCESS)
            {
                lstValues.RemoveAt(nIndex);
                SaveRegistry(lstValues);
            }
            return nRc;
        }

        private ReturnCode GetMachineValue(string sName, ref string sValue)
        {
            string sDir = ServiceDir;
            if (sDir == null)
                return ReturnCode.CMD_INTERNAL_ERROR_SERVICE_NOT_RUNNING;

            foreach (string sLine in File.ReadAllLines(Path.Combine(sDir, "machine.txt")))
            {
                int nEq = sLine.IndexOf('=');
                if (nEq > 0 && String.Equals(sLine.Substring(0, nEq).Trim(), sName, StringComparison.OrdinalIgnoreCase))
                {
                    sValue = sLine.Substring(nEq + 1).Trim();
                    return ReturnCode.CMD_SUCCESS;
                }
            }
            return ReturnCode.CMD_NOT_FOUND;
        }

        private ReturnCode FindValue(string sKey, string sName, out string[] asValue)
        {
            List<string[]> lstValues;
            int nIndex;
            asValue = null;
            ReturnCode nRc = LoadRegistry(sKey, sName, out lstValues, out nIndex);
            if (nRc == ReturnCode.CMD_SUCCESS && nIndex < 0)
                nRc = ReturnCode.CMD_NOT_FOUND;
            if (nRc == ReturnCode.CMD_SUCCESS)
                asValue = lstValues[nIndex];
            return nRc;
        }

        private ReturnCode WriteValue(string sKey, string sName, string sType, string sValue)
        {
            List<string[]> lstValues;
            int nIndex;
            ReturnCode nRc = LoadRegistry(sKey, sName, out lstValues, out nIndex);
            if (nRc == ReturnCode.CMD_SUCCESS)
            {
                string[] asValue = { NormalizeKey(sKey), sName, sType, sValue };
                if (nIndex < 0)
                    lstValues.Add(asValue);
                else
                    lstValues[nIndex] = asValue;
                SaveRegistry(lstValues);
            }
            return nRc;
        }

        /// <summary>
        /// Reads all values of registry.txt and finds the one asked for (-1 when absent). Keys and
        /// names compare case-insensitively, and HKEY_LOCAL_MACHINE is HKLM.
        /// </summary>
        private static ReturnCode LoadRegistry(string sKey, string sName, out List<string[]> lstValues, out int nIndex)
        {
            lstValues = new List<string[]>();
            nIndex = -1;
            string sDir = ServiceDir;
            if (sDir == null)
                return ReturnCode.CMD_INTERNAL_ERROR_SERVICE_NOT_RUNNING;

            string sFile = Path.Combine(sDir, "registry.txt");
            string[] asLines = File.Exists(sFile) ? File.ReadAllLines(sFile) : new string[0];
            string sWantedKey = NormalizeKey(sKey);
            foreach (string sLine in asLines)
            {
                string[] asValue = sLine.Split('\t');
                if (asValue.Length != 4)
                    continue;
                if (String.Equals(NormalizeKey(asValue[0]), sWantedKey, StringComparison.OrdinalIgnoreCase) &&
                    String.Equals(asValue[1], sName, StringComparison.OrdinalIgnoreCase))
                {
                    nIndex = lstValues.Count;
                }
                lstValues.Add(asValue);
            }
            return ReturnCode.CMD_SUCCESS;
        }

        private static void SaveRegistry(List<string[]> lstValues)
        {
            List<string> lstLines = new List<string>();
            foreach (string[] asValue in lstValues)
                lstLines.Add(String.Join("\t", asValue));
            File.WriteAllLines(Path.Combine(ServiceDir, "registry.txt"), lstLines.ToArray());
        }

        private static string NormalizeKey(string sKey)
        {
            if (sKey.StartsWith("HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase))
                sKey = "HKLM" + sKey.Substring("HKEY_LOCAL_MACHINE".Length);
            return sKey.TrimEnd('\\');
        }
    }
}
