// Stand-in for the HTML-to-PDF converter server (AzureWorkerRoleManager), a renderer and server
// that is not rebuilt: it converts nothing. It listens on the role's private endpoint and answers
// each client with one line that tells the settings it was given.
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AzureWorkerRoleManager
{
    public enum ImpersonationLogonType { Interactive, Automatic }

    public class WorkerRoleManager : ConverterSettings<ImpersonationLogonType>
    {
        private readonly IPEndPoint publicEndpoint;
        private readonly TcpListener listener;
        private volatile bool stopped;

        public WorkerRoleManager(IPEndPoint publicEndpoint, IPEndPoint privateEndpoint)
            : base(ImpersonationLogonType.Automatic)
        {
            this.publicEndpoint = publicEndpoint;
            listener = new TcpListener(privateEndpoint);
        }

        // False when the private endpoint can't be listened on, e.g. its port is taken.
        public bool OnStart()
        {
            try
            {
                listener.Start();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Run()
        {
            while (!stopped)
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (StreamWriter writer = new StreamWriter(client.GetStream()))
                    {
                        writer.WriteLine("Public endpoint: {0}, {1}", publicEndpoint, Describe());
                    }
                }
                catch (SocketException) when (stopped)
                {
                }
                catch (IOException)
                {
                }
            }
        }

        public void OnStop()
        {
            stopped = true;
            listener.Stop();
        }
    }

    // The settings that both converter stand-ins take, with the defaults that their callers give.
    public abstract class ConverterSettings<TLogonMode>
    {
        protected ConverterSettings(TLogonMode automatic)
        {
            ImpersonationLogonMode = automatic;
        }

        public bool Distributed { get; set; } = false;
        public int MaxConcurrentClients { get; set; } = 1;
        public string ServicePassword { get; set; } = null;
        public string ImpersonationUsername { get; set; } = string.Empty;
        public string ImpersonationPassword { get; set; } = string.Empty;
        public string ImpersonationDomain { get; set; } = string.Empty;
        public TLogonMode ImpersonationLogonMode { get; set; }

        // The password itself is never shown, only whether one is set.
        protected string Describe()
        {
            return string.Format("Distributed: {0}, MaxConcurrentClients: {1}, ServicePassword: {2}, ImpersonationUsername: {3}, ImpersonationDomain: {4}, ImpersonationLogonMode: {5}",
                Distributed, MaxConcurrentClients, ServicePassword == null ? "none" : "set", ImpersonationUsername, ImpersonationDomain, ImpersonationLogonMode);
        }
    }
}
