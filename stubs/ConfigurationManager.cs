// Stand-in for the update service client library's access to the machine's global settings,
// which are kept in the stand-in data file UpdateService.xml.
namespace Intuit.Spc.Esd.WinClient.Api.Configuration
{
    public static class ConfigurationManager
    {
        public static GlobalSettings GetGlobalSettings()
        {
            return new GlobalSettings();
        }
    }
}
