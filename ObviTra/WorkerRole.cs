/*
 * Hosts a server as an Azure worker role by passing the role lifecycle to a WorkerRoleManager.
 * OnStart builds the manager from this instance's "ServerEndpoint" public and private endpoints,
 * copies optional service configuration settings onto it, and then starts it. Run and OnStop
 * forward to that same manager. The field is assigned only in OnStart, so Run and OnStop rely on
 * the platform calling OnStart first.
 */
using System;
using System.Diagnostics;
using System.Net;
using AzureWorkerRoleManager;

using Microsoft.Azure;
using Microsoft.WindowsAzure.ServiceRuntime;

namespace ObviTra
{
    public class WorkerRole : RoleEntryPoint
    {        
        /// <summary>
        /// Null until OnStart creates it; Run and OnStop use this one instance.
        /// </summary>
        private WorkerRoleManager zalreviaWorkerRoleManager;        

        public override void Run()
        {
            Trace.TraceInformation("ObviTra is running");

            // The platform recycles the instance once Run returns, so this call decides how long
            // the role stays up.
            zalreviaWorkerRoleManager.Run();                    
        }

        public override bool OnStart()
        {
            Trace.TraceInformation("ZalreviaPdf Server Worker Role is starting");           

            // enable TLS1.2 in case it is not enabled by default
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // set number of concurent connections 
            ServicePointManager.DefaultConnectionLimit = 4096;

            // get endpoint configuration from the role environment
            string endpointName = "ServerEndpoint";
            RoleInstance roleInstance = RoleEnvironment.CurrentRoleInstance;
            // If the role declares no endpoint named "ServerEndpoint", this indexer throws and
            // OnStart fails before the manager exists.
            var publicEndpoint = roleInstance.InstanceEndpoints[endpointName].PublicIPEndpoint;
            var privateEndpoint = roleInstance.InstanceEndpoints[endpointName].IPEndpoint;
            zalreviaWorkerRoleManager = new WorkerRoleManager(publicEndpoint, privateEndpoint);
            
            // get distributed mode from role environment
            string distributedValue = CloudConfigurationManager.GetSetting("Distributed");
            // A missing setting leaves the manager's own default in place; only a present value is
            // parsed.
            if(distributedValue != null)
            {
                try
                {
                    // bool.Parse accepts "true" or "false" in any case, and anything else, such as
                    // "yes", throws.
                    zalreviaWorkerRoleManager.Distributed = bool.Parse(distributedValue);
                }
                catch (Exception ex)
                {
                    // An unparsable value falls back to non-distributed mode instead of failing
                    // startup.
                    zalreviaWorkerRoleManager.Distributed = false;
                    Trace.TraceInformation(string.Format("Could not initialize the distributed mode: {0}", ex.Message));
                }
            }


            // get maximum concurrent clients from role environment config
            string maxConcurrentClientsValue = CloudConfigurationManager.GetSetting("MaxConcurrentClients");
            int maxConcurrentClients;
            // A non-numeric value is ignored without logging, so "abc" keeps the default while
            // "250" sets 250.
            if(maxConcurrentClientsValue != null && int.TryParse(maxConcurrentClientsValue, out maxConcurrentClients))
            {
                zalreviaWorkerRoleManager.MaxConcurrentClients = maxConcurrentClients;                
            }
            

            // get service password from role environment config
            string servicePassword = CloudConfigurationManager.GetSetting("ServicePassword");
            // An empty string is treated the same as an absent setting.
            if(servicePassword != null && servicePassword.Length > 0)
            {
                zalreviaWorkerRoleManager.ServicePassword = servicePassword;                               
            }


            // configure impersonation from role environment config
            string impersonationUsername = CloudConfigurationManager.GetSetting("ImpersonationUsername");
            // The password, domain and logon mode are read only when a username is configured.
            if(impersonationUsername != null && impersonationUsername.Length > 0)
            {
                zalreviaWorkerRoleManager.ImpersonationUsername = impersonationUsername;

                string impersonationPassword = CloudConfigurationManager.GetSetting("ImpersonationPassword");
                if(impersonationPassword == null)
                {
                    // An absent password is passed on as an empty string rather than null.
                    impersonationPassword = string.Empty;
                }
                zalreviaWorkerRoleManager.ImpersonationPassword = impersonationPassword;

                string impersonationDomain = CloudConfigurationManager.GetSetting("ImpersonationDomain");
                if(impersonationDomain == null)
                {
                    impersonationDomain = string.Empty;
                }
                zalreviaWorkerRoleManager.ImpersonationDomain = impersonationDomain;

                string impersonationLogonMode = CloudConfigurationManager.GetSetting("ImpersonationLogonMode");
                // The comparison is exact and case-sensitive, so "automatic" selects Interactive.
                if(impersonationLogonMode != null && impersonationLogonMode == "Automatic")
                {
                    zalreviaWorkerRoleManager.ImpersonationLogonMode = ImpersonationLogonType.Automatic;
                }
                else
                {
                    // Interactive is the default impersonation logon mode
                    zalreviaWorkerRoleManager.ImpersonationLogonMode = ImpersonationLogonType.Interactive;
                }
            }

            
            // Start the worker role server
            bool zalreviaPdfServerStartResult = zalreviaWorkerRoleManager.OnStart();
            // Returning false here skips base.OnStart, and the platform then stops the instance
            // instead of calling Run.
            if (!zalreviaPdfServerStartResult)
            {
                Trace.TraceInformation("ZalreviaPdf Server Worker Role could not start");
                return false;
            }

            bool retVal = base.OnStart();

            Trace.TraceInformation("ZalreviaPdf Server Worker Role has been started");

            return retVal;
        }

        public override void OnStop()
        {
            Trace.TraceInformation("ZalreviaPdf Server Worker Role is stopping");

            // The manager is stopped before the base class finishes the role shutdown.
            zalreviaWorkerRoleManager.OnStop();

            base.OnStop();

            Trace.TraceInformation("ZalreviaPdf Server Worker Role has stopped");
        }        
    }
}
