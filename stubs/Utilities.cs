// Stand-in for the update service client library's utilities: whether a registered application
// allows LAN communication, as the stand-in data file says.
using System;
using System.Xml.Linq;
using UpdateServiceStubs;

namespace Intuit.Spc.Esd.WinClient.Api
{
    public static class Utilities
    {
        /// <summary>
        /// False for an application that is not registered.
        /// </summary>
        public static bool IsClientLanCommunicationAllowed(String applicationId)
        {
            XElement application = UpdateServiceData.Application(applicationId);
            return application != null && (bool?)application.Attribute("LanCommunicationAllowed") == true;
        }
    }
}
