// Stand-in for the update service client library's shared download settings. Each getter reads
// the GlobalSettings/SharedDownloads element of the stand-in data file, and each setter stores its
// value there at once.
using System;
using System.Net;
using UpdateServiceStubs;

namespace Intuit.Spc.Esd.WinClient.Api.Configuration
{
    public class SharedDownloadsSettings
    {
        public int ServerUdpPort
        {
            get { return Int32.Parse(UpdateServiceData.Read("GlobalSettings", "SharedDownloads", "ServerUdpPort")); }
            set { UpdateServiceData.Write(value.ToString(), "GlobalSettings", "SharedDownloads", "ServerUdpPort"); }
        }

        public IPAddress UdpGroupAddress
        {
            get { return IPAddress.Parse(UpdateServiceData.Read("GlobalSettings", "SharedDownloads", "UdpGroupAddress")); }
            set { UpdateServiceData.Write(value.ToString(), "GlobalSettings", "SharedDownloads", "UdpGroupAddress"); }
        }

        public int TimeToLive
        {
            get { return Int32.Parse(UpdateServiceData.Read("GlobalSettings", "SharedDownloads", "TimeToLive")); }
            set { UpdateServiceData.Write(value.ToString(), "GlobalSettings", "SharedDownloads", "TimeToLive"); }
        }
    }
}
