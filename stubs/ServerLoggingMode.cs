// Stand-in for the update service client library's server logging modes.
namespace Intuit.Spc.Esd.Client.DataAccess.Portable
{
    public enum ServerLoggingMode
    {
        Disabled,
        Enabled,
        Debug
    }
}
