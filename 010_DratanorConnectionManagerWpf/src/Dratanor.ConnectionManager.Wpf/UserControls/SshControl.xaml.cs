/*
 * Hosts an SSH terminal (a Rebex WinForms terminal control) inside a WPF user control. Connect
 * applies the colors, font, encoding and function-key mode, then logs in through the injected SSH
 * login manager and binds the returned session to the terminal. While the login is running, each
 * authentication prompt is drawn directly on the terminal screen. A key handler that is attached
 * only for that prompt collects the user's keystrokes until Enter, and task completion sources
 * coordinate the login, the prompt handler and that input. CreateClient must run before Connect,
 * because both Connect and the key handling use the terminal reference it sets. Results are
 * reported to the owner through events, and DestroyClient uses an interlocked flag so its teardown
 * runs at most once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Proxy;
using Dratanor.ConnectionManager.Wpf.Properties;
using Dratanor.ConnectionManager.Wpf.Utills;
using Microsoft.Extensions.Logging;
using MvvmCross;
using Rebex;
using Rebex.Net;
using Rebex.TerminalEmulation;
using Color = System.Drawing.Color;
using Control = System.Windows.Controls.Control;
using Keys = System.Windows.Forms.Keys;
using Rectangle = System.Drawing.Rectangle;
#pragma warning disable CA1416

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    public partial class SshControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Null until CreateClient assigns the XAML-declared terminal; IsClientCreated reports
        /// exactly this.
        /// </summary>
        private TerminalControl sshClient;
        private ILogger<SshControl> log;
        private readonly IAppWaitStateManager waitStateManager;
        private readonly ILocalization localization;
        private ISshLoginManager sshLoginManager;

        /// <summary>
        /// Session returned by the login manager; DestroyClient disconnects and disposes it.
        /// </summary>
        private Ssh ssh;
        /// <summary>
        /// 0 while open, switched to 1 by the first DestroyClient; GetScreenshot returns null once
        /// it is 1.
        /// </summary>
        private int closeFlag;
        private List<Rebex.Net.SshTunnel> sshTunnels;
        /// <summary>
        /// Last queued focus request, kept so FocusClient does not stack a new one while it is
        /// still pending.
        /// </summary>
        private DispatcherOperation clientFocusOperation;
        private bool keyboardInteractiveEnabled = false;

        public event EventHandler<string> OnConnectionError;
        public event EventHandler<bool> OnConnectionLost;
        public event EventHandler OnConnectionSuccess;
        public event EventHandler<bool> OnSetWaitState;
        /// <summary>
        /// Copied from the current prompt's IsSecret; when true, keystrokes are collected into
        /// input but not echoed to the screen.
        /// </summary>
        private bool isPassword = false;
        /// <summary>
        /// Only the first DataReceived chunk is inspected for a connection failure message.
        /// </summary>
        private bool firstDataReceived = false;
        /// <summary>
        /// Written by the terminal's error callback and read in the Disconnected handler, then
        /// passed on as the OnConnectionLost argument.
        /// </summary>
        private volatile bool disconnectedByError = false;
        /// <summary>
        /// When false, Connect raises OnConnectionError with a null message instead of the
        /// exception text.
        /// </summary>
        private bool fingerprintAccepted = true;
        private IntPtr sshWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Filled from the first received data when it reports a failure to connect;
        /// SshClient_Disconnected raises it as a connection error.
        /// </summary>
        private string DisconnectReason = string.Empty;

        public bool IsClientCreated => sshClient != null;
        public SshSecret Secret { get; set; }
        public string Server { get; set; }
        public string Port { get; set; }
        public string UserName { get; set; }
        public string PrivateKeyFile { get; set; }
        public byte[] PrivateKeyBuffer { get; set; }
        public SecureString Passphrase { get; set; }
        public SecureString Password { get; set; }
        public Encoding Encoding { get; set; }
        public int TerminalFontSize { get; set; }
        public string FontFamilyName { get; set; }
        public List<Dratanor.ConnectionManager.Common.Models.SshTunnel> Tunnels { get; set; }
        public SshTerminalColors TerminalColors { get; set; }

        /// <summary>
        /// Logger, wait-state manager and localization are shared singletons from the MvvmCross
        /// container, while the login manager is created per control because DestroyClient disposes
        /// it.
        /// </summary>
        public SshControl()
        {
            InitializeComponent();

            var loggerFactory = Mvx.IoCProvider.GetSingleton<ILoggerFactory>();
            log = loggerFactory.CreateLogger<SshControl>();
            waitStateManager = Mvx.IoCProvider.GetSingleton<IAppWaitStateManager>();
            localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
            sshLoginManager = Mvx.IoCProvider.Create<ISshLoginManager>();
        }

        /// <summary>
        /// Subscribes the terminal events that drive error and disconnect reporting; Connect and
        /// DestroyClient both dereference the field set here.
        /// </summary>
        public void CreateClient()
        {
            sshClient = SshWinFormControl;
            sshClient.AltKeyMode = AltKeyMode.Normal;
            sshClient.CursorStyle = CursorStyle.Block;
            sshClient.DataReceived += SshClient_DataReceived;
            sshClient.Disconnected += SshClient_Disconnected;
            sshClient.ProcessingError += SshClient_ProcessingError;
        }

        /// <summary>
        /// Attached only while an authentication prompt waits for an answer. Enter completes
        /// inputCompleted. Backspace drops the last character of input and, for visible prompts,
        /// blanks the previous cell and steps the cursor back. Any other key is translated through
        /// the current keyboard layout and appended.
        /// </summary>
        private void SshClient_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                // Releases the await in SuthenticationRequestHandler, which then takes input as
                // the prompt's response.
                inputCompleted.SetResult(true);
            }
            else if (e.KeyData == Keys.Back)
            {
                var currentRow = sshClient.Screen.CursorTop;
                var currentColumn = sshClient.Screen.CursorLeft;

                var cell = new TerminalCell
                {
                    Character = ' ',
                };

                // With nothing typed, Backspace does nothing, so the cursor cannot move back into
                // the prompt text.
                if (input.Length > 0)
                {
                    if (!isPassword)
                    {
                        Dispatcher.CurrentDispatcher.Invoke((() =>
                                                                    {
                                                                        sshClient.Screen.SetCell(currentColumn - 1, currentRow, cell);
                                                                        sshClient.Screen.SetCursorPosition(currentColumn - 1, currentRow);
                                                                    }));
                    }

                    input = input.Remove(input.Length - 1, 1);
                }
            }
            else
            {
                var key = KeyCodeToUnicode(e.KeyCode);
                // For Ctrl+V the clipboard text is appended to input in place of the translated
                // key.
                if (e.KeyCode == Keys.V && e.Control)
                {
                    if (Clipboard.ContainsText())
                    {
                        input = input + Clipboard.GetText();
                        if (!isPassword)
                        {
                            WriteToConsole(Clipboard.GetText());
                        }
                    }
                }
                else
                {
                    input = input + key;
                }

                if (!isPassword)
                {
                    WriteToConsole(key);
                }
            }
        }

        /// <summary>
        /// Runs on the current thread's dispatcher. Text containing a line feed is split on CRLF,
        /// CR or LF, and every piece, the first included, starts on a new line: "a\nb" writes a
        /// newline, "a", a newline, then "b".
        /// </summary>
        private void WriteToConsole(string text)
        {
           Dispatcher.CurrentDispatcher.Invoke(() =>
           {
                if (text.Contains("\n"))
                {
                    var strings = text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                    foreach (var s in strings)
                    {
                        sshClient.Screen.WriteLine("");
                        sshClient.Screen.Write(s);
                    }
                }
                else
                {
                    sshClient.Screen.Write(text);
                }
                
            });
        }

        /// <summary>
        /// Turns a virtual key into the text the active keyboard layout produces for the current
        /// modifier state, via the Win32 GetKeyboardState, MapVirtualKey and ToUnicodeEx calls. It
        /// returns an empty string when the keyboard state cannot be read.
        /// </summary>
        private string KeyCodeToUnicode(Keys key)
        {
            byte[] keyboardState = new byte[256];
            var keyboardStateStatus = Utills.WinapiUtils.User32.GetKeyboardState(keyboardState);

            if (!keyboardStateStatus)
            {
                return "";
            }

            uint virtualKeyCode = (uint)key;
            uint scanCode = Utills.WinapiUtils.User32.MapVirtualKey(virtualKeyCode, Utills.WinapiUtils.User32.MapVirtualKeyMapTypes.MAPVK_VK_TO_VSC);
            IntPtr inputLocaleIdentifier = Utills.WinapiUtils.User32.GetKeyboardLayout(0);

            StringBuilder result = new StringBuilder();
            // The return value of ToUnicodeEx is ignored, so whatever it writes into the builder,
            // with a buffer size of 5 and flags 0, is the result.
            Utills.WinapiUtils.User32.ToUnicodeEx(virtualKeyCode, scanCode, keyboardState, result, (int)5, (uint)0, inputLocaleIdentifier);

            return result.ToString();
        }

        /// <summary>
        /// After the first chunk nothing is checked. If that chunk contains "unable to connect" in
        /// any letter case, DisconnectReason becomes the localized authentication-failure text when
        /// the chunk names exhausted auth methods, and the raw text otherwise.
        /// </summary>
        private void SshClient_DataReceived(object sender, Rebex.TerminalEmulation.DataReceivedEventArgs e)
        {
            if (firstDataReceived)
            {
                return;
            }

            firstDataReceived = true;

            if (e.RawData.ToLower().Contains("unable to connect"))
            {
                DisconnectReason = e.RawData.Contains("ERROR_SSH_NO_MORE_AUTH_METHODS_AVAILABLE")
                    ? localization.GetErrorMessageText("ssh_auth_failed")
                    : e.RawData;
            }
        }

        public void SetClientSizeArea(Rectangle boundle)
        {
            sshClient.Bounds = boundle;
        }

        /// <summary>
        /// Hex strings are expected without the leading '#'. They fill palette slots 0, 7, 11 and
        /// 9, which are the indexes Connect assigns to background, foreground, bold and underline.
        /// </summary>
        private TerminalPalette GetTerminalPaletteFromColors()
        {
            var result = new TerminalPalette();
            result.SetColor(0, ColorTranslator.FromHtml("#" + TerminalColors.BackgroundColor));
            result.SetColor(7, ColorTranslator.FromHtml("#" + TerminalColors.ForegroundColor));
            result.SetColor(11, ColorTranslator.FromHtml("#" + TerminalColors.BoldColor));
            result.SetColor(9, ColorTranslator.FromHtml("#" + TerminalColors.UnderlinedColor));
            return result;
        }

        /// <summary>
        /// Parses the setting by enum name and falls back to ANSI when the value is empty or not a
        /// FunctionKeysMode name.
        /// </summary>
        private FunctionKeysMode GetFunctionKeysMode()
        {
            if (!Enum.TryParse(Properties.Settings.Default.SshFunctionKeysMode, out FunctionKeysMode functionKeysMode))
            {
                functionKeysMode = FunctionKeysMode.ANSI;
            }

            return functionKeysMode;
        }

        readonly TaskCompletionSource<bool> loginCompleted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// A TaskCompletionSource completes only once, so the prompt handler replaces this after
        /// each answer; asynchronous continuations keep the handler's resumption from running
        /// inline inside the key handler's SetResult.
        /// </summary>
        TaskCompletionSource<bool> inputCompleted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Gate that Connect opens only after the terminal is styled, so prompts are not written
        /// before that; the prompt handler replaces it and completes the new one when it finishes.
        /// </summary>
        TaskCompletionSource<bool> inputStarted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        SemaphoreSlim syncSave = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Text typed so far for the current prompt; reset before each prompt.
        /// </summary>
        string input = "";

        /// <summary>
        /// needRestoreAppState stays true until the login returns. A failure before that point
        /// clears the wait state and the wait cursor, while a failure after it leaves them as they
        /// are. Both timeout and other errors end in OnConnectionError rather than being rethrown.
        /// </summary>
        public async Task Connect()
        {
            var needRestoreAppState = true;
            try
            {
                if (TerminalColors != null)
                {
                    sshClient.Palette = GetTerminalPaletteFromColors();
                    sshClient.Options.ColorScheme = ColorScheme.CgaColor;
                    sshClient.Options.SetColorIndex(SchemeColorName.TextBackground, 0);
                    sshClient.Options.SetColorIndex(SchemeColorName.TextForeground, 7);
                    sshClient.Options.SetColorIndex(SchemeColorName.TextBold, 11);
                    sshClient.Options.SetColorIndex(SchemeColorName.TextUnderline, 9);
                    sshClient.Refresh();
                }

                if (Encoding != null)
                    sshClient.Options.Encoding = Encoding;

                sshClient.Font = new Font(FontFamilyName, TerminalFontSize);
                inputStarted.SetResult(true);
                var settings = Mvx.IoCProvider.GetSingleton<IAppSettings>();
                // The configured timeout is in seconds and Rebex expects milliseconds, so 30
                // becomes 30000. Authentication requests are routed through
                // SuthenticationRequestHandlerProxy.
                var iSsh = await sshLoginManager.SshLogin(Secret, SuthenticationRequestHandlerProxy, new RebexSshProxy(new Ssh { Timeout = settings.SSHConnectionTimeout * 1000 }));
                ssh = iSsh;
                needRestoreAppState = false;

                sshClient.Options.FunctionKeysMode = GetFunctionKeysMode();
                // int.MaxValue removes any practical limit on the scrollback history.
                sshClient.HistoryMaxLength = int.MaxValue;
                sshClient.Bind(ssh);

                sshClient.Focus();
                OnConnectionSuccess?.Invoke(this, null);
            }
            catch (TimeoutException err)
            {
                log.LogDebug("SSH client disconected due to inactivity timeout");
                if (needRestoreAppState)
                {
                    OnSetWaitState?.Invoke(this, false);
                    sshClient.UseWaitCursor = false;
                }

                OnConnectionError?.Invoke(this, err.Message);
            }
            catch (Exception err)
            {
                log.LogDebug($"ssh client disconected. reason: {err}");
                if (needRestoreAppState)
                {
                    OnSetWaitState?.Invoke(this, false);
                    sshClient.UseWaitCursor = false;
                }

                var message = fingerprintAccepted ? err.Message : default;
                OnConnectionError?.Invoke(this, message);
            }
        }

        /// <summary>
        /// CompareExchange sets the flag from 0 to 1 and returns the old value, so a second call
        /// sees 1 and leaves. Tunnels are closed first, then the login manager is disposed, the
        /// events are unhooked, the session is disconnected and the terminal is disposed on the UI
        /// thread. Exceptions are logged and not rethrown.
        /// </summary>
        public void DestroyClient()
        {
            if (1 == Interlocked.CompareExchange(ref closeFlag, 1, 0))
            {
                return;//To prevent call dispose twice due to close on Disconnect call
            }

            try
            {
                if (sshTunnels != null)
                {
                    sshTunnels.ForEach(t => { t.Close(); });
                }

                sshLoginManager.Dispose();
                sshLoginManager = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();

                if (sshClient != null)
                {
                    // Unhooking here keeps a deliberate close from raising OnConnectionLost or
                    // flagging a processing error.
                    sshClient.Disconnected -= SshClient_Disconnected;
                    sshClient.ProcessingError -= SshClient_ProcessingError;
                }

                if (ssh != null)
                {
                    if (ssh.IsConnected)
                    {
                        ssh.Disconnect();
                    }

                    Dispatcher.Invoke(() =>
                        {
                            sshClient?.Dispose();
                        }
                    );

                    ssh.Dispose();
                }

                Dispatcher.Invoke(() =>
                    {
                        sshClient?.Dispose();
                    }
                );
            }
            catch (Exception er)
            {
                log.LogError(er.ToString());
            }
        }

        public byte[] GetScreenshot()
        {
            // CompareExchange with 0 and 0 never changes the flag; it is used as an atomic read.
            if (1 == Interlocked.CompareExchange(ref closeFlag, 0, 0))
            {
                return null;
            }

            if (sshWindowHandle == IntPtr.Zero)
            {
                sshWindowHandle = Dispatcher.Invoke(() => sshWindowHandle = sshClient.Handle);
            }

            // Paints the terminal at its current size and converts the image to bytes with
            // ImageConverter.
            using (var img = WinFormsControlPainter.PaintControl((int)SshWinFormControl.Width, (int)SshWinFormControl.Height, SshWinFormControl))
            {
                return ((byte[])new ImageConverter().ConvertTo(img, typeof(byte[])));
            }
        }

        /// <summary>
        /// Focus is deferred to ContextIdle priority, so it runs after pending input and layout
        /// work, and at most one request is queued at a time.
        /// </summary>
        public void FocusClient()
        {
            if (IsClientCreated)
            {
                if (clientFocusOperation == null || clientFocusOperation.Status == DispatcherOperationStatus.Completed)
                {
                    clientFocusOperation = Dispatcher.BeginInvoke(new Func<bool>(sshClient.Focus), DispatcherPriority.ContextIdle);
                }
            }
        }

        /// <summary>
        /// Lines are joined with carriage returns and followed by Return, so ["ls", "pwd"] sends
        /// "ls\rpwd" and then Enter. This runs on the thread pool and is not awaited, so the caller
        /// never observes a failure.
        /// </summary>
        public void ExecuteCommand(string[] command)
        {
            Task.Run(() =>
            {
                sshClient.Scripting.Send(String.Join("\r", command));
                sshClient.Scripting.Send(FunctionKey.Return);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the key with Ctrl held, for example ConsoleKey.C as Ctrl+C, without waiting.
        /// </summary>
        public void ExecuteConsoleKey(ConsoleKey key)
        {
            Task.Run(() =>
            {
                sshClient.Scripting.Send(key, ConsoleModifiers.Control);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the async prompt handler on this control's dispatcher and blocks the calling thread
        /// until that handler's task ends. The ContinueWith sets the result whether the handler
        /// succeeded or faulted.
        /// </summary>
        private void SuthenticationRequestHandlerProxy(object sender, SshAuthenticationRequestEventArgs e)
        {
            var tcs = new TaskCompletionSource<bool>();
            this.Dispatcher.Invoke(
                () => SuthenticationRequestHandler(sender, e).ContinueWith(t => { tcs.SetResult(true); }));
            var rl = tcs.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until Connect opens the gate, then handles the request items one at a time. For
        /// each one it writes the prompt, listens for keys until Enter, stores the typed text as
        /// the Response and detaches the key handler. An exception on one item is logged and the
        /// loop moves to the next.
        /// </summary>
        private async Task SuthenticationRequestHandler(object sender, SshAuthenticationRequestEventArgs e)
        {
            await Task.WhenAll(inputStarted.Task);
            // A fresh gate makes any following authentication request wait until this one has
            // finished.
            inputStarted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            foreach (SshAuthenticationRequestItem req in e.Items)
            {
                try
                {
                    input = string.Empty;
                    isPassword = req.IsSecret;
                    sshClient.PreviewKeyDown += SshClient_PreviewKeyDown;
                    sshClient.Focus();
                    WriteToConsole(req.Prompt);
                    await Task.WhenAll(inputCompleted.Task);
                    inputCompleted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    req.Response = input;
                    Dispatcher.CurrentDispatcher.Invoke((() =>
                    {
                        sshClient.Screen.WriteLine();
                        sshClient.PreviewKeyDown -= SshClient_PreviewKeyDown;
                    }));
                }
                catch (Exception er)
                {
                    log.LogError(er.Message);
                }
            }
            inputStarted.SetResult(true);
            syncSave.Release();
        }

        private void SshClient_ProcessingError(object sender, Rebex.TerminalEmulation.ErrorEventArgs e)
        {
            disconnectedByError = true;
            log.LogDebug("SSH terminal processing error: {Error}", e.Exception);
        }

        /// <summary>
        /// When the first data reported a connect failure, that reason is raised as an error first.
        /// OnConnectionLost then tells the owner whether a processing error preceded the
        /// disconnect.
        /// </summary>
        private void SshClient_Disconnected(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(DisconnectReason))
            {
                OnConnectionError.Invoke(this, DisconnectReason);
            }

            OnConnectionLost?.Invoke(this, disconnectedByError);
        }

        /// <summary>
        /// Renders a WPF visual to a 96 DPI PNG sized by its descendant bounds, on the application
        /// dispatcher. It does nothing for a null target or an empty file name, and File.Create
        /// overwrites an existing file.
        /// </summary>
        public static void CreateBitmapFromVisual(Visual target, string fileName)
        {
#pragma warning disable CA1416 // Validate platform compatibility
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (target == null || string.IsNullOrEmpty(fileName))
                    return;

                var bounds = VisualTreeHelper.GetDescendantBounds(target);

                var renderTarget = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Pbgra32);

                var visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    var visualBrush = new VisualBrush(target);
                    context.DrawRectangle(visualBrush, null, new Rect(new System.Windows.Point(), bounds.Size));
                }

                renderTarget.Render(visual);
                var bitmapEncoder = new PngBitmapEncoder();
                bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTarget));
                using (Stream stm = File.Create(fileName))
                {
                    bitmapEncoder.Save(stm);
                }
            }));
#pragma warning restore CA1416 // Validate platform compatibility
        }
    }
}
