// Stand-in for the update service client library's install logging modes.
namespace Intuit.Spc.Esd.Core.Specific.Installation
{
    public enum InstallLoggingMode
    {
        Disabled,
        Enabled,
        Debug
    }
}
