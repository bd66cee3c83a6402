// Stand-in for the update service client library's registered applications, read from the
// Applications element of the stand-in data file.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UpdateServiceStubs;

namespace Intuit.Spc.Esd.WinClient.Api
{
    public class ApplicationDescriptor
    {
        public String ApplicationId { get; private set; }

        public String DisplayName { get; private set; }

        public static List<ApplicationDescriptor> GetAllRegisteredApplications()
        {
            List<ApplicationDescriptor> applications = new List<ApplicationDescriptor>();
            foreach (XElement application in UpdateServiceData.Applications())
            {
                applications.Add(new ApplicationDescriptor
                {
                    ApplicationId = (String)application.Attribute("Id"),
                    DisplayName = (String)application.Attribute("DisplayName")
                });
            }
            return applications;
        }
    }
}
