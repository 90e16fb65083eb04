/*
 * Wraps one Secret Server access object, taken from the factory at construction, and sends every
 * secret operation through its ExecuteRequest, converting replies with AutoMapper.
 * AttachConnection and Connect set up that object; the other methods then read its Connection and
 * Client. GetSecretData and GetRestrictedSecretData share one enrichment path: map either the
 * secret or the error part of the reply, and when there is no access error, work out check-out
 * ownership, load launchers, collapse list fields and add recording flags. Some calls log failures
 * and return defaults or null instead of throwing.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Connections;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.SecretServer;

internal class SecretServerDataProvider(Func<IAccessSecretServerAlgorythm> client, IMapper mapper, ILogger<SecretServerDataProvider> log) : ISecretServerDataProvider
{
    /// <summary>
    /// The factory runs once per provider instance, so every method here shares the same client and
    /// connection state.
    /// </summary>
    private readonly IAccessSecretServerAlgorythm accessSecretServer = client();
    private readonly IAppSettings appSettings;

    public void AttachConnection(IVaultConnection connection)
    {
        accessSecretServer.AttachConnection(connection);
    }

    public Task Connect(SecretRepository repository)
    {
        return accessSecretServer.Connect(repository);
    }

    public async Task<SecretData> GetSecretState(string secretId)
    {
        // When the connection allows the state endpoint, only the secret's state is fetched and
        // mapped. Otherwise the full GetSecretData path runs, including launchers and list fields.
        if (accessSecretServer.Connection.IsSecretStateMethodAllowed)
        {
            var secretDetailState = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetSecretState(secretId));
            return mapper.Map<SecretDetailStateViewModel, SecretData>(secretDetailState);
        }

        return await GetSecretData(secretId).ConfigureAwait(false);
    }

    public async Task<SecretModel> GetSecretFields(string secretId)
    {
        return await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetSecretFields(secretId));
    }

    public async Task<SecretData> GetSecretData(string secretId)
    {
        var result = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetSecret(secretId)).ConfigureAwait(false);
        // The reply pairs the secret (Item1) with an alternative (Item2); whichever is used when
        // Item1 is null is mapped, and its AccessSecretError decides whether enrichment below
        // runs.
        var data = result.Item1 == null ? mapper.Map<SecretData>(result.Item2) : mapper.Map<SecretData>(result.Item1);

        if (data.AccessSecretError == Constants.AccessSecretError.None)
        {
            // Ownership needs check-out enabled and checked out, both equal to true, and the
            // check-out user id formatted as text equal to the current user's Id, e.g. 42 becomes
            // "42" and matches a user whose Id is "42".
            data.IsCheckedOutByMe = result.Item1.CheckOutEnabled == true && result.Item1.CheckedOut == true && $"{result.Item1.CheckOutUserId}" == GetCurrentUser().Id;

            data.Launchers = await GetSecretLaunchers(secretId).ConfigureAwait(false);
            await ProcessListFields(secretId, data.Properties).ConfigureAwait(false);

            // Recording indicators are optional: a failure here is only logged, so the secret data
            // is still returned with launchers at their default indicator value.
            try
            {
                var internalData = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetSecretInternalData(secretId)).ConfigureAwait(false);
                // Each launcher is matched to internal data by comparing typeId as a string with
                // the launcher Id; launchers with no match get false.
                data.Launchers.ForEach(launcher => launcher.ShowRecordingIndicator = internalData.launchers.FirstOrDefault(l => l.typeId.ToString() == launcher.Id)?.isRecorded ?? false);
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Failed to retrieve secret internal data for recording indicators.");
            }
        }

        return data;
    }

    public SecretUser GetCurrentUser()
    {
        // Returns the user held by the attached connection, so it depends on AttachConnection or
        // Connect having run.
        return accessSecretServer.Connection.User;
    }

    public async Task<IEnumerable<AccessSecretResult>> GetSecretAccessRequests(string secretId)
    {
        var response = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetSecretAccessRequests(secretId)).ConfigureAwait(false);

        return mapper.Map<IEnumerable<SecretAccessModel>, IEnumerable<AccessSecretResult>>(response);
    }

    public async Task<AccessSecretResult> CancelSecretAccessRequest(string secretAccessId)
    {
        // int.Parse throws on a non-numeric id before any request is sent.
        var request = new SecretAccessUpdateArgs { SecretAccessRequestId = int.Parse(secretAccessId), Status = SecretAccessModelStatus.Canceled };

        var response = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.UpdateSecretAccessRequest(request));

        var result = mapper.Map<AccessSecretResult>(response);
        // A cancel counts as successful only when the mapped result reports the canceled state.
        result.IsSuccess = result.IsCanceled;

        return result;
    }

    public async Task CheckinSecret(string secretId)
    {
        // ForceCheckIn is false, so the server performs an ordinary check-in for this user.
        var request = new SecretRestrictedArgs
        {
            ForceCheckIn = false
        };

        await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.CheckinSecret(secretId, request)).ConfigureAwait(false);
    }

    public async Task<SecretCheckOutExtensionResponse> ExtendCheckoutSecret(string secretId, string notes)
    {
        var request = new SecretCheckOutExtensionModel()
        {
            Data = new Data()
            {
                notes = notes
            }
        };

        return await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.ExtendCheckoutSecret(secretId, request)).ConfigureAwait(false);
    }

    public async Task<SecretData> CheckoutSecret(SecretServerSecret secret)
    {
        var result = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.CheckoutSecret(secret.Id)).ConfigureAwait(false);
        // A null reply is turned into an exception. After a successful checkout the state is read
        // again, so the caller gets the updated check-out status.
        if (result == null)
        {
            throw new Exception("Error in CheckoutSecret");
        }

        var data = await GetSecretState(secret.Id).ConfigureAwait(false);

        return data;
    }

    public async Task<ConnectionManagerSettings> GetConnectionManagerSettings()
    {
        try
        {
            var response = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetConnectionManagerSettings());
            return mapper.Map<ConnectionManagerSettings>(response);
        }
        catch (Exception ex)
        {
            // Any failure falls back to settings that allow local connections and saving Secret
            // Server credentials, so the caller still receives usable settings.
            log.LogWarning(ex, "Failed to get Connection Manager settings for {appName}.", appSettings?.AppName);
            return new ConnectionManagerSettings
            {
                AllowLocalConnections = true,
                AllowSavingSecretServerCredentials = true
            };
        }
    }

    public async Task ChallengeMfaSecret(SecretServerSecret secret)
    {
        // MFA challenges go to the connection object, not through ExecuteRequest.
        await accessSecretServer.Connection.ChallengeMfaSecret(secret);
    }

    private async Task<List<SecretLauncher>> GetSecretLaunchers(string secretId)
    {
        var launchersResponse = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetLaunchers(secretId)).ConfigureAwait(false);

        // Launchers of type MfaUnlockUrl are removed, so they never appear in the list given to
        // callers.
        return launchersResponse.Where(l => l.Type != SecretType.MfaUnlockUrl).ToList();
    }

    public async Task<SecretData> GetRestrictedSecretData(RestrictSecret restrictSecret)
    {
        // The restriction details are mapped into request arguments that go along with the secret
        // read.
        var request = mapper.Map<SecretRestrictedArgs>(restrictSecret);

        var result = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetRestrictedSecret(restrictSecret.SecretId, request));
        var data = result.Item1 == null ? mapper.Map<SecretData>(result.Item2) : mapper.Map<SecretData>(result.Item1);
        // From here the steps match GetSecretData; the restricted secret id is used for launchers,
        // list fields and internal data.
        if (data.AccessSecretError == Constants.AccessSecretError.None)
        {
            data.IsCheckedOutByMe = result.Item1.CheckOutEnabled == true && result.Item1.CheckedOut == true && $"{result.Item1.CheckOutUserId}" == GetCurrentUser().Id;

            data.Launchers = await GetSecretLaunchers(restrictSecret.SecretId).ConfigureAwait(false);
            await ProcessListFields(restrictSecret.SecretId, data.Properties).ConfigureAwait(false);

            try
            {
                var internalData = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetSecretInternalData(restrictSecret.SecretId));
                data.Launchers.ForEach(launcher => launcher.ShowRecordingIndicator = internalData.launchers.FirstOrDefault(l => l.typeId.ToString() == launcher.Id)?.isRecorded ?? false);
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Failed to retrieve secret internal data for recording indicators.");
            }
        }

        return data;
    }

    public async Task<Tuple<bool, BadRequestResponse>> CheckRequireCommentStatus(RestrictSecret restrictSecret)
    {
        var request = mapper.Map<SecretRestrictedArgs>(restrictSecret);

        // The server's tuple is returned unchanged, so the caller interprets the flag and any
        // bad-request details.
        return await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.PostViewCommentSecret(restrictSecret.SecretId, request));
    }

    public async Task<byte[]> GetSecretFileBySlug(string secretId, string slug)
    {
        try
        {
            return await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.DownloadSecretFieldFileBySlug(secretId, slug)).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            log.LogError(ex, "Error in GetSecretFileBySlug while download secret file.");
            // Download failures are logged and give null, so callers must handle a null byte
            // array.
            return null;
        }
    }

    private async Task ProcessListFields(string secretId, List<SecretProperty> properties)
    {
        // ToList takes a snapshot because the loop removes items from properties; enumerating the
        // lazy Where directly while removing would throw.
        foreach (var property in properties.Where(p => p.IsList).ToList())
        {
            var response = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetSecretFieldLists(secretId, property.FieldSlugName)).ConfigureAwait(false);
            if (response.Any())
            {
                // List values are joined into one text value, e.g. items "A" and "B" become "A,
                // B".
                property.Value = string.Join(", ", response.Select(l => l.Name));
            }
            else
            {
                // A list field with no items is dropped from the secret's properties entirely.
                properties.Remove(property);
            }
        }
    }

    public async Task UpdateSecretLauncherDetails(string secretId, SecretLauncher launcher)
    {
        var response = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetSecretInternalAdSites(secretId, launcher.Id)).ConfigureAwait(false);
        // The launcher passed in is changed in place; nothing is returned.
        launcher.ADSites = mapper.Map<IEnumerable<AdSite>>(response);
    }

    public async Task<IEnumerable<SecretTemplate>> GetSecretTemplates()
    {
        var records = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetSecretTemplates());
        return mapper.Map<IEnumerable<SecretTempleteRecord>, IEnumerable<SecretTemplate>>(records);
    }

    public async Task<IEnumerable<TicketSystem>> GetTicketSystems()
    {
        var records = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.GetActiveTicketSystems());
        // Only systems whose Active flag equals true are kept before mapping.
        var result = records.Where(s => s.Active == true);

        return mapper.Map<IEnumerable<TicketSystemModel>, IEnumerable<TicketSystem>>(result);
    }

    public async Task<AccessSecretResult> RequestSecretAccess(AccessSecret accessSecret)
    {
        var request = mapper.Map<SecretAccessCreateArgs>(accessSecret);
        var response = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.RequestSecretAccess(request));
        var result = mapper.Map<AccessSecretResult>(response);
        // A new access request counts as successful when the mapped result is pending, which means
        // it is waiting for approval.
        result.IsSuccess = result.IsPending;

        return result;
    }
}
