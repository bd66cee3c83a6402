// Stand-in for the Windows service manager, which these machines lack. It controls the one update
// service that the stand-in data file describes: its Status element, and the StartTime element that
// Start records.
using System;
using System.ComponentModel;
using System.Threading;
using UpdateServiceStubs;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped,
        Running
    }

    public class ServiceController : Component
    {
        public ServiceController(String name)
        {
        }

        public ServiceControllerStatus Status
        {
            get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), UpdateServiceData.Read("Status")); }
        }

        public void Stop()
        {
            UpdateServiceData.Write(ServiceControllerStatus.Stopped.ToString(), "Status");
        }

        public void Start()
        {
            UpdateServiceData.Write(ServiceControllerStatus.Running.ToString(), "Status");
            UpdateServiceData.Write(DateTime.Now.ToString("o"), "StartTime");
        }

        /// <summary>
        /// Returns once the service has the status; throws a TimeoutException when the time is up.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime deadline = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now >= deadline)
                {
                    throw new TimeoutException("The service did not reach the status " + desiredStatus + " in time.");
                }
                Thread.Sleep(100);
            }
        }
    }
}
