namespace Dratanor.ConnectionManager.Core.Utils;

/// <summary>
/// The program's command-line options as CommandLineArguments declares them; each is named after the property of
/// CommandLineArguments.CommandLine that it fills (System.CommandLine binds an option to the property of its name).
/// </summary>
public static class LaunchParameters
{
    public const string IS_APP_IN_LOCKED_MODE = "--locked";
    public const string SECRET_SERVER_URL = "--ssUrl";
    public const string SECRET_SERVER_NAME = "--ssName";
    public const string SECRET_SERVER_AUTH_TYPE = "--ssAuth";
    public const string SECRET_SERVER_AUTO_CLOSE_BROWSER_LOGIN = "--ssautoclosebrowserlogin";
    public const string CHANGE_LOCAL_STORAGE_PATH = "--lspath";
    public const string DISABLE_LOCAL_VAULT = "--disablelocalvault";
    public const string LOGO = "--logo";
    public const string LOGO_COLLAPSED = "--logocollapsed";
    public const string LOCALE = "--locale";
    public const string AUTO_REAUTHENTICATE = "--reauthenticate";
}
