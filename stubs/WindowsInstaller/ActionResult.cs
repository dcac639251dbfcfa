// Stand-in for Windows Installer's action result, which exists only inside msiexec on Windows.
namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        Failure,
    }
}
