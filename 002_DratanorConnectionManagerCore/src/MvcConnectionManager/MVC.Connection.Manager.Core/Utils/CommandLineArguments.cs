/*
 * Parses the process's launch arguments once, at construction, into settable properties the rest
 * of the app can read. The constructor registers an option for each launch parameter, binds the
 * parse result onto the internal CommandLine model, and invokes the parser synchronously, so Run
 * copies the model's values into the properties before the constructor returns. All parser output
 * goes to a console whose writers discard text, so bad or unknown arguments print nothing. Any
 * property Run does not set stays at its default of false or null.
 */
using System.CommandLine;
using System.CommandLine.Invocation;
using System.CommandLine.IO;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Core.Utils;

public sealed class CommandLineArguments
{
    #region Private Fields

    private bool _isAppInLockedMode;
    private string? _secretServerUrl;
    private string? _secretServerName;
    private SecretServerAuthType? _secretServerAuthType;
    private bool _secretServerAutoCloseBrowserLogin;
    private string? _changeLocalStoragePath;
    private bool _disableLocalVault;
    private string? _logo;
    private string? _logoCollapsed;
    private string? _locale;
    private string? _autoReauthenticate;

    #endregion

    #region Public Properties

    public bool IsAppInLockedMode
    {
        get => _isAppInLockedMode;
        set => _isAppInLockedMode = value;
    }

    public string? SecretServerUrl
    {
        get => _secretServerUrl;
        set => _secretServerUrl = value;
    }

    public string? SecretServerName
    {
        get => _secretServerName;
        set => _secretServerName = value;
    }

    public SecretServerAuthType? SecretServerAuthType
    {
        get => _secretServerAuthType;
        set => _secretServerAuthType = value;
    }

    public bool SecertServerAutoCloseBrowserLogin
    {
        get => _secretServerAutoCloseBrowserLogin;
        set => _secretServerAutoCloseBrowserLogin = value;
    }

    public string? ChangeLocalStoragePath
    {
        get => _changeLocalStoragePath;
        set => _changeLocalStoragePath = value;
    }

    public bool DisableLocalVault
    {
        get => _disableLocalVault;
        set => _disableLocalVault = value;
    }

    public string? Logo
    {
        get => _logo;
        set => _logo = value;
    }

    public string? LogoCollapsed
    {
        get => _logoCollapsed;
        set => _logoCollapsed = value;
    }

    public string? Locale
    {
        get => _locale;
        set => _locale = value;
    }

    public string? AutoReauthenticate
    {
        get => _autoReauthenticate;
        set => _autoReauthenticate = value;
    }

    #endregion

    #region Constructor

    /// <summary>
    /// The args array goes to the parser unchanged, and the properties are filled by the time
    /// construction finishes.
    /// </summary>
    public CommandLineArguments(string[] args)
    {
        var rootCommand = new RootCommand("");
        // Options built without an Argument are presence flags: naming one on the command line
        // makes the matching bool true, and leaving it out keeps false.
        rootCommand.Add(new Option(new[] { LaunchParameters.IS_APP_IN_LOCKED_MODE }, null));
        // Options given an Argument<string> expect one value after the option name, and that text
        // becomes the property value.
        rootCommand.Add(new Option(LaunchParameters.SECRET_SERVER_URL, null) { Argument = new Argument<string>() });
        rootCommand.Add(new Option(LaunchParameters.SECRET_SERVER_NAME, null) { Argument = new Argument<string>() });
        // The nullable enum argument makes the parser convert the text into a SecretServerAuthType
        // member; when the option is absent the value stays null.
        rootCommand.Add(new Option(LaunchParameters.SECRET_SERVER_AUTH_TYPE, null) { Argument = new Argument<SecretServerAuthType?>() });
        rootCommand.Add(new Option(new[] { LaunchParameters.SECRET_SERVER_AUTO_CLOSE_BROWSER_LOGIN }, null));
        rootCommand.Add(new Option(LaunchParameters.CHANGE_LOCAL_STORAGE_PATH, null) { Argument = new Argument<string>() });
        rootCommand.Add(new Option(new[] { LaunchParameters.DISABLE_LOCAL_VAULT }, null));
        rootCommand.Add(new Option(LaunchParameters.LOGO, null) { Argument = new Argument<string>() });
        rootCommand.Add(new Option(LaunchParameters.LOGO_COLLAPSED, null) { Argument = new Argument<string>() });
        rootCommand.Add(new Option(LaunchParameters.LOCALE, null) { Argument = new Argument<string>() });
        rootCommand.Add(new Option(LaunchParameters.AUTO_REAUTHENTICATE, null) { Argument = new Argument<string>() });

        // The library's model binder creates a CommandLine instance, fills its properties from
        // parsed options with matching names, and passes that instance to Run.
        rootCommand.Handler = CommandHandler.Create<CommandLine>(Run);
        // Invoke runs the handler synchronously, and TConsole swallows help and error text instead
        // of printing it.
        var result = rootCommand.Invoke(args, new TConsole());
    }

    /// <summary>
    /// Copies the bound model into the public properties one to one, so any option the binder did
    /// not fill arrives as the model's default.
    /// </summary>
    private void Run(CommandLine line)
    {
        IsAppInLockedMode = line.locked;
        SecretServerUrl = line.ssUrl;
        SecretServerName = line.ssName;
        SecretServerAuthType = line.ssAuth;
        SecertServerAutoCloseBrowserLogin = line.ssautoclosebrowserlogin;
        ChangeLocalStoragePath = line.lspath;
        DisableLocalVault = line.disablelocalvault;
        Logo = line.logo;
        LogoCollapsed = line.logocollapsed;
        Locale = line.locale;
        AutoReauthenticate = line.reauthenticate;
    }

    #endregion

    #region TConsole

    // custom console to prevent parsing errors from being shown and altering the flow of the app
    public class TConsole : IConsole, IStandardOut, IStandardError, IStandardIn
    {
        public TConsole() { }

        /// <summary>
        /// Each access returns a new discarding writer, so nothing sent to standard output reaches
        /// the real console.
        /// </summary>
        public IStandardStreamWriter Out => new TStandardStreamWriter();

        public bool IsOutputRedirected => false;

        /// <summary>
        /// Error output is discarded the same way, which hides parse-error messages.
        /// </summary>
        public IStandardStreamWriter Error => new TStandardStreamWriter();

        public bool IsErrorRedirected => false;

        public bool IsInputRedirected => false;
    }

    #endregion

    /// <summary>
    /// Binding target for the parser; its defaults of false and null are what Run receives for any
    /// option not given.
    /// </summary>
    internal class CommandLine
    {
        public bool locked { get; set; } = false;

        public string? ssUrl { get; set; } = null;
        public string? ssName { get; set; } = null;
        public SecretServerAuthType? ssAuth { get; set; } = null;

        public bool ssautoclosebrowserlogin { get; set; } = false;
        public string? lspath { get; set; } = null;

        public bool disablelocalvault { get; set; } = false;

        public string? logo { get; set; } = null;
        public string? logocollapsed { get; set; } = null;
        public string? locale { get; set; } = null;
        public string? oldversion { get; set; } = null;
        public string? reauthenticate { get; set; } = null;
    }

    // Custom stream writer class to intercept and ignore the Write method
    public class TStandardStreamWriter : IStandardStreamWriter
    {
        /// <summary>
        /// Keeps no state, so a new instance on every Out or Error access behaves the same as a
        /// shared one.
        /// </summary>
        public TStandardStreamWriter() { }

        // write nothing
        public void Write(string value) { }
    }
}
