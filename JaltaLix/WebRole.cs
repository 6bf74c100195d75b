/*
 * Azure web role entry point whose startup only defers to the base RoleEntryPoint behavior.
 */
using System.Web;
using Microsoft.WindowsAzure.ServiceRuntime;
using Microsoft.Azure;

namespace JaltaLix
{
    public class WebRole : RoleEntryPoint
    {
        public override bool OnStart()
        {
            return base.OnStart();
        }
    }
}
