/*
 * Imports RDP connection files into a secret folder, loads a secret together with its credentials,
 * and deletes repository entities. Each operation that touches a repository first creates an
 * adapter from the entity's SecretRepositoryId and then works through that adapter. Deletion runs
 * on a background task while an app wait state is held, saves the repository and then sends UI
 * notifications.
 */
namespace A;

using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Threading.Tasks;

using global::Dratanor.ConnectionManager.Common;
using global::Dratanor.ConnectionManager.Common.Interfaces;
using global::Dratanor.ConnectionManager.Common.Interfaces.Repository;
using global::Dratanor.ConnectionManager.Common.Models;
using global::Dratanor.ConnectionManager.Common.Models.Security;
using global::Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using global::Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using global::Dratanor.ConnectionManager.Core.Helpers;
using global::Dratanor.ConnectionManager.Core.Messenger;
using global::Dratanor.ConnectionManager.Core.Models;
using global::Dratanor.ConnectionManager.Core.Utils;
using global::Dratanor.ConnectionManager.ExternalStorage;
using global::Dratanor.ConnectionManager.ExternalStorage.Models;
using global::MvvmCross.Navigation;

internal partial class cd89a989e4df7e0f368342ee8f941ea66 : cc1be1dab4fe9d843a7c22a9e686e7c50
{
    //
    // Summary:
    //     Import RDP connections from file.
    public async Task ImportRdpFile(SecretFolder folder)
    {
        // Shows the RDP import dialog and waits for its response; the request carries no data of
        // its own.
        var response = await c91e7f6ca24cad2802fc679812b1387dc.Navigate<ImportRdpDialogViewModel, DummyRequest, ImportRdpResponse>(new DummyRequest());
        // A false result from the dialog stops the import with an OperationCanceledException, so
        // callers must treat cancellation as an exception.
        if (!response.Result)
        {
            throw new OperationCanceledException();
        }

        IImportReportsProvider importReportsProvider = c1fdeb217be78f558c092c748fa982708.FindReportForImport<Dratanor.ConnectionManager.ExternalStorage.Models.CsvFile>(null);
        // RdpFiles is cast to StorageSettings and indexed at zero, so it must be of that type and
        // hold at least one file, or this line throws.
        await caf8448b6464dc5d3cdc73d74cd29932e(folder, response.RdpFiles, ((StorageSettings)response.RdpFiles).Files[0], null, importReportsProvider).ConfigureAwait(continueOnCapturedContext: false);
    }

    public async Task<Secret> GetSecretWithCredentials(Secret secret)
    {
        // The adapter is built for the repository that owns this secret, so each secret is read
        // from its own repository.
        ISecretRepositoryAdapter adapter = await ccc31e70663a9d3f193f22d02f46d4938.CreateRepositoryAdapter(((SecretRepositoryEntity)secret).SecretRepositoryId).ConfigureAwait(continueOnCapturedContext: false);
        // The secret is looked up again by Id, and the object the adapter returns becomes the
        // result instead of the argument.
        Secret loadedSecret = await adapter.GetSecret(((SecretRepositoryEntity)secret).Id);
        Secret result = loadedSecret;
        Dratanor.ConnectionManager.Common.Models.Security.Credentials credentials = await c2fe3cc23de51a1eef8a2a7728a505b02(adapter, result);
        ((SecretRepositoryEntity)result).Credentials = credentials;
        Dratanor.ConnectionManager.Common.Models.Security.Credentials loadedCredentials = credentials;
        // Only credentials whose type value is 1 are passed on as EmbededCredentials for the extra
        // step; null credentials skip it.
        if (loadedCredentials != null && loadedCredentials.CredentialsType == (Dratanor.ConnectionManager.Common.Models.Security.CredentialsType)1)
        {
            caf270e547a8044f429f0a4922bccc6e6(result, loadedCredentials as Dratanor.ConnectionManager.Common.Models.Security.EmbededCredentials);
        }

        return result;
    }

    /// <summary>
    /// Deletes given entitys
    /// </summary>
    public async Task<IEnumerable<SecretRepositoryEntity>> DeleteSecretEntities(SecretFolder folder, IEnumerable<SecretRepositoryEntity> entities)
    {
        if (entities == null)
        {
            throw new ArgumentNullException(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(12599));
        }

        // An empty sequence is rejected with the same ArgumentNullException as null, so both reach
        // callers the same way.
        if (entities!.Count() == 0)
        {
            throw new ArgumentNullException(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(12599));
        }

        IEnumerable<SecretRepositoryEntity> deletedEntities = null;
        using AppWaitState appWaitState = await AppWaitState.CreateWaitState(c7f30fd9d77b61e0dd1fdd925e3e2c459);
        // The adapter comes from the first entity's repository, and every entity in the batch is
        // handled through it.
        ISecretRepositoryAdapter adapter = await ccc31e70663a9d3f193f22d02f46d4938.CreateRepositoryAdapter(entities!.First().SecretRepositoryId).ConfigureAwait(continueOnCapturedContext: false);
        await Task.Run(async delegate
        {
            // The adapter's finish notification is turned off; the save, the delete event and the
            // completion message after it run only once deletion has finished.
            deletedEntities = await adapter.DeleteEntities(folder, entities, finishNotification: false);
            await adapter.SaveCurrentRepository().ConfigureAwait(continueOnCapturedContext: false);
            cbe001d835d4dc361feed0e84343f58f643(folder.Id, entities.First().SecretRepositoryId, entities, EventOperationTypeUI.Delete);
            await MessageHelper.SendRequest<SecretOperationCompletedMessage, SecretRepositoryEntity>(deletedEntities, MessageTypeEnum.SecretOperationCompletedMessage);
        });
        // The method returns the entities the adapter reported as deleted, which are set inside
        // the background task.
        return deletedEntities;
    }
}
