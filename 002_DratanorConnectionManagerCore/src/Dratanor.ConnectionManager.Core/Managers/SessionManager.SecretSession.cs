using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Configuration;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.Core.Interfaces;
using Dratanor.ConnectionManager.Core.Configuration;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Services;
// using Rebex.SshShell; (nothing of it is used here)
using Dratanor.ConnectionManager.WebPasswords.Common;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
        public async Task<ISecretSession> StartSecretSession(SecretServerSecret secret,
            SecretLauncher launcher = null,
            string promptFieldValue = null)
        {
            SecretLauncher selectedLauncher = launcher ?? secret.SelectedLauncher;
            int? siteId = null;

            if (selectedLauncher == null)
            {
                if ((secret.Launchers == null) || (secret.Launchers.Count == 0))
                    throw new InvalidOperationException();

                List<SecretLauncher> launchers = 
                    (secret.IsBulkOpen) && (secret.BulkOpenContext.Group != null)
                    ? secret.Launchers.Where(l => l.Type == Dratanor.ConnectionManager.Common.Constants.SecretType.Ssh).ToList()
                    : secret.Launchers;

                if (launchers.Count == 0)
                    throw new OperationCanceledException();

                if (launchers.Count == 1)
                {
                    selectedLauncher = launchers[0];
                }
                else
                {
                    var request = new SelectSecretLauncherRequest()
                    {
                        Launchers = launchers,
                        SecretName = secret.Name,
                        IsBulkOpen = secret.IsBulkOpen,
                    };

                    SelectSecretLauncherResponse selectLauncherResult = null;

                    try
                    {
                        await _selectLauncherSemaphore.WaitAsync();

                        if (secret.IsBulkOpen)
                        {
                            selectedLauncher = launchers.FirstOrDefault(l => 
                                secret.BulkOpenContext.DefaultLaunchers.ContainsKey(l.Id));

                            if (selectedLauncher != null)
                            {
                                selectLauncherResult = new SelectSecretLauncherResponse()
                                {
                                    Result = true,
                                    Launcher = selectedLauncher,
                                };
                            }
                        }

                        if (selectLauncherResult == null)
                        {
                            selectLauncherResult = await _navigationService
                                .Navigate<SelectSecretLauncherDialogViewModel,
                                SelectSecretLauncherRequest, SelectSecretLauncherResponse>(request)
                                .ConfigureAwait(false);

                            if (selectLauncherResult.Result && selectLauncherResult.UseLauncherForOtherSecrets && secret.IsBulkOpen)
                            {
                                secret.BulkOpenContext.DefaultLaunchers.Add(selectLauncherResult.Launcher.Id, selectLauncherResult.Launcher);
                            }
                        }
                    }
                    finally
                    {
                        _selectLauncherSemaphore.Release();
                    }

                    if (selectLauncherResult.Result)
                    {
                        selectedLauncher = selectLauncherResult.Launcher;
                    }
                    else
                        throw new OperationCanceledException();
                }
            }

            if (selectedLauncher.IsPromptField && 
                (promptFieldValue == null))
            {
#if CORE_OTHER_VERSION // loading the prompt details of another version; the launcher holds its prompt values from the launcher list
                await PrepareLauncherPromptAsync(secret, selectedLauncher);
#endif

                var promptFieldResponse = await GetPromptFieldValue(secret, selectedLauncher, false, null, promptFieldValue, null);
                promptFieldValue = promptFieldResponse.Value;
                siteId = promptFieldResponse.SiteId;

                secret.ComputerName = string.Empty;
            }

            return await OpenSessionInternal(secret, selectedLauncher, promptFieldValue, siteId).ConfigureAwait(false);
        }

#if CORE_OTHER_VERSION // nothing calls it; written against another version (dialog and input services, prompt label on the secret, local secrets with user name and password)
        public async Task<ISecretSession> StartSecretSession(LocalSecret localSecret, SecretServerSecret secretServerSecret, bool LaunchDSV)
        {
            LaunchSecretSSTask = $"Launching local secret {localSecret.Name}";

            try
            {
                if (secretServerSecret.Launchers.Count == 0 && secretServerSecret.RequiresPrompt)
                {
                    var dialogResult = false;

                    var task = Task.Run(async () =>
                    {
                        try
                        {
                            dialogResult = await _defaultDialogService.ConfirmAsync($"Please enter {secretServerSecret.PromptFieldLabel} to launch secret", "Enter value", maskText: "No");
                            if (dialogResult)
                            {
                                var inputDialogResult = await _inputDialogService.InputAsync($"{secretServerSecret.Name} requires an additional prompt field {secretServerSecret.PromptFieldLabel} to be entered to launch the secret", "Please enter value:");
                                secretServerSecret.ComputerName = inputDialogResult.Text;
                            }
                            else
                            {
                                return;
                            }
                        }
                        catch (Exception)
                        {

                        }
                    });
                    task.Wait();
                    if (!dialogResult)
                    {
                        throw new OperationCanceledException($"Secrets with a launcher of type {secretServerSecret.SecretType} and have an additional prompt for computer name are not supported in this build of Secret Server CLI.");
                    }
                }
                secretServerSecret.SelectedLauncher = secretServerSecret.Launchers.FirstOrDefault();

                if (secretServerSecret.SelectedLauncher == null)
                {
                    if ((secretServerSecret.Launchers == null) || (secretServerSecret.Launchers.Count == 0))
                    {
                        throw new InvalidOperationException();
                    }
                }

                return await GetSecretSessionAsync(secretServerSecret, secretServerSecret.SelectedLauncher, null, localSecret.Name, localSecret.Username, localSecret.Password).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
#endif
    }
}
