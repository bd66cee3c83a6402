// Stand-in for the update service client library's global settings. Each getter reads the
// GlobalSettings element of the stand-in data file, and each setter stores its value there at once.
using System;
using System.Xml;
using Intuit.Spc.Esd.Client.DataAccess.Portable;
using Intuit.Spc.Esd.Core.Specific.Installation;
using UpdateServiceStubs;

namespace Intuit.Spc.Esd.WinClient.Api.Configuration
{
    public class GlobalSettings
    {
        public bool PermitDiagnosticDataUpload
        {
            get { return XmlConvert.ToBoolean(UpdateServiceData.Read("GlobalSettings", "PermitDiagnosticDataUpload")); }
            set { UpdateServiceData.Write(XmlConvert.ToString(value), "GlobalSettings", "PermitDiagnosticDataUpload"); }
        }

        /// <summary>
        /// Null, stored as no element, means no override: the application setting is used.
        /// </summary>
        public InstallLoggingMode? InstallLoggingMode
        {
            get
            {
                String mode = UpdateServiceData.Read("GlobalSettings", "InstallLoggingMode");
                return mode == null ? (InstallLoggingMode?)null : (InstallLoggingMode)Enum.Parse(typeof(InstallLoggingMode), mode);
            }
            set { UpdateServiceData.Write(value?.ToString(), "GlobalSettings", "InstallLoggingMode"); }
        }

        /// <summary>
        /// Null, stored as no element, means no override: the application setting is used.
        /// </summary>
        public ServerLoggingMode? ServerLoggingMode
        {
            get
            {
                String mode = UpdateServiceData.Read("GlobalSettings", "ServerLoggingMode");
                return mode == null ? (ServerLoggingMode?)null : (ServerLoggingMode)Enum.Parse(typeof(ServerLoggingMode), mode);
            }
            set { UpdateServiceData.Write(value?.ToString(), "GlobalSettings", "ServerLoggingMode"); }
        }

        public SharedDownloadsSettings SharedDownloads
        {
            get { return new SharedDownloadsSettings(); }
        }
    }
}
