/*
 * Each test drives a role through RoleHost the way the fabric would. A worker test writes a
 * temporary appSettings file, loads the role in its own AppDomain, starts it on a loopback port
 * and reads the single line it answers over TCP. A page test copies the site into a temporary
 * folder, with the test assembly in its bin, so that ASP.NET can create PageRunner in the site's
 * application domain and run one request there. Expected strings copy Describe's format, so
 * changing that format or any default breaks them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace Tests
{
    public class Roles
    {
        /// <summary>
        /// All also gives ImpersonationPassword, but it does not appear here because Describe
        /// leaves it out.
        /// </summary>
        const string AllSettings = "Distributed: True, MaxConcurrentClients: 8, ServicePassword: set, ImpersonationUsername: pdfuser, ImpersonationDomain: corp, ImpersonationLogonMode: Automatic";
        static readonly string[] All = { "Distributed=True", "MaxConcurrentClients=8", "ServicePassword=secret",
            "ImpersonationUsername=pdfuser", "ImpersonationPassword=pw", "ImpersonationDomain=corp", "ImpersonationLogonMode=Automatic" };
        /// <summary>
        /// The expected line for Bad shows Distributed False, MaxConcurrentClients 1,
        /// ServicePassword none and logon mode Interactive for the lowercase "automatic".
        /// ImpersonationDomain is empty because Bad does not give it.
        /// </summary>
        const string BadSettings = "Distributed: False, MaxConcurrentClients: 1, ServicePassword: none, ImpersonationUsername: pdfuser, ImpersonationDomain: , ImpersonationLogonMode: Interactive";
        static readonly string[] Bad = { "Distributed=1", "MaxConcurrentClients=many", "ServicePassword=",
            "ImpersonationUsername=pdfuser", "ImpersonationLogonMode=automatic" };
        /// <summary>
        /// Both the role assembly and the site files are looked up from this folder, two levels
        /// above the test's base directory.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));

        static string Config(string[] settings)
        {
            // Each entry is split at '=', so "ServicePassword=" still gives two parts, and its
            // value is the empty string.
            return "<configuration><appSettings>" + string.Concat(settings.Select(s => s.Split('=')).Select(s =>
                string.Format("<add key=\"{0}\" value=\"{1}\" />", s[0], s[1]))) + "</appSettings></configuration>";
        }

        static RoleHost.RoleHost LoadWorker(params string[] settings)
        {
            // GetTempFileName creates the file, which is then overwritten and used as the role's
            // configuration file.
            string config = Path.GetTempFileName();
            File.WriteAllText(config, Config(settings));
            return RoleHost.RoleHost.Load(Path.Combine(Root, "ObviTra", "bin", "ObviTra.dll"), config);
        }

        static string[] Endpoint(int port)
        {
            return new[] { "ServerEndpoint=127.0.0.1:" + port };
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again so the role
            // can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string Answer(int port)
        {
            // The worker closes the connection after its one line, so ReadLine returns that line.
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            using (StreamReader reader = new StreamReader(client.GetStream()))
            {
                return reader.ReadLine();
            }
        }

        [Fact]
        public void WorkerRoleServesItsSettingsUntilStopped()
        {
            int port = FreePort();
            RoleHost.RoleHost host = LoadWorker(All);
            Assert.True(host.Start(Endpoint(port)));
            Assert.Equal("Public endpoint: 127.0.0.1:" + port + ", " + AllSettings, Answer(port));
            host.Stop();
            // After Stop, nothing listens on the port, so the connection is refused and the
            // TcpClient constructor throws.
            Assert.Throws<SocketException>(() => Answer(port));
        }

        [Theory]
        [InlineData(BadSettings, "bad")]
        [InlineData("Distributed: False, MaxConcurrentClients: 1, ServicePassword: none, ImpersonationUsername: , ImpersonationDomain: , ImpersonationLogonMode: Automatic", "none")]
        public void WorkerRoleAppliesTheSettingRules(string expected, string settings)
        {
            int port = FreePort();
            // "bad" selects Bad; any other value gives an empty configuration, where every setting
            // keeps its default and the logon mode is Automatic.
            RoleHost.RoleHost host = LoadWorker(settings == "bad" ? Bad : new string[0]);
            Assert.True(host.Start(Endpoint(port)));
            Assert.Equal("Public endpoint: 127.0.0.1:" + port + ", " + expected, Answer(port));
            host.Stop();
        }

        [Fact]
        public void WorkerRoleDoesNotStartWhenThePortIsTaken()
        {
            TcpListener taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            try
            {
                // While another listener holds the port, the role's OnStart fails, so Start
                // returns false and no Run thread is started.
                Assert.False(LoadWorker(All).Start(Endpoint(((IPEndPoint)taken.LocalEndpoint).Port)));
            }
            finally
            {
                taken.Stop();
            }
        }

        [Fact]
        public void WorkerRoleStartThrowsWithoutItsEndpoint()
        {
            // With no endpoints, InstanceEndpoints is empty, and the KeyNotFoundException comes
            // back from the role's AppDomain into this one.
            Assert.Throws<KeyNotFoundException>(() => LoadWorker(All).Start(new string[0]));
        }

        // Runs a request inside the ASP.NET application domain of a copy of the site.
        public class PageRunner : MarshalByRefObject
        {
            public string Get()
            {
                StringWriter writer = new StringWriter();
                // The request is for Default.aspx with an empty query string, and the response
                // body goes into writer.
                HttpRuntime.ProcessRequest(new SimpleWorkerRequest("Default.aspx", "", writer));
                return writer.ToString();
            }
        }

        static string GetPage(string[] settings)
        {
            string site = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string bin = Directory.CreateDirectory(Path.Combine(site, "bin")).FullName;
            File.Copy(Path.Combine(Root, "JaltaLix", "Default.aspx"), Path.Combine(site, "Default.aspx"));
            File.Copy(Path.Combine(Root, "JaltaLix", "bin", "JaltaLix.dll"), Path.Combine(bin, "JaltaLix.dll"));
            File.Copy(Path.Combine(Root, "JaltaLix", "bin", "Stubs.dll"), Path.Combine(bin, "Stubs.dll"));
            // The test assembly is copied into bin so the site's application domain can load
            // PageRunner.
            File.Copy(typeof(PageRunner).Assembly.Location, Path.Combine(bin, "Tests.dll"));
            File.WriteAllText(Path.Combine(site, "Web.config"), Config(settings));
            // CreateApplicationHost returns a proxy into the new domain, which is why PageRunner
            // derives from MarshalByRefObject.
            return ((PageRunner)ApplicationHost.CreateApplicationHost(typeof(PageRunner), "/", site)).Get();
        }

        [Fact]
        public void PageHandsTheRequestToTheWebServiceWithItsSettings()
        {
            Assert.Equal("GET /Default.aspx: " + AllSettings + "\n", GetPage(All));
        }

        [Fact]
        public void PageAppliesTheSettingRules()
        {
            Assert.Equal("GET /Default.aspx: " + BadSettings + "\n", GetPage(Bad));
        }

        [Fact]
        public void RoleHostStartsTheWebRole()
        {
            string role = Path.Combine(Root, "JaltaLix", "bin", "JaltaLix.dll");
            // JaltaLix.dll.config next to the assembly serves as configuration; the web role
            // starts without any endpoints.
            RoleHost.RoleHost host = RoleHost.RoleHost.Load(role, role + ".config");
            Assert.True(host.Start(new string[0]));
            host.Stop();
        }
    }
}
