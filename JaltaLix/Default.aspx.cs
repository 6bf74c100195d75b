using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using HtmlToPdfWebServiceManager;
using System.Security.Principal;

namespace JaltaLix
{
    public partial class Default : System.Web.UI.Page
    {
        /// <summary>
        /// Runs on every request, so all settings below are read from the cloud configuration and
        /// applied before each HandleRequest call.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            WebServiceManager webServiceManager = new WebServiceManager();

            //BEGIN HTML to PDF web service settings

            // The DistributedProcessing should be set to true when you intend to run 
            // the HTML to PDF web service with distributed processing engines on many machines
            // This value can be changed only when the ProcessingEngines enumerator is empty, see ProcessingEngines
            // Default value is false.
            // You must manually restart ASP.NET worker process (w3wp.exe) after you change this property (you can perform IIS reset)
            string distributedSetting = Microsoft.Azure.CloudConfigurationManager.GetSetting("Distributed");
            // A missing setting leaves Distributed at the manager's own default rather than
            // forcing false.
            if (distributedSetting != null)
            {
                try
                {
                    // bool.Parse accepts only "True" or "False" in any case, with surrounding
                    // whitespace; any other text throws and is treated as false.
                    webServiceManager.Distributed = bool.Parse(distributedSetting);
                }
                catch
                {
                    webServiceManager.Distributed = false;
                }
            }


            // The maximum number of processing engines used by web service
            // This value can be changed preserving existing processing engines, see ProcessingEngines
            // If the current number of engines is greatest than new number of Max concurrent clients,
            // the last engines will be destroyed.
            // Default value is 1
            // You must manually restart ASP.NET worker process (w3wp.exe) after you change this property (you can perform IIS reset)
            string maxConcurrentClientsValue = Microsoft.Azure.CloudConfigurationManager.GetSetting("MaxConcurrentClients");
            int maxConcurrentClients;
            // A missing or non-numeric value leaves MaxConcurrentClients unchanged; zero and
            // negative numbers still parse and are passed on as they are.
            if (maxConcurrentClientsValue != null && int.TryParse(maxConcurrentClientsValue, out maxConcurrentClients))
            {
                webServiceManager.MaxConcurrentClients = maxConcurrentClients;
            }


			// Password used by client to authenticate with HTML to PDF web service.
			// If the client does not provide the correct password, the conversion
			// will result in exception.
			// Default value is null meaning that client does not need to provide any authentication password.
			// You must restart IIS/web site after you change this property (you can perform IIS reset)
			string servicePassword = Microsoft.Azure.CloudConfigurationManager.GetSetting("ServicePassword");
			// An empty setting is treated like a missing one, so no password is set and clients
			// need none.
			if (servicePassword != null && servicePassword.Length > 0)
			{
				webServiceManager.ServicePassword = servicePassword;
			}


            // The user name to be used for impersonation when the
            // client connects to the HTML to PDF web service.
            // The user name should be specified without the domain in this property.
            // Default value is an empty string meaning that no impersonation is performed.
            // You must restart IIS/web site after you change this property (you can perform IIS reset)
            string impersonationUsername = Microsoft.Azure.CloudConfigurationManager.GetSetting("ImpersonationUsername");
            // The password, domain and logon mode are only applied when a user name is given;
            // otherwise none of them are touched.
            if (impersonationUsername != null && impersonationUsername.Length > 0)
            {

                webServiceManager.ImpersonationUsername = impersonationUsername;


                // The password of the user to be used for impersonation when the
                // client connects to the HTML to PDF web service.
                // Default value is an empty string.
                // You must restart IIS/web site after you change this property (you can perform IIS reset)
                string impersonationPassword = Microsoft.Azure.CloudConfigurationManager.GetSetting("ImpersonationPassword");
                // A missing password becomes an empty string so the property is never set to null.
                if (impersonationPassword == null)
                {
                    impersonationPassword = string.Empty;
                }
                webServiceManager.ImpersonationPassword = impersonationPassword;



                // The domain of the user to be used for impersonation when the
                // client connects to the HTML to PDF web service.
                // Default value is an empty string mening that the local machine name is used as domain for impersonation.
                // You must restart IIS/web site after you change this property (you can perform IIS reset)
                string impersonationDomain = Microsoft.Azure.CloudConfigurationManager.GetSetting("ImpersonationDomain");
                // A missing domain becomes an empty string, which per the note above means the
                // local machine name is used.
                if (impersonationDomain == null)
                {
                    impersonationDomain = string.Empty;
                }
                webServiceManager.ImpersonationDomain = impersonationDomain;


                // The login type to use for impersonation when the client
                // connects to the HTML to PDF web service.
                // Default value is HtmlToPdfWebServiceManager.ImpersonationLogonMode.Automatic
                // You must restart IIS/web site after you change this property (you can perform IIS reset)
                string impersonationLogonMode = Microsoft.Azure.CloudConfigurationManager.GetSetting("ImpersonationLogonMode");
                // Only the exact, case-sensitive text "Automatic" selects Automatic; any other
                // value, including a missing one, selects Interactive.
                if (impersonationLogonMode != null && impersonationLogonMode == "Automatic")
                {
                    webServiceManager.ImpersonationLogonMode = HtmlToPdfWebServiceManager.ImpersonationLogonMode.Automatic;
                }
                else
                {
                    webServiceManager.ImpersonationLogonMode = HtmlToPdfWebServiceManager.ImpersonationLogonMode.Interactive;
                }

            }

            // HTML to PDF web service settings END

            try
            {
                // handle the web service request
                webServiceManager.HandleRequest(Request, Response);
            }
            catch
            {
                // a failed request is passed on to ASP.NET, which logs it and answers with an error
                throw;
            }

        }
    }
}
