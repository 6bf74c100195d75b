// Stand-in for the cloud fabric's role runtime (Microsoft.WindowsAzure.ServiceRuntime): the
// fabric is a host and is not rebuilt; stubs/RoleHost plays its part.
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public abstract class RoleEntryPoint
    {
        public virtual bool OnStart()
        {
            return true;
        }

        // As on the fabric, a role that does not override Run stays up until it is stopped.
        public virtual void Run()
        {
            Thread.Sleep(Timeout.Infinite);
        }

        public virtual void OnStop()
        {
        }
    }

    public static class RoleEnvironment
    {
        // Filled by the role host before it calls OnStart.
        public static RoleInstance CurrentRoleInstance { get; set; }
    }

    public class RoleInstance
    {
        // Indexing a name that is not there throws KeyNotFoundException.
        public IDictionary<string, RoleInstanceEndpoint> InstanceEndpoints { get; } = new Dictionary<string, RoleInstanceEndpoint>();
    }

    public class RoleInstanceEndpoint
    {
        public IPEndPoint IPEndpoint { get; set; }

        public IPEndPoint PublicIPEndpoint { get; set; }
    }
}
