// Stand-in for the update service's shared downloads proxy: the service answers while the stand-in
// data file's Status is Running, and reports the peers that the file lists for an application.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UpdateServiceStubs;

namespace Intuit.Spc.Esd.Client.BusinessLogic.Specific.SharedDownloads
{
    public class CachedFileClientServiceProxy
    {
        public bool Available
        {
            get { return UpdateServiceData.Read("Status") == "Running"; }
        }

        /// <summary>
        /// Each peer as "machine:version", or "machine" where the service has no version of it.
        /// </summary>
        public List<String> DiscoverPeers(String applicationId)
        {
            List<String> peers = new List<String>();
            XElement application = UpdateServiceData.Application(applicationId);
            if (application != null)
            {
                foreach (XElement peer in application.Elements("Peer"))
                {
                    peers.Add(peer.Value);
                }
            }
            return peers;
        }
    }
}
