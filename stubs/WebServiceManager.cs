// Stand-in for the converter's web service (HtmlToPdfWebServiceManager), not rebuilt: it converts
// nothing, and answers each request with one line that tells the request and the settings.
using System.Web;
using AzureWorkerRoleManager;

namespace HtmlToPdfWebServiceManager
{
    public enum ImpersonationLogonMode { Automatic, Interactive }

    public class WebServiceManager : ConverterSettings<ImpersonationLogonMode>
    {
        public WebServiceManager()
            : base(ImpersonationLogonMode.Automatic)
        {
        }

        public void HandleRequest(HttpRequest request, HttpResponse response)
        {
            response.Write(string.Format("{0} {1}: {2}\n", request.HttpMethod, request.Path, Describe()));
            // The service's answer is the whole response; the page renders nothing after it.
            response.Flush();
            response.SuppressContent = true;
        }
    }
}
