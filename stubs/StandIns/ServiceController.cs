// Stand-in for the service manager (System.ServiceProcess.ServiceController), which Mono does not
// implement on Linux. It knows one service, the TMachInfo stand-in: Running while its folder
// (CMachInfo.ServiceDir) exists, not found otherwise.
using System;
using libTMachInfo;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending,
        StopPending,
        Running,
        ContinuePending,
        PausePending,
        Paused
    }

    public class ServiceController
    {
        private const string m_csTMachInfo = "TMachInfo";
        private readonly string m_sServiceName;

        public ServiceController(string sServiceName)
        {
            m_sServiceName = sServiceName;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!String.Equals(m_sServiceName, m_csTMachInfo, StringComparison.OrdinalIgnoreCase) || CMachInfo.ServiceDir == null)
                    throw new InvalidOperationException("Service " + m_sServiceName + " was not found on computer '.'.");
                return ServiceControllerStatus.Running;
            }
        }

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException("Cannot start service " + m_sServiceName + ": it is running.");
        }

        /// <summary>
        /// Unlike the framework class, which polls until the status matches or the timeout expires,
        /// this stub ignores tsTimeout and compares the status once.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus nDesiredStatus, TimeSpan tsTimeout)
        {
            if (Status != nDesiredStatus)
                throw new TimeoutException("Time out has expired and the operation has not been completed.");
        }
    }
}
