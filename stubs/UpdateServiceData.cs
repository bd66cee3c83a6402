// Stand-in helper: reads and writes UpdateService.xml beside the program, the one plain data file
// that describes the update service on this machine to every stand-in in stubs/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UpdateServiceStubs
{
    internal static class UpdateServiceData
    {
        private static String FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateService.xml"); }
        }

        /// <summary>
        /// Returns the value of the element at the path of names below the root, or null where the
        /// file has none.
        /// </summary>
        internal static String Read(params String[] path)
        {
            XElement element = XDocument.Load(FilePath).Root;
            foreach (String name in path)
            {
                element = element?.Element(name);
            }
            return element?.Value;
        }

        /// <summary>
        /// Stores the value at the path of names below the root, adding the elements it lacks. Null
        /// removes the element.
        /// </summary>
        internal static void Write(String value, params String[] path)
        {
            XDocument document = XDocument.Load(FilePath);
            XElement element = document.Root;
            foreach (String name in path)
            {
                if (element.Element(name) == null)
                {
                    element.Add(new XElement(name));
                }
                element = element.Element(name);
            }
            if (value == null)
            {
                element.Remove();
            }
            else
            {
                element.Value = value;
            }
            document.Save(FilePath);
        }

        /// <summary>
        /// The registered applications, each an Application element with the attributes Id,
        /// DisplayName and LanCommunicationAllowed and a Peer element for each peer.
        /// </summary>
        internal static List<XElement> Applications()
        {
            XElement applications = XDocument.Load(FilePath).Root.Element("Applications");
            return applications == null ? new List<XElement>() : applications.Elements("Application").ToList();
        }

        internal static XElement Application(String applicationId)
        {
            return Applications().FirstOrDefault(application => (String)application.Attribute("Id") == applicationId);
        }
    }
}
