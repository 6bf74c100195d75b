// Stand-in for the cloud fabric's role host program, and the start of both roles:
//   mono stubs/RoleHost/bin/RoleHost.exe <role assembly> [Name=address:port ...]
// It runs the role in an AppDomain of its own with <role assembly>.config as its configuration,
// as the fabric runs a role with its app.config, calls OnStart, runs Run until a line (or the end)
// on standard input, then calls OnStop.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Microsoft.WindowsAzure.ServiceRuntime;

namespace RoleHost
{
    public class RoleHost : MarshalByRefObject
    {
        private readonly RoleEntryPoint role;

        public RoleHost(string rolePath)
        {
            Type roleType = Assembly.LoadFrom(rolePath).GetTypes().Single(t => t.IsSubclassOf(typeof(RoleEntryPoint)) && !t.IsAbstract);
            role = (RoleEntryPoint)Activator.CreateInstance(roleType);
        }

        public static int Main(string[] args)
        {
            RoleHost host = Load(args[0], args[0] + ".config");
            if (!host.Start(args.Skip(1).ToArray()))
            {
                return 1;
            }
            Console.ReadLine();
            host.Stop();
            return 0;
        }

        // Creates the role in a new AppDomain whose base is the role assembly's folder.
        public static RoleHost Load(string rolePath, string configFile)
        {
            rolePath = Path.GetFullPath(rolePath);
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(rolePath),
                ConfigurationFile = Path.GetFullPath(configFile)
            };
            AppDomain domain = AppDomain.CreateDomain(Path.GetFileName(rolePath), null, setup);
            return (RoleHost)domain.CreateInstanceFromAndUnwrap(typeof(RoleHost).Assembly.Location, typeof(RoleHost).FullName,
                false, BindingFlags.Default, null, new object[] { rolePath }, null, null);
        }

        // Each endpoint is Name=address:port; the role sees it as both its private and public address.
        public bool Start(string[] endpoints)
        {
            RoleInstance instance = new RoleInstance();
            foreach (string endpoint in endpoints)
            {
                string[] parts = endpoint.Split('=', ':');
                IPEndPoint address = new IPEndPoint(IPAddress.Parse(parts[1]), int.Parse(parts[2]));
                instance.InstanceEndpoints[parts[0]] = new RoleInstanceEndpoint { IPEndpoint = address, PublicIPEndpoint = address };
            }
            RoleEnvironment.CurrentRoleInstance = instance;
            if (!role.OnStart())
            {
                return false;
            }
            new Thread(role.Run) { IsBackground = true }.Start();
            return true;
        }

        public void Stop()
        {
            role.OnStop();
        }
    }
}
