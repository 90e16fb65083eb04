#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
// using Dratanor.ConnectionManager.Common.LocalStorage; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Extensions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utils.RestClient;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.RestClient;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer.SecretAccessRequests;
using Dratanor.ConnectionManager.SecretServer.Models.Wizard;
using Dratanor.ConnectionManager.SecretServer.Models.Wizard.Requests;
using Dratanor.ConnectionManager.SecureStrings.Extensions;
using Dratanor.ConnectionManager.WebPasswords.Common;
// using Dratanor.ConnectionManager.WebPasswords.Common.Exceptions; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.WebPasswords.Common.Models;
using DryIoc;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

#endregion

namespace Dratanor.ConnectionManager.Core.Managers
{
    internal partial class SecretServerSecretManager : ISecretServerSecretManager
    {
        private readonly IResolverContext _iocContainer;
        private readonly ISecretRepositoriesProvider _secretRepositoriesProvider;
        private readonly IMvxNavigationService _navigationService;
        private readonly IConfigurationManager _configurationManager;
        private readonly ILocalization _localization;
        private readonly IMvxMessenger _msgSender;
        private readonly MvxSubscriptionToken _sessionClosedSubscription;
        private readonly IAppWaitStateManager _appWaitStateManager;
        private readonly ILogger<SecretServerSecretManager> _logger;
        private bool _hasTimerBeenStopped;
        private Tuple<SecretServerSecret, SecretData> _secretAccess;
        private readonly ConcurrentDictionary<string, SecureString> _sessionSecureStrings = new();
        
        private CancellationTokenSource _cts = new();


        public SecretServerSecretManager(IResolverContext iocContainer, ISecretRepositoriesProvider secretRepositoriesProvider,
            IMvxNavigationService navigationService, IConfigurationManager configurationManager, ILocalization localization,
            IMvxMessenger msgSender, ILoggerFactory serviceProvider, IAppWaitStateManager appWaitStateManager)
        {
            _iocContainer = iocContainer;
            _secretRepositoriesProvider = secretRepositoriesProvider;
            _navigationService = navigationService;
            _configurationManager = configurationManager;
            _localization = localization;
            _msgSender = msgSender;
            _appWaitStateManager = appWaitStateManager;
            _logger = serviceProvider.CreateLogger<SecretServerSecretManager>();

            _sessionClosedSubscription = msgSender.SubscribeOnMainThread<SessionManagerSessionClosedMessage>(x => OnSessionClosingOrTerminating());
        }

#if CORE_OTHER_VERSION // written against another version of the Secret Server client (OIDC/MFA web flows, WebPasswords web client, SecretServerSecret.ServerUrl/SecretId/AccessSecretRequest): the 001 data provider parts hold these members
        public async Task<SecretServerSecret> AccessSecretWizard(SecretServerSecret secret, bool isHybrid = false)
        {
            var secretWasRefreshed = false;
            var secretProvider = _iocContainer.Resolve<ISecretServerDataProvider>();

            var (legacy, _) = _configurationManager.IsLegacySecretServer(secret.ServerUrl);
            if (!legacy)
            {
                var isAccessible = await secretProvider.OidcIsAccessibleAsync(secret.ServerUrl,
                    _configurationManager.GetSecretServerSiteCookies(secret.ServerUrl), CancellationToken.None);
                if (!isAccessible)
                {
                    throw new WebPasswordsRefreshLoginException(_localization
                        .Format("ExceptionOidcConnectionFailed", _localization.Format("WebPasswordOidcSessionTerminated")));
                }
            }

            //Check if the secret is accessible with the current access token
            //If not, refresh the access token
            if (secret.NeedsOidcAccess())
            {
                var tokenDetails = await secretProvider.OidcGetAccessTokenAsync(new OidcGetAccessTokenRequest(new OidcAccessTokenRequirements
                {
                    SecretId = secret.SecretId,
                    SecretServerUrl = secret.ServerUrl,
                    Username = secret.HostData.Username, 
                    Password = secret.HostData.Password, 
                }), _configurationManager.GetSecretServerSiteCookies(secret.ServerUrl), CancellationToken.None);


                if (!tokenDetails.IsSuccessful || (tokenDetails.Data is not null && string.IsNullOrEmpty(tokenDetails.Data.Access_token)))
                {
                    var innerExceptionString = (tokenDetails.ErrorException is null)? "Access token cannot be null":tokenDetails.ErrorException.ToString();
                    throw new MfaOidcNeededException(_localization.Format("OidcAccessTokenRefreshManualAttemptError"), new WebPasswordsWebClientException(innerExceptionString));
                }

                secret.SetOidcBearer(tokenDetails.Data?.Access_token);
                secretWasRefreshed = true;
            }

            SecretData secretAccessResponse;
            try
            {
                if (secret.AccessSecretRequest.AccessRequestCase == AccessRequestCase.CheckoutChange)
                {
                    secretAccessResponse = await secretProvider.CheckoutSecretAsync(secret.ServerUrl, secret.SecretId);
                }
                else
                {
                    secretAccessResponse = await secretProvider.AccessSecretAsync(new AccessSecretRequest(new AccessSecretRequirements
                    {
                        SecretId = secret.SecretId,
                        SecretServerUrl = secret.ServerUrl,
                        TicketNumber = secret.AccessSecretRequest.TicketNumber,
                        TicketSystemId = secret.AccessSecretRequest.TicketSystemId
                    }), _configurationManager.GetSecretServerSiteCookies(secret.ServerUrl), CancellationToken.None);
                }

            }
            catch (WebPasswordSecretAccessGenericErrorException e)
            {
                var innerExceptionMessage = e.ClientException?.Message;
                if (e.ClientException is AggregateException aggregateExceptionE)
                {
                    innerExceptionMessage = aggregateExceptionE.Flatten().InnerException?.ToString();
                }
                throw new WebPasswordsWebClientException(innerExceptionMessage ?? _localization.Format("AccessSecretError"), e, e.ClientException);
            }
            catch (WebPasswordsRefreshLoginException)
            {
                if (secret.NeedsOidcAccess() && !secretWasRefreshed)
                {
                    try
                    {
                        var tokenDetails = await secretProvider.OidcGetAccessTokenAsync(
                            new OidcGetAccessTokenRequest(new OidcAccessTokenRequirements
                            {
                                SecretId = secret.SecretId,
                                SecretServerUrl = secret.ServerUrl,
                                Username = secret.HostData.Username,
                                Password = secret.HostData.Password,
                            }), _configurationManager.GetSecretServerSiteCookies(secret.ServerUrl), CancellationToken.None);

                        if (!tokenDetails.IsSuccessful || (tokenDetails.Data is not null && string.IsNullOrEmpty(tokenDetails.Data.Access_token)))
                        {
                            var innerExceptionString = (tokenDetails.ErrorException is null)? "Access token cannot be null":tokenDetails.ErrorException.ToString();
                            throw new MfaOidcNeededException(_localization.Format("OidcAccessTokenRefreshManualAttemptError"), new WebPasswordsWebClientException(innerExceptionString));
                        }

                        secret.SetOidcBearer(tokenDetails.Data!.Access_token);
                        secretWasRefreshed = true;
                    }
                    catch (WebPasswordsRefreshLoginException e)
                    {
                        throw new MfaOidcNeededException(_localization.Format("OidcAccessTokenRefreshManualAttemptError"), e);
                    }

                    try
                    {
                        if (secret.AccessSecretRequest.AccessRequestCase == AccessRequestCase.CheckoutChange)
                        {
                            secretAccessResponse = await secretProvider.CheckoutSecretAsync(secret.ServerUrl,
                                secret.SecretId);
                        }
                        else
                        {
                            secretAccessResponse = await secretProvider.AccessSecretAsync(
                                new AccessSecretRequest(new AccessSecretRequirements
                                {
                                    SecretId = secret.SecretId,
                                    SecretServerUrl = secret.ServerUrl,
                                    TicketNumber = secret.AccessSecretRequest.TicketNumber,
                                    TicketSystemId = secret.AccessSecretRequest.TicketSystemId
                                }), _configurationManager.GetSecretServerSiteCookies(secret.ServerUrl),
                                CancellationToken.None);
                        }
                    }
                    catch (WebPasswordSecretAccessGenericErrorException e)
                    {
                        throw new WebPasswordsWebClientException(_localization.Format("AccessSecretError"), e, e.ClientException);
                    }
                }
                else
                {
                    throw;
                }
            }

            if (secretAccessResponse.HasError)
            {
                var error = secretAccessResponse.Error;

                if (error == AccessSecretError.AccessRequestNeeded)
                {
                    var description = secretAccessResponse.ErrorDescription;
                    var options = new AccessRequestOptions(secret.SecretId, secret.ServerUrl, description.AllowsAccessRequestCheckbox);
                    await Mvx.IoCProvider!.Resolve<IMvxNavigationService>().Navigate<AccessRequestViewModel, AccessRequestOptions>(options);

                    var result = await options.TaskCompletionSource.Task;
                    var justification = result?.Justification;
                    var durationMinutes = result?.DurationMinutes;
                    if (justification == null && durationMinutes == null)
                        throw new WebPasswordsException(WebPasswordsError.UserCancelWithoutShowingError, "User cancel justification needed.");


                    AccessSecretRequest request;

                    if (secret.OidcBearer is not null)
                    {
                        request = new OidcAccessSecretRequestWithJustification(new AccessSecretRequirementsWithJustification
                        {
                            SecretServerUrl = secret.ServerUrl,
                            SecretId = secret.SecretId,
                            AccessJustification = justification,
                            AccessReasonId = secret.AccessSecretRequest.AccessReasonId,
                            DurationMinutes = durationMinutes,
                            TicketNumber = secret.AccessSecretRequest.TicketNumber,
                            TicketSystemId = secret.AccessSecretRequest.TicketSystemId,
                            OidcBearer = secret.OidcBearer,
                            IsRequestForCurrentUser = secret.AccessSecretRequest.RequestForCurrentUser
                        });
                    }
                    else
                    {
                        request = new AccessSecretRequestWithJuistfication (new AccessSecretRequirementsWithJustification
                        {
                            SecretServerUrl = secret.ServerUrl,
                            SecretId = secret.SecretId,
                            AccessJustification = justification,
                            AccessReasonId = secret.AccessSecretRequest.AccessReasonId,
                            DurationMinutes = durationMinutes,
                            TicketNumber = secret.AccessSecretRequest.TicketNumber,
                            TicketSystemId = secret.AccessSecretRequest.TicketSystemId,
                            OidcBearer = secret.OidcBearer,
                            RequestForCurrentUser = secret.AccessSecretRequest.RequestForCurrentUser
                        });
                    }

                    secretAccessResponse = await secretProvider.AccessSecretAsync(request, _configurationManager.GetSecretServerSiteCookies(secret.ServerUrl), CancellationToken.None);

                    switch (secretAccessResponse.Error)
                    {
                        case AccessSecretError.NoError:
                            break;

                        case AccessSecretError.UnableToAutoRelease:
                            var result2 = await Mvx.IoCProvider!.Resolve<IMvxNavigationService>().Navigate<SecretCheckoutViewModel, bool>();

                            if (!result2)
                                throw new WebPasswordsException(WebPasswordsError.SecretServerAccessDenied,
                                    "User could not manually release secret server secret"); break;

                        case AccessSecretError.AccessRequestNeeded:
                            throw new WebPasswordsException(WebPasswordsError.UserCancelWithoutShowingError,
                               "access request is still needed");

                        default:

                            var logMessage = _localization.Format("AccessSecretError") + error.GetDescription(_localization);
                            if (secretAccessResponse.ErrorString != null)
                            {
                                var localizedErrorString = _localization.Format(secretAccessResponse.ErrorString, new StringDictionary {{"appName", _localization.Format("AppName")}});
                                logMessage = logMessage + " | " + localizedErrorString;

                            }

                            _logger.LogError($"Secret Server Access Error: Secret Id: {secret.SecretId}, Error Code: {error:D} Text: {logMessage}");
                            throw new WebPasswordsException(WebPasswordsError.UnknownWebPasswordsError, logMessage);
                    }
                }
                else
                {
                    if (error is AccessSecretError.ChallengeResponseNeeded or AccessSecretError.RiskForceAccessChallengeNeeded)
                    {
                        secretAccessResponse = await UnlockSecret(secret, error);
                    }
                    else
                    {
                        var logMessage = _localization.Format("AccessSecretError") + error.GetDescription(_localization);
                        if (secretAccessResponse.ErrorString != null)
                        {
                            var localizedErrorString =
                                _localization.Format(secretAccessResponse.ErrorString,
                                    new StringDictionary {{"appName", _localization.Format("AppName")}});
                            logMessage = logMessage + " | " + localizedErrorString;
                        }

                        _logger.LogError(
                            $"Secret Server Access Error: Secret Id: {secret.SecretId}, Error Code: {error:D} Text: {logMessage}");
                        throw new WebPasswordsException(WebPasswordsError.UnknownWebPasswordsError, logMessage);
                    }
                }
            }

            var response = new SecretServerSecret(secret.ServerUrl,
                secretAccessResponse.SecretItem.GetValue(FieldDefinition.USERNAME),
                secretAccessResponse.SecretItem.GetValue(FieldDefinition.PASSWORD),
                secretAccessResponse.SecretId, secretAccessResponse.SecretName, secretAccessResponse.SecretTemplateName, Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), Models.SecretType.Password, secret.AccessSecretRequest, secret.OidcBearer);
            return response;
        }
#endif

        public void StopWatchingCheckoutTimer()
        {
            StopWatchingCheckoutTimerInner();
        }

#if CORE_OTHER_VERSION // written against another version of the Secret Server client (OIDC/MFA web flows, WebPasswords web client, SecretServerSecret.ServerUrl/SecretId/AccessSecretRequest): the 001 data provider parts hold these members
        private string? GetPCloudHelpersAppKey(SecretData secretAccessResponse)
        {
            return secretAccessResponse.Properties?.FirstOrDefault(p => p.DisplayName == "pCloud MobileApp Key")?.Value;
        }

        private async Task<SecretRepository> GetSecretRepository(string id)
        {
            var secretRepositories = await _secretRepositoriesProvider.GetSecretRepositories();
            return secretRepositories.First(r => r.Id == id);
        }

        public async Task CheckinSecret(SecretServerSecret secret)
        {
            var secretProvider = _iocContainer.Resolve<ISecretServerDataProvider>();
            await secretProvider.CheckinSecretRequestAsync(secret.ServerUrl, secret.SecretId);
        }

        public async Task<SecretCheckOutExtensionResponse> ExtendCheckoutSecret(SecretServerSecret secret)
        {
            var secretProvider = _iocContainer.Resolve<ISecretServerDataProvider>();
            return await secretProvider.ExtendCheckoutSecretRequestAsync(secret.ServerUrl, secret.SecretId);
        }

        public async Task<SecretData> AccessSecret(SecretServerSecret secret)
        {
            var r = await AccessMultipleSecretsApi(new[] {secret.SecretId}, secret.ServerUrl);
            SecretData? result = null;
            foreach (var (secretId, resultAccess) in r)
            {
                if (secretId == secret.SecretId)
                    result = resultAccess;
            }

            if (result == null)
                throw new WebPasswordsException(WebPasswordsError.UnknownWebPasswordsError, $"secret {secret} is not returned");

            return result;
        }

        private async Task<SecretData> AccessSecretInner(SecretServerSecret secret)
        {
            if (!Mvx.IoCProvider!.TryResolve(out IMvxNavigationService _))
                throw new MvxIoCResolveException($"Can't resolve the type {typeof(IMvxNavigationService)}");

            var secretAccessResponse = await AccessMultipleSecretsApi(new[] { secret.SecretId }, secret.ServerUrl);

            var error = secretAccessResponse[0].Item2.Error;
            if (error == AccessSecretError.NoError)
            {
                return secretAccessResponse[0].Item2;
            }

            if (error == AccessSecretError.AccessRequestNeeded)
            {
                var description = secretAccessResponse[0].Item2.ErrorDescription;
                var options = new AccessRequestOptions(secret.SecretId, secret.ServerUrl, description.AllowsAccessRequestCheckbox);
                await Mvx.IoCProvider!.Resolve<IMvxNavigationService>().Navigate<AccessRequestViewModel, AccessRequestOptions>(options);

                var result = await options.TaskCompletionSource.Task;
                var justification = result?.Justification;
                var durationMinutes = result?.DurationMinutes;
                if (justification == null && durationMinutes == null)
                    throw new WebPasswordsException(WebPasswordsError.UserCancelWithoutShowingError, "User cancel justification needed.");
                
                IList<BaseAccessSecretRequestModel> requests;
                if (secret.OidcBearer is not null)
                {
                    requests = new BaseAccessSecretRequestModel[]
                            {new OidcAccessSecretRequestWithJustification(new AccessSecretRequirementsWithJustification
                            {
                                SecretServerUrl = secret.ServerUrl,
                                SecretId = secret.SecretId,
                                AccessJustification = justification,
                                AccessReasonId = secret.AccessSecretRequest.AccessReasonId,
                                DurationMinutes = durationMinutes,
                                TicketNumber = secret.AccessSecretRequest.TicketNumber,
                                TicketSystemId = secret.AccessSecretRequest.TicketSystemId,
                                OidcBearer = secret.OidcBearer,
                                IsRequestForCurrentUser = secret.AccessSecretRequest.RequestForCurrentUser
                            })};
                }
                else
                {
                    requests = new BaseAccessSecretRequestModel[]
                        {new AccessSecretRequestWithJuistfication (new AccessSecretRequirementsWithJustification
                        {
                            SecretServerUrl = secret.ServerUrl,
                            SecretId = secret.SecretId,
                            AccessJustification = justification,
                            AccessReasonId = secret.AccessSecretRequest.AccessReasonId,
                            DurationMinutes = durationMinutes,
                            TicketNumber = secret.AccessSecretRequest.TicketNumber,
                            TicketSystemId = secret.AccessSecretRequest.TicketSystemId,
                            OidcBearer = secret.OidcBearer,
                            RequestForCurrentUser = secret.AccessSecretRequest.RequestForCurrentUser
                        })};
                }
                var secretAccessResult = await AccessMultipleSecretsApi(requests,
                    secret.ServerUrl);

                switch (secretAccessResult[0].Item2.Error)
                {
                    case AccessSecretError.NoError:
                        return secretAccessResult[0].Item2;
                    case AccessSecretError.UnableToAutoRelease:
                        var result2 = await Mvx.IoCProvider!.Resolve<IMvxNavigationService>().Navigate<SecretCheckoutViewModel, bool>();

                        if (!result2)
                            throw new WebPasswordsException(WebPasswordsError.SecretServerAccessDenied,
                                "User could not manually release secret server secret");
                        return await AccessSecretInner(secret);
                    case AccessSecretError.AccessRequestNeeded:
                        throw new WebPasswordsException(WebPasswordsError.UserCancelWithoutShowingError,
                            "access request is still needed");
                    default:

                        var logMessage = secretAccessResult[0].Item2.Error.GetDescription(_localization);
                        if (secretAccessResult[0].Item2.ErrorString != null)
                        {
                            var localizedErrorString = _localization.Format(secretAccessResult[0].Item2.ErrorString, new StringDictionary {{"appName", _localization.Format("AppName")}});
                            logMessage = logMessage + " | " + localizedErrorString;

                        }
                        
                        _logger.LogError($"Secret Server Access Error: Secret Id: {secret.SecretId}, Error Code: {error:D} Text: {logMessage}");
                        throw new WebPasswordsException(WebPasswordsError.UnknownWebPasswordsError, logMessage);
                }
            }

            if (error is AccessSecretError.ChallengeResponseNeeded or AccessSecretError.RiskForceAccessChallengeNeeded)
            {
                return await UnlockSecret(secret, error);
            }

            {
                var logMessage = error.GetDescription(_localization);
                if (secretAccessResponse[0].Item2.ErrorString != null)
                {
                    var localizedErrorString = _localization.Format(secretAccessResponse[0].Item2.ErrorString, new StringDictionary {{"appName", _localization.Format("AppName")}});
                    logMessage = logMessage + " | " + localizedErrorString;

                }
                
                _logger.LogError($"Secret Server Access Error: Secret Id: {secret.SecretId}, Error Code: {error:D} Text: {logMessage}");
                throw new WebPasswordsException(WebPasswordsError.UnknownWebPasswordsError, logMessage);
            }
        }

        public Task<SecretData> UnlockSecret(SecretServerSecret secret, AccessSecretError accessSecretError)
        {
            return UnlockSecret(secret, accessSecretError, true);
        }

        private async Task<SecretData> UnlockSecret(SecretServerSecret secret, AccessSecretError accessSecretError, bool goToMfaPage)
        {
            var repository = await GetSecretRepository(secret.RepositoryId);
            StopWatchingCheckoutTimer();

            if (goToMfaPage)
                return await AccessSecretUnlock(secret, repository);

            return await ApproveSecretUnlock(secret, repository);
        }

        public async Task<SecretData> CancelSecretAccessRequest(SecretServerSecret secret)
        {
            await CancelSecretAccessRequestInner(secret, await GetSecretRepository(secret.RepositoryId), false);
            var r = await AccessMultipleSecretsApi(new[] {secret.SecretId}, secret.ServerUrl);
            SecretData? result = null;
            foreach (var (secretId, resultAccess) in r)
            {
                if (secretId == secret.SecretId)
                    result = resultAccess;
            }

            if (result == null)
                throw new WebPasswordsException(WebPasswordsError.UnknownWebPasswordsError, $"secret {secret} is not returned");

            return result;
        }

        private async Task<SecretData> CancelSecretAccessRequestInner(SecretServerSecret secret, SecretRepository repository, bool followToSecret)
        {
            var secretAccessResponse = await AccessMultipleSecretsApi(new[] {secret.SecretId}, secret.ServerUrl);

            var secretAccessResult =
                await AccessMultipleSecretsApi(
                    new BaseAccessSecretRequestModel[]
                    {new CancelAccessSecretRequest(new CancelAccessSecretRequirements
                    {
                        SecretServerUrl = secret.ServerUrl,
                        SecretId = secret.SecretId,
                        ExpirationDate = secret.AccessSecretRequest.ExpirationDate,
                        OidcBearer = secret.OidcBearer
                    })}, secret.ServerUrl);

            if (secretAccessResult[0].Item2.Error == AccessSecretError.NoError)
            {
                return secretAccessResult[0].Item2;
            }

            {
                var error = secretAccessResult[0].Item2.Error;
                _logger.LogError($"Secret Server Access Error: Secret Id: {secret.SecretId}, Error Code: {error:D} Text: {error.GetDescription(_localization)}");
                throw new WebPasswordsException(WebPasswordsError.UnknownWebPasswordsError, $"{error.GetDescription(_localization)}");
            }
        }

        private StringDictionary ParseString(string data)
        {
            var d = new StringDictionary();
            foreach (var row in data.Split(new[] {'&', '='}).Select((s, i) => new {Value = s, Index = i}).ToLookup(x => x.Index / 2, x => $"{x.Value ?? ""}"))
            {
                d.Add(row.First(), row.Skip(1).First());
            }

            return d;
        }

        private async Task<SecretData> ChallengeMfaSecretInner(SecretServerSecret data, SecretRepository repository,
            bool followToSecret)
        {
            var requests = new { data.Data.Profile.RequestData };
            var parsedRequest = ParseString(requests.RequestData);
            var pversion = parsedRequest["pversion"];
            var invokeMode = parsedRequest["invokeMode"];
            var propertyName = parsedRequest["propertyName"];
            var method = TwoFaType.Google.GetEnumMemberAttrValue();

            var resultMethodRequired = await _iocContainer.Resolve<IMvxNavigationService>()
                .Navigate<MfaMethodSelectionViewModel, StringDictionary, MfaMethodSelectionResult>(parsedRequest);
            if (resultMethodRequired is not { } result)
                throw new WebPasswordsException(WebPasswordsError.UserCancelWithoutShowingError, "user didn't enter required mfa code");

            var successfulOperation = TwoFaStepsStatus.Valid.GetEnumMemberAttrValue();
            var failedOperation = TwoFaStepsStatus.Invalid.GetEnumMemberAttrValue();
            var postPresetSend = TwoFaPostPresetSend.GetEnumMemberAttrValue();
            var postanswer = "0";
            var mailPostPresetSend = data.Data.MfaBasedData.EmailPostPresetSend;
            var mailPostAnswer = data.Data.MfaBasedData.EmailPostAnswer;
            if (result.MethodType != MethodType.GoogleAuthenticator && postPresetSend == ((int)TwoFaType.Email).ToString())
            {
                postanswer = mailPostAnswer;
                parsedRequest["post_answer"] = postanswer;
                postPresetSend = mailPostPresetSend;
            }
            var validationRequest = new ValidateMfaRequest(repository.BaseUrl, pversion, data.Data.Profile.Username, data.WebSession!.Id,
                result.MfaCode, successfulOperation, failedOperation, invokeMode, propertyName, method, postPresetSend,
                data.Data.MfaData.Domain, data.Data.MfaData.TfaSid, postanswer, result.MethodType == MethodType.GoogleAuthenticator);
            var client = _iocContainer.Resolve<ISecServerClient>();
            var mfaResult = await client.ValidateMfaAsync(repository.BaseUrl, data.Data, null, null, validationRequest);
            if (!mfaResult.IsSuccessful || mfaResult.StatusCode != (int)ValidateMfaResponse.MfaLoginResult.Validated)
            {
                throw new WebPasswordsException(WebPasswordsError.InvalidMfaCode, "Invalid Security code");
            }
            if (!followToSecret)
                return null;
            var pcloud_HelpersAppKey = GetPCloudHelpersAppKey(data.Data);
            var secretData = new SecretData();
            try
            {
                secretData = await GetSecret(data.SecretId, repository, pcloud_HelpersAppKey, secretData);
            }
            catch (WebPasswordsSecretTimeoutException ex)
            {
                _logger.LogInformation($"WIZARD: TimeoutException requesting secret on '{Thread.CurrentThread.ManagedThreadId}','{Thread.CurrentThread.Name}' Thread.", ex);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogInformation($"WIZARD: UnknownException requesting secret on '{Thread.CurrentThread.ManagedThreadId}','{Thread.CurrentThread.Name}' Thread.", ex);
                throw new WebPasswordsException(WebPasswordsError.UnknownWebPasswordsError, "UnexpectedError");
            }

            return secretData;
        }

        public async Task ChallengeMfaSecret(SecretServerSecret secret)
        {
            var r = await AccessMultipleSecretsApi(new[] { secret.SecretId }, secret.ServerUrl);
            SecretData? result = null;
            foreach (var (secretId, resultAccess) in r)
            {
                if (secretId == secret.SecretId)
                    result = resultAccess;
            }

            if (result == null)
                throw new WebPasswordsException(WebPasswordsError.UnknownWebPasswordsError, $"secret {secret} is not returned");
        }

        private async Task<SecretData> GetSecret(string data, SecretRepository repository,
            string? pcloudHelpersAppKey, SecretData secretData)
        {
            try
            {
                var aresult = await AccessMultipleSecretsApi(new[] { data }, repository.Id);
                
                foreach (var (_, restClientResponse) in aresult)
                {
                    if (restClientResponse.HasError)
                    {
                        _logger.LogInformation("WIZARD: TimeoutException Handling response on current Thread.");
                        throw new Exception();
                    }

                    secretData = restClientResponse;
                }
            }
            catch (WebPasswordsSecretTimeoutException timeoutException)
            {
                _logger.LogInformation($"WIZARD: TimeoutException requesting secret on '{Thread.CurrentThread.ManagedThreadId}','{Thread.CurrentThread.Name}' Thread.", timeoutException);
                throw;
            }
            catch (Exception)
            {
                _logger.LogInformation($"WIZARD: UnknownException requesting secret on '{Thread.CurrentThread.ManagedThreadId}','{Thread.CurrentThread.Name}' Thread.");
                throw new WebPasswordsException(WebPasswordsError.UnknownWebPasswordsError);
            }

            if (pcloudHelpersAppKey != null)
            {
                var mappingByCsv = await CsvDecode<SecretAccessResponseCsvMap, SecretAccessResponseCsv>(secretData.ToDelimitedString());
                secretData = new AccessSecretResponseWizardModel(data, mappingByCsv);
                secretData.Properties = new List<SecretProperty>();
                foreach (var (key, value) in secretData.GetPropertyDictionary())
                {
                    var secretProperty = new SecretProperty
                    {
                        DisplayName = key,
                        Value = value
                    };
                    secretData.Properties.Add(secretProperty);
                }
            }


            if (secretData.Properties is { Count: > 0 })
            {
                return secretData;
            }

            _logger.LogInformation("WIZARD: UnknownException Handling response on current Thread.");
            throw new WebPasswordsException(WebPasswordsError.UnknownWebPasswordsError);
        }

        private async Task<SecretData> ApproveSecretUnlock(SecretServerSecret secret, SecretRepository repository)
        {
            var messager = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            var timer = await AccessSecretInner(secret);
            messager.Publish(new CheckoutTimerChangedMessage(this, timer.Expiration, timer.StatusText));
            WatchForCheckoutTimer(secret, timer);
            return timer!;
        }

        private async Task<SecretData> AccessSecretUnlock(SecretServerSecret secret, SecretRepository repository)
        {
            var closingToken = Mvx.IoCProvider!.Resolve<ISecretServerDataProvider>().OnSessionClosing.Token;
            var cts = new CancellationTokenSource();
            using (closingToken.Register(() => cts.Cancel()))
            {
                while (true)
                {
                    var request = new StringDictionary
                    {
                        {"secretServerUrl", repository.BaseUrl},
                        {"secretId", secret.SecretId},
                        {"returnSecret", "false"}
                    };
                    UnlockSecretRequest unlockSecretRequest = new(new FieldSet(request), secret.ServerUrl);

                    var messager = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                    var pendingSecretData = await _iocContainer.Resolve<ISecretServerDataProvider>().AccessSecretAsync(unlockSecretRequest,
                        _configurationManager.GetSecretServerSiteCookies(secret.ServerUrl), cts.Token);

                    messager.Publish(new CheckoutTimerChangedMessage(this, pendingSecretData.Expiration,
                        pendingSecretData.StatusText));


                    var isPending = pendingSecretData.SecretItem.IsClosed;
                    if (pendingSecretData.SecretItem.ClosedStatus == SecretClosedStatus.AccessApproved.GetEnumMemberAttrValue())
                    {
                        messager.Publish(new CheckoutTimerChangedMessage(this, pendingSecretData.Expiration,
                            pendingSecretData.StatusText));
                    }
                    else if (!isPending)
                    {
                        var timer = await AccessSecretInner(secret);
                        messager.Publish(new CheckoutTimerChangedMessage(this, timer.Expiration, timer.StatusText));
                        WatchForCheckoutTimer(secret, timer);
                        return timer;
                    }
                    
                    if (cts.IsCancellationRequested)
                    {
                        throw new OperationCanceledException("Access secret unlock was canceled by user" + (closingToken.IsCancellationRequested?" or session closing":""));
                    }

                    await Task.Delay(TimeSpan.FromSeconds(3), cts.Token);
                }
            }
        }

        private async Task<SecretData> AccessSecretInnerMfa(SecretServerSecret secret, SecretRepository repository,
            bool followToSecret = false)
        {
            var request = new AccessSecretWizardRequirements
            {
                SecretId = secret.SecretId,
                TicketNumber = secret.AccessSecretRequest.TicketNumber,
                TicketSystemId = secret.AccessSecretRequest.TicketSystemId
            };
            var secretAccessRequest = new AccessSecretWizardRequest(request);

            var (parsedRequest, requests) = await _iocContainer.Resolve<ISecretServerDataProvider>().AccessSecretWizardAsync(repository, secretAccessRequest);

            if (!followToSecret)
                return requests;
            var result = await _iocContainer.Resolve<IMvxNavigationService>()
                .Navigate<MfaMethodSelectionViewModel, StringDictionary, MfaMethodSelectionResult>(parsedRequest);
            if (result is not { } resultModel)
                throw new WebPasswordsException(WebPasswordsError.UserCancelWithoutShowingError, "user didn't enter required mfa code");

            var successfulOperation = TwoFaStepsStatus.Valid.GetEnumMemberAttrValue();
            var failedOperation = TwoFaStepsStatus.Invalid.GetEnumMemberAttrValue();
            var postPresetSend = TwoFaPostPresetSend.GetEnumMemberAttrValue();
            var postanswer = "0";
            var mailPostPresetSend = requests.Data.MfaBasedData.EmailPostPresetSend;
            var mailPostAnswer = requests.Data.MfaBasedData.EmailPostAnswer;
            if (resultModel.MethodType != MethodType.GoogleAuthenticator)
            {
                if (postPresetSend == ((int)TwoFaType.Email).ToString())
                {
                    postanswer = mailPostAnswer;
                    postPresetSend = mailPostPresetSend;

                    parsedRequest["post_answer"] = postanswer;
                }
            }
            var validationRequest = new ValidateMfaRequest(repository.BaseUrl, parsedRequest["pversion"], requests.Data.Profile.Username, requests.WebSession!.Id,
                resultModel.MfaCode, successfulOperation, failedOperation, parsedRequest["invokeMode"], parsedRequest["propertyName"], TwoFaType.Google.GetEnumMemberAttrValue(), postPresetSend,
                requests.Data.MfaData.Domain, requests.Data.MfaData.TfaSid, postanswer, resultModel.MethodType == MethodType.GoogleAuthenticator);
            var client = _iocContainer.Resolve<ISecServerClient>();
            var mfaResult = await client.ValidateMfaAsync(repository.BaseUrl, requests.Data, null, null, validationRequest);
            if (!mfaResult.IsSuccessful || mfaResult.StatusCode != (int)ValidateMfaResponse.MfaLoginResult.Validated)
            {
                throw new WebPasswordsException(WebPasswordsError.InvalidMfaCode, "Invalid Security code");
            }
            var pcloud_HelpersAppKey = GetPCloudHelpersAppKey(requests.Data);
            var secretData = new SecretData();
            try
            {
                secretData = await GetSecret(secret.SecretId, repository, pcloud_HelpersAppKey, secretData);
            }
            catch (WebPasswordsSecretTimeoutException ex)
            {
                _logger.LogInformation($"WIZARD: TimeoutException requesting secret on '{Thread.CurrentThread.ManagedThreadId}','{Thread.CurrentThread.Name}' Thread.", ex);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogInformation($"WIZARD: UnknownException requesting secret on '{Thread.CurrentThread.ManagedThreadId}','{Thread.CurrentThread.Name}' Thread.", ex);
                throw new WebPasswordsException(WebPasswordsError.UnknownWebPasswordsError, _localization.Format("UnexpectedError"));
            }

            return secretData!;
        }
#endif

        #region CSV Parsing

        private Task<T2?> CsvDecode<T, T2>(string delimitedSecretString)
            where T : ClassMap
            where T2 : class
        {
            using var textReader = new StringReader(delimitedSecretString);
            using var csvReader = new CsvReader(textReader, System.Globalization.CultureInfo.InvariantCulture);
            csvReader.Context.RegisterClassMap<T>();
            var records = csvReader.GetRecords<T2>();
            return Task.FromResult(records.FirstOrDefault());
        }

        #endregion

        #region ChallengeProtection

        private void WatchForCheckoutTimer(SecretServerSecret secret, SecretData secretData)
        {
            _logger.LogDebug("Stop Watching Checkout Timer: Before Timer Check with id '{0}'", secret.Id);

            if (secret.Id != _secretAccess?.Item1.Id)
            {
                StopWatchingCheckoutTimerInner();
                
                _cts = new CancellationTokenSource();

                _hasTimerBeenStopped = false;
                _secretAccess = new Tuple<SecretServerSecret, SecretData>(secret, secretData);

                _logger.LogDebug("Stop Watching Checkout Timer: Watch For Checkout Timer called with id '{0}'", secret.Id);
                SecretServerSecretCheckoutLoop();
            }
        }

        private void StopWatchingCheckoutTimerInner()
        {
            _logger.LogDebug("Stop Watching Checkout Timer: DoStopWatchingCheckoutTimer called with id '{0}'", _secretAccess?.Item1.Id);

            _cts?.Cancel();
            _secretAccess = null;
            _hasTimerBeenStopped = true;

            _logger.LogDebug("Stop Watching Checkout Timer: DoStopWatchingCheckoutTimer finished with id '{0}'", _secretAccess?.Item1?.Id);
        }

#if CORE_OTHER_VERSION // written against another version of the Secret Server client (OIDC/MFA web flows, WebPasswords web client, SecretServerSecret.ServerUrl/SecretId/AccessSecretRequest): the 001 data provider parts hold these members
        private async Task CheckTimerSessionPasswordsAsync()
        {
            var secret = _secretAccess?.Item1;
            if (secret == null)
                return;

            var (_, apiVersion) = _configurationManager.IsLegacySecretServer(secret.ServerUrl);
            
            var secretDataProvider = _iocContainer.Resolve<ISecretServerDataProvider>();
            
            await secretDataProvider.PollTimerSessionPasswordsAsync(secret, apiVersion, _cts.Token, 
                async result =>
                {
                    _logger.LogDebug("Stop Watching Checkout Timer: CheckTimerSessionPasswords callback finished with id '{0}'", _secretAccess?.Item1.Id);
                    StopWatchingCheckoutTimer();
                    await AccessSecretInner(secret);
                });
        }
#endif

        private void OnSessionClosingOrTerminating()
        {
            _logger.LogDebug("Stop Watching Checkout Timer: " +
                             "Before call OuserClosingSession with id '{0}'.", 
                _secretAccess?.Item1.Id);

            StopWatchingCheckoutTimerInner();
        }
        #endregion

    }
}
