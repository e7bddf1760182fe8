/*
 * Starts, stops and queries the Windows service named WatermarkService on the local machine
 * through ServiceController. Start and stop wait until the service reaches the requested state or
 * a minute passes, and every failure reaches the caller. The status query reports Stopped whenever
 * the service cannot be queried.
 */
using System;
using System.ServiceProcess;

namespace WatermarkHelper
{
    public class ServiceManager
    {
        #region Properties
        private string WatermarkServiceName = "WatermarkService";
        #endregion

      
        #region Methods
        /// <summary>
        /// Start throws InvalidOperationException when the service is missing or already running.
        /// WaitForStatus throws a timeout exception once the one-minute limit passes.
        /// </summary>
        public void StartService()
        {
            using (ServiceController service =  new ServiceController(WatermarkServiceName))
            {
                try
                {
                    service.MachineName = "localhost";
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0,1,0));
                }
                catch (Exception)
                {
                    // The caller must learn that the service did not start.
                    throw;
                }
            }
        }

        /// <summary>
        /// A missing service or denied access is reported as Stopped, so callers cannot tell it
        /// apart from a service that is really stopped.
        /// </summary>
        public ServiceControllerStatus GetServiceStatus()
        {
            try
            {
                using (ServiceController service =  new ServiceController(WatermarkServiceName))
                {
                    return service.Status;
                }
            }
            catch (Exception)
            {
            }
            return ServiceControllerStatus.Stopped;
        }

        public void StopService()
        {
            using (ServiceController service = new ServiceController(WatermarkServiceName))
            {
                try
                {
                    service.MachineName = "localhost";
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 1, 0));
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }


        #endregion
    } // end of class ServiceManager
}// end of namespace WatermarkHelper
