// Replacement for the cloud configuration manager (Microsoft.Azure.CloudConfigurationManager),
// which is not served here. Off the cloud it reads the application's appSettings, as this does.
using System.Configuration;

namespace Microsoft.Azure
{
    public static class CloudConfigurationManager
    {
        // Null for a missing key.
        public static string GetSetting(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }
    }
}
