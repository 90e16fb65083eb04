/*
 * Launches a web-password secret by passing it over a local named pipe to a helper process that
 * talks to a browser extension. CreateSession shows the web-launcher training and then runs the
 * base session creation. PostProcessSessionSettings does the handoff. It first applies a bulk-open
 * guard and connects the data provider. Then it asks over the pipe which extension is connected,
 * sends the launch payload with an access token, checks the reply, and always ends with a
 * close-channel message. If the pipe cannot be reached, it falls back to opening the secret's URL
 * in the default browser and cancels the launch.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;
using Dratanor.ConnectionManager.WebPasswords.Common;
using Dratanor.ConnectionManager.WebPasswords.Common.Interfaces;
using Dratanor.ConnectionManager.WebPasswords.Common.Models;
using DryIoc;
using MvvmCross;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Launchers
{
	internal class LauncherWeb : LauncherBase
	{
		/// <summary>
		/// Static, so one gate is shared by every LauncherWeb instance; it serializes the
		/// read-increment-compare of BulkOpenContext.WebSecretsCount when several secrets are
		/// bulk-opened concurrently.
		/// </summary>
		private static readonly SemaphoreSlim syncBulk = new SemaphoreSlim(1, 1);

		private ILogger<LauncherWeb> log;

		private readonly ILauncherDialogsProvider launcherDialogsProvider;

		private readonly IBrowserManager browserManager;

		private readonly ITrainingManager trainingManager;

		/// <summary>
		/// The training manager comes from the constructor, while the logger, dialog provider and
		/// browser manager are pulled from the MvvmCross container.
		/// </summary>
		public LauncherWeb(SecretServerSecret secret, SecretServerRepository repository, IMapper mapper, IResolverContext scope, IAppSettings appSettings, ITrainingManager trainingManager)
			: base(secret, repository, mapper, scope, appSettings)
		{
			ILoggerFactory singleton = Mvx.IoCProvider.GetSingleton<ILoggerFactory>();
			log = singleton.CreateLogger<LauncherWeb>();
			launcherDialogsProvider = Mvx.IoCProvider.Resolve<ILauncherDialogsProvider>();
			this.trainingManager = trainingManager;
			browserManager = Mvx.IoCProvider.Resolve<IBrowserManager>();
		}

		public async override Task<IInternalSecretSession> CreateSession()
		{
			await trainingManager.ShowTraining(TrainingEnum.WebLauncher);
			// BulkOpenContext is cleared only after the base session completes, so the per-bulk
			// counting in PostProcessSessionSettings no longer applies to this secret afterwards.
			IInternalSecretSession result = await base.CreateSession();
			((Secret)base.Secret).BulkOpenContext = null;
			return result;
		}

		protected async override Task PostProcessSessionSettings(IInternalSecretSession session)
		{
			if (((Secret)base.Secret).IsBulkOpen)
			{
				await syncBulk.WaitAsync();
				try
				{
					// Pre-increment makes the first web secret in a bulk pass and any later one
					// cancel: if the count starts at 0, the first launch raises it to 1 and
					// continues, and the second raises it to 2 and throws.
					if (((Secret)base.Secret).BulkOpenContext != null && ++((Secret)base.Secret).BulkOpenContext.WebSecretsCount > 1)
					{
						throw new LauncherCanceledException("OpenWebPasswordsOnlyOnce");
					}
				}
				finally
				{
					syncBulk.Release();
				}
			}
			// A child scope is opened so the resolved data provider and its connection are
			// disposed when the launch finishes.
			using (IResolverContext scope = ResolverContext.OpenScope(base.Scope))
			{
				ISecretServerDataProvider secretServerDataProvider = Resolver.Resolve<ISecretServerDataProvider>(scope, IfUnresolved.Throw);
				await secretServerDataProvider.Connect(base.Repository);
				// "." names the local machine, so the pipe only reaches a helper running on the
				// same computer.
				string text = ".";
				string text2 = "Dratanor.ConnectionManager.WebPasswords.Win";
				using (NamedPipeClientStream pipe = new NamedPipeClientStream(text, text2, PipeDirection.InOut, PipeOptions.Asynchronous))
				{
					log.LogDebug("[NamedPipeClientStream] Trying to connect to pipe.");
					if (!pipe.IsConnected)
					{
						bool timedOut = false;
						try
						{
							log.LogDebug("Trying to connect to pipe...");
							// Waits at most 2000 ms; only a timeout switches to the fallback
							// below, and any other connect error propagates.
							await pipe.ConnectAsync(2000);
						}
						catch (TimeoutException)
						{
							timedOut = true;
						}
						if (timedOut)
						{
							log.LogDebug("Timeout exception while connecting to web password extension named pipe, trying to launch the application...");
							log.LogDebug("Show error dialog: " + (!base.AppSettings.DoNotShowWebBrowserError).ToString());
							// The dialog is skipped once the user has chosen "do not show again".
							// Cancelling in the dialog aborts without opening the URL.
							if (!base.AppSettings.DoNotShowWebBrowserError)
							{
								WebBrowserErrorResult webBrowserErrorResult = await launcherDialogsProvider.ShowWebBrowserErrorDialog("\ufeffWeb Password Launcher Error", "Dratanor Connection Manager must be running for the web password launcher to work properly. You will now be redirected to the secret url.", "https://help.example/experts/GEN_powershell_explanation", "For more information, visit our website (Opens in your default browser).");
								if (webBrowserErrorResult.DoNotShowAgain)
								{
									base.AppSettings.DoNotShowWebBrowserError = true;
								}
								if (!webBrowserErrorResult.Continue)
								{
									throw new OperationCanceledException();
								}
							}
							log.LogDebug("Launching web URL...");
							// The URL opening is started but not awaited, and the method then
							// cancels so no pipe-based launch is attempted.
							Task task = ShowSimpleUrl(secretServerDataProvider);
							throw new OperationCanceledException();
						}
					}
					log.LogDebug("Connected to pipe.");
					StreamWriter writer = new StreamWriter(pipe);
					try
					{
						try
						{
							// Fetches the secret's fields through the restricted-data call; the
							// launch URL below is the first property whose lower-cased name equals
							// the localized URL label, and First throws if none matches.
							SecretData secretData = await secretServerDataProvider.GetRestrictedSecretData(new RestrictSecret
							{
								SecretId = ((SecretRepositoryEntity)base.Secret).Id
							});
							// Resolved from the session scope rather than the local one, so the
							// connection and token belong to the session being created.
							IAccessSecretServerAlgorythm accessSecretServerAlgorythm = Resolver.Resolve<IAccessSecretServerAlgorythm>(GetSessionScope(), IfUnresolved.Throw);
							await accessSecretServerAlgorythm.Connect(base.Repository);
							LaunchSecretMessage launchSecretMessage = new LaunchSecretMessage();
							launchSecretMessage.body = new LaunchSecretMessageBody();
							launchSecretMessage.type = "launchSecret";
							launchSecretMessage.body.secretId = int.Parse(((SecretRepositoryEntity)base.Secret).Id);
							launchSecretMessage.body.userId = accessSecretServerAlgorythm.Connection.User.Id;
							launchSecretMessage.body.launchUrl = secretData.Properties.First((x) => x.Name.ToLower() == AppResources.Get("UrlLowerCaseLabel")).Value;
							launchSecretMessage.body.tenantUrl = base.Repository.Url;
							launchSecretMessage.body.token = accessSecretServerAlgorythm.Client.GetAccessToken();
							StreamReader reader = new StreamReader(pipe);
							BrowserTypesEnum browserType = BrowserTypesEnum.Unknown;
							try
							{
								// Handshake: GetExtension is answered with one JSON line holding
								// an array of extension ids. These are matched against the
								// configured supported-browser list to learn the browser type. Any
								// failure here is only logged, and browserType stays Unknown.
								ConnectionManagerMessage connectionManagerMessage = new ConnectionManagerMessage();
								connectionManagerMessage.Type = MessageTypes.GetExtension;
								await writer.WriteLineAsync(JsonConvert.SerializeObject(connectionManagerMessage));
								await writer.FlushAsync();
								string text3 = await reader.ReadLineAsync();
								if (!string.IsNullOrEmpty(text3))
								{
									string[] array = JsonConvert.DeserializeObject<string[]>(text3);
									if (array != null && array.Length != 0)
									{
										ExtensionIdModel extensionIdModel = ExtensionsHelper.FindExtensionById(base.AppSettings.GetConfigValue(GeneralConfigKey.WebPasswordSupportedBrowsers, false, false), array);
										if (extensionIdModel != null)
										{
											browserType = extensionIdModel.BrowserType;
											log.LogDebug("Connected browser type: " + extensionIdModel.BrowserType.ToString());
										}
									}
								}
							}
							catch (Exception ex3)
							{
								log.LogInformation("Error detecting the connected browser type", ex3);
							}
							// The launch payload is serialized on its own and carried as a string
							// in Data, so the outer message is JSON that contains a JSON string.
							ConnectionManagerMessage launchMessage = new ConnectionManagerMessage();
							launchMessage.Type = MessageTypes.DataTransfer;
							launchMessage.Data = JsonConvert.SerializeObject(launchSecretMessage);
							log.LogDebug("Web password launcher sending request...");
							await writer.WriteLineAsync(JsonConvert.SerializeObject(launchMessage));
							await writer.FlushAsync();
							log.LogDebug("Web password launcher request finished. Now waiting for response...");
							// Exactly one reply line is read per request; the helper is expected
							// to answer each message with a single line.
							string text4 = await reader.ReadLineAsync();
							log.LogDebug("Got server response: " + text4);
							WpfResponse wpfResponse = JsonConvert.DeserializeObject<WpfResponse>(text4);
							// A non-empty error from the extension becomes a LauncherException; it
							// is logged and rethrown by the outer catch.
							if (!string.IsNullOrEmpty(wpfResponse.Body.Error))
							{
								throw new LauncherException
								{
									Title = "\ufeffWeb Password Launcher Error",
									Message = "The web browser extension returned an error while injecting the credentials",
									Details = wpfResponse.Body.Error,
									Link = "https://help.example/experts/GEN_powershell_explanation",
									LinkText = "For more information, visit our website (opens in your default browser)."
								};
							}
							try
							{
								// Bringing the browser forward is best effort and only attempted
								// when the handshake identified it; failures are logged, not
								// thrown.
								if (browserType != BrowserTypesEnum.Unknown)
								{
									Resolver.Resolve<IWebBrowserManager>(scope, IfUnresolved.Throw).SetForegroundBrowser(browserType);
								}
							}
							catch (Exception ex4)
							{
								log.LogInformation("Unable to set web browser to foreground", ex4);
							}
						}
						catch (Exception ex2)
						{
							log.LogError(ex2, "Error during injecting");
							throw;
						}
					}
					finally
					{
						// Runs on success and failure alike so the helper is told to close the
						// channel; an exception thrown while writing here replaces any exception
						// already in flight.
						ConnectionManagerMessage connectionManagerMessage2 = new ConnectionManagerMessage();
						connectionManagerMessage2.Type = MessageTypes.CloseChannel;
						log.LogDebug("Crwal: About to close the web password extension...");
						await writer.WriteLineAsync(JsonConvert.SerializeObject(connectionManagerMessage2));
						await writer.FlushAsync();
						log.LogDebug("Closing message has been sent to the extension");
					}
				}
			}
		}

		/// <summary>
		/// Fallback path that opens the secret's URL directly, using the same property lookup as
		/// the pipe launch.
		/// </summary>
		private async Task ShowSimpleUrl(ISecretServerDataProvider secretServerDataProvider)
		{
			log.LogDebug("Retrieving secret to get the URL");
			string value = (await secretServerDataProvider.GetRestrictedSecretData(new RestrictSecret
			{
				SecretId = ((SecretRepositoryEntity)base.Secret).Id
			})).Properties.First((x) => x.Name.ToLower() == AppResources.Get("UrlLowerCaseLabel")).Value;
			browserManager.OpenUrl(value);
			log.LogDebug("Browser opened");
		}

		/// <summary>
		/// Supplies a WebSecret as the secret type used for this launcher.
		/// </summary>
		protected override Secret SetupConnectionManagerSecret()
		{
			return new WebSecret();
		}

		/// <summary>
		/// The decrypted argument text is JSON and is read as CustomLauncherArguments.
		/// </summary>
		protected override LauncherArguments ParseLauncherArguments(string decryptedLauncherArguments)
		{
			return JsonConvert.DeserializeObject<CustomLauncherArguments>(decryptedLauncherArguments);
		}
	}
}
