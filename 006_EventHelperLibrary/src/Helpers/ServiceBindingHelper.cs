/*
 * Builds the WCF bindings and holds the endpoint address used to reach the event service.
 * GetBasicHttpBinding is what EventSystem passes, together with EventSystemServiceEndPointAddress,
 * each time it creates an EventSystemServiceClient. Each call returns a new binding object, so
 * changing one does not affect the others.
 */
using System;
using System.Configuration;
using System.ServiceModel;

namespace EventHelperLibrary.Helpers
{
    public static class ServiceBindingHelper
    {
        public static BasicHttpBinding GetBasicHttpBinding()
        {
            // Receive timeout is unbounded and the message size, buffer pool and reader quotas are
            // raised to int.MaxValue, so large event batches are not rejected on size. Sends may
            // take up to one hour before timing out.
            return new BasicHttpBinding
            {
                Name = "basicHttpBinding_Big",
                
                // Timeouts.
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.FromHours(1),
                CloseTimeout = TimeSpan.FromMinutes(5),
                OpenTimeout = TimeSpan.FromMinutes(1),
                
                // General value max.
                MaxBufferPoolSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                
                ReaderQuotas =
                {
                    MaxDepth = int.MaxValue,
                    MaxStringContentLength = int.MaxValue,
                    MaxArrayLength = int.MaxValue,
                    MaxBytesPerRead = int.MaxValue,
                    MaxNameTableCharCount = int.MaxValue
                }
            };
        }

        public static WSHttpBinding GetWSHttpBinding()
        {
            // Same limits and timeouts as the basic binding, with WS security mode set to None so
            // that no message or transport security is applied.
            return new WSHttpBinding
            {
                Name = "wsHttpBinding_Big",
                
                // Timeouts.
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.FromHours(1),
                CloseTimeout = TimeSpan.FromMinutes(5),
                OpenTimeout = TimeSpan.FromMinutes(1),

                // General value max.
                MaxBufferPoolSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,

                ReaderQuotas =
                {
                    MaxDepth = int.MaxValue,
                    MaxStringContentLength = int.MaxValue,
                    MaxArrayLength = int.MaxValue,
                    MaxBytesPerRead = int.MaxValue,
                    MaxNameTableCharCount = int.MaxValue
                },

                Security =
                {
                    Mode = SecurityMode.None
                }
            };
        }

        /// <summary>
        /// This is a public static that can be changed. Reassigning it redirects every client
        /// created afterwards. It starts from the EventSystemServiceEndPoint application setting,
        /// which defaults to this machine.
        /// </summary>
        public static EndpointAddress EventSystemServiceEndPointAddress = new EndpointAddress(ConfigurationManager.AppSettings["EventSystemServiceEndPoint"] ?? "http://localhost/EventSystemService.svc");
    }
}
