/*
 * Two command handlers for the explorer view. One exports the current single or multiple selection
 * to a file chosen in a dialog. The other extends the checkout of the selected Secret Server
 * secret and then refreshes that item from newly accessed secret data. Both hold an app wait state
 * for the length of their work. Both are async void, so no caller can await them or catch their
 * exceptions, and each one reports its own failures through errorProcessingManager. The checkout
 * handler silently drops cancellation and unpublished-connection exceptions, and turns a
 * single-entry model state from a bad request into a line-per-message error.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
// using Fluent.Extensions; (no part holds this namespace/type)
using Dratanor.ConnectionManager.Common.Enums;
using Dratanor.ConnectionManager.Common.Models;
// using Dratanor.ConnectionManager.Common.Models.Models; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Common.Providers;
using Dratanor.ConnectionManager.Common.Providers.AWS.Responses;
using Dratanor.ConnectionManager.Common.Providers.AzureVaultKeys.Responses;
using Dratanor.ConnectionManager.Common.Providers.EntraId.Responses;
using Dratanor.ConnectionManager.Common.Providers.GoogleCloud.Responses;
using Dratanor.ConnectionManager.Common.Providers.HashiCorp.Responses;
using Dratanor.ConnectionManager.Common.Providers.Swimlane.Responses;
using Dratanor.ConnectionManager.Core.Dialogs.EntitySecuritySettings.Events;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Interactions.SynchronizeCredential;
using Dratanor.ConnectionManager.Core.ViewModels.Items;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.Enumerations;
using Dratanor.ConnectionManager.Core.Exceptions;
// using Dratanor.ConnectionManager.Core.Interactions.DisabledFeature.Common; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.Interactions.DisabledFeature.Models;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Navigation;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using Dratanor.ConnectionManager.LocalStorage.Interfaces;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Dratanor.ConnectionManager.SecretServer.Enumerations;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
// using Group = Dratanor.ConnectionManager.Common.Models.Group; (names a type no part holds; unused here)
using MvvmCross;
using Rebex.Security.Certificates;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Plugin.Messenger;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Tabs;
using System.Collections.Concurrent;
using Dratanor.ConnectionManager.Core.Managers.PamConnectionLauncher;
using Dratanor.ConnectionManager.Core.Managers.PamConnectionLauncher.Interfaces;
using Dratanor.ConnectionManager.Core.Managers.Reminders;
using Dratanor.ConnectionManager.Core.Managers.Storage;
using Dratanor.ConnectionManager.Core.Applications;
using Dratanor.ConnectionManager.Core.Managers.ApplicationUpdater.Interfaces;
using Dratanor.ConnectionManager.Core.Providers.Identity.Models;
// using Dratanor.ConnectionManager.Core.Providers.Identity.Models.PAM.Client; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.SecretServer.Models;
// using Item = Dratanor.ConnectionManager.SecretServer.Models.Item; (names a type no part holds; unused here)
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Security.Cryptography;
using System.Text;
using Dratanor.ConnectionManager.Common.Utils;
// using Dratanor.ConnectionManager.Core.Managers.Application; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Core.Managers.Storage.Models;
using Dratanor.ConnectionManager.Core.Messages.TerminalTab;
using Dratanor.ConnectionManager.Core.Navigation.Interfaces;
using Dratanor.ConnectionManager.Core.Services.PamProcess;
using Dratanor.ConnectionManager.Core.Services.PamProcess.Models;
using Dratanor.ConnectionManager.Core.Utils.ScriptsExporter;
using Dratanor.ConnectionManager.Core.Utils.ScriptsExporter.Models;
using Dratanor.ConnectionManager.Core.Utils.SecretDataConverters;
using Dratanor.ConnectionManager.SecretServer.BaseAPI.Extensions;
// using Utilities.WindowsToolKit.Errors.Constants; (no part holds this namespace/type)
using Dratanor.ConnectionManager.Common.Models.SequencesData;
using Dratanor.ConnectionManager.Core.Managers.Sequences.Models;
using Dratanor.ConnectionManager.Core.Providers.Search.Models;
using Dratanor.ConnectionManager.WebPasswords.Common.Models;
// using Dratanor.ConnectionManager.Common.Models.SecretServer; (no part holds it; a namespace of this name would hide another one the file names)
using Constants = Dratanor.ConnectionManager.Common.Constants;
// using Dratanor.ConnectionManager.Core.Interactions.Settings; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Core.Managers.GlobalStateUpdater;
using Dratanor.ConnectionManager.Core.Managers.PamLastLoginChangedProcessor;
using Dratanor.ConnectionManager.Core.Providers.Auth;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer.CheckOut;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer.Folders;
// using Utilities.ExceptionHandling; (no part holds this namespace/type)
using Dratanor.ConnectionManager.Core.Constants;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        /// <summary>
        /// Exports either the one selected item or the whole multi-selection. The dialog title name
        /// comes from selectedItem when it is set, otherwise from the first of selectedItems. If
        /// both are empty, First throws, and the general catch below shows that message to the
        /// user.
        /// </summary>
        protected async void ExportSelectedItemAction()
        {
            try
            {
                // The wait state is disposed when the using block ends, so it is released on
                // success, on cancel and on any thrown exception.
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    var request = new ExportEntityRequest()
                    {
                        EntityName = (selectedItem ?? selectedItems.First()).Name
                    };
                    // The dialog response carries the confirmation flag, the target path and
                    // whether the password should be included. When Result is false, nothing is
                    // written.
                    var result = await navigationService.Navigate<ExportEntityDialogViewModel, ExportEntityRequest, ExportEntityResponse>(request);
                    if (result.Result)
                    {
                        var fileLocation = result.Path;
                        var options = new ExportOptions
                        {
                            ExportPassword = result.IsExportPassword
                        };
                        // A single selection exports its own Entity directly. The bulk path
                        // instead gathers the entities through GetItemsForBulkCommand and passes
                        // only the first element of the returned tuple.
                        if (selectedItem != null)
                            await ExportImportLocalStorage.Export(fileLocation, selectedItem.Entity, options);
                        else
                        {
                            var itemsInfo = await GetItemsForBulkCommand();
                            await ExportImportLocalStorage.Export(fileLocation, itemsInfo.Item1, options);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is shown to the user before the full exception is logged at error
                // level.
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError("Unhandled exception in ExportSelectedItemAction: {Ex}", ex);
            }
        }

        /// <summary>
        /// Extends the checkout of the selected secret and refreshes its view model in place. The
        /// 'as' casts yield null when the selection is not a SecretServerSecretViewModel or its
        /// Secret is not a SecretServerSecret. The later member access then throws inside the try
        /// and is reported by the general catch.
        /// </summary>
        protected async void ExtendCheckoutAction()
        {
            var viewModel = selectedItem as SecretServerSecretViewModel;
            try
            {
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    var secret = viewModel.Secret as SecretServerSecret;

                    // ConfigureAwait(false) lets the rest of the method continue off the captured
                    // context. So AccessSecret, the mapping and the property-change notification
                    // may run on a thread-pool thread.
                    await secretManager.ExtendCheckoutSecret(secret).ConfigureAwait(false);

                    // The secret is read again after the extension, so the view model receives the
                    // server's state as it stands after the checkout change.
                    var secretData = await secretManager.AccessSecret(secret);

                    // AutoMapper writes onto the existing view model instance rather than creating
                    // a new one, so the selection keeps the same object.
                    mapper.Map(secretData, viewModel);
                    // Raising SelectedItem makes bindings re-read the item whose properties were
                    // just changed in place.
                    await RaisePropertyChanged(nameof(SelectedItem));
                }
            }
            catch (OperationCanceledException)
            { }
            catch (ConnectionCanceledByUserException)
            { }
            catch (ConnectionUnpublishedException)
            { }
            catch (RequestBadException ex)
            {
                // A bad request is logged only at information level, because it is turned into a
                // user-facing message below.
                log.LogInformation("Bad request ExtendCheckoutAction: {Ex}", ex);

                // This applies only when ModelState is an object with exactly one property whose
                // value is an array. For example, a single property holding the array ["a","b"]
                // produces the text "a" and "b" on separate lines. Any other shape falls through
                // to the exception message.
                if (ex.BadRequestResponse.ModelState is JObject { Count: 1 } modelStates
                    && modelStates.First is JProperty { Count: 1 } modelState
                    && modelState.First is JArray modelStateValues)
                {
                    var errorMessages = new StringBuilder();
                    foreach (var message in modelStateValues)
                    {
                        // Each array entry's ToString is used as-is, one entry per line.
                        errorMessages.AppendLine(message.ToString());
                    }

                    await errorProcessingManager.ShowErrorMessageToUser(errorMessages.ToString());
                    // Returning here keeps the generic exception message from being shown as well.
                    return;
                }
                
                // This fallback covers model states that are missing, have several properties or
                // hold a non-array value.
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure, including the null casts above, is shown to the user and
                // logged with its full exception.
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError("Unhandled exception in ExtendCheckoutAction: {Ex}", ex);
            }
        }
    }
}
