// Stand-in for TSensLib, the System Event Notification Service wrapper: hands on to the framework.
using System.Net.NetworkInformation;

namespace TSensLib
{
    public static class Sens
    {
        public static bool NetworkIsConnected
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }
    }
}
