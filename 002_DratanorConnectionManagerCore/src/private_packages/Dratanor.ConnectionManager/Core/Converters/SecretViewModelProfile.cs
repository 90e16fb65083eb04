/*
 * Maps Secret objects to SecretViewModel instances with AutoMapper, creating a
 * SecretServerSecretViewModel for Secret Server secrets, copying a fixed set of members and
 * ignoring the rest. After that copy, an after-map step fetches services from the MvvmCross
 * container, works out repository names, where the credentials come from and the template name,
 * and fills the property list, connection source and type labels and grid column values. Those
 * services are fetched on each call, so they must be registered before any mapping runs. Any
 * exception while filling details is caught and handed to the logger, leaving only the mapped
 * members set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Converters;

public class SecretViewModelProfile : Profile
{
    public SecretViewModelProfile()
    {
        // ConstructUsing picks the concrete view model type; Entity and Secret both receive the
        // source object itself, and AfterMap runs the detail filling once the listed members are
        // copied.
        this.CreateMap<Secret, SecretViewModel>()
            .ConstructUsing(x => GetSecretViewModel(x))
            .ForMember(x => x.Id, y => y.MapFrom(y => y.Id))
            .ForMember(x => x.RepositoryId, y => y.MapFrom(y => y.SecretRepositoryId))
            .ForMember(x => x.Type, y => y.MapFrom(y => y.Type))
            .ForMember(x => x.Name, y => y.MapFrom(y => y.Name))
            .ForMember(x => x.Entity, y => y.MapFrom(y => y))
            .ForMember(x => x.Secret, y => y.MapFrom(y => y))
            .ForMember(x => x.Launchers, y => y.MapFrom(y => y.Launchers))
            .ForMember(x => x.IsFavorite, y => y.MapFrom(y => y.IsFavorite))
            .ForMember(x => x.FolderPath, y => y.MapFrom(y => y.FolderPath))
            .ForMember(x => x.FullPath, y => y.MapFrom(y => y.FullPath))
            .AfterMap(OnAfterMap)
            .ForAllOtherMembers(x => x.Ignore());
    }

    private async Task FillDetailsAsync(Secret secret, SecretViewModel viewModel)
    {
        // The logger is optional: if no container provider exists, the logger stays null.
        ILoggerFactory loggerFactory = Mvx.IoCProvider?.GetSingleton<ILoggerFactory>();
        ILogger<SecretViewModelProfile> logger = loggerFactory != null ? loggerFactory.CreateLogger<SecretViewModelProfile>() : null;
        try
        {
            ISecretRepositoriesProvider repositoriesProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();
            string repositoryName = repositoriesProvider.GetRepository(secret.SecretRepositoryId).Name;
            string templateName = null;
            string credentialsSource = null;
            bool usesSecretServerCredentials = false;

            // Secret Server secrets carry their own template, and their credentials source is
            // their own repository; they never set usesSecretServerCredentials.
            if (secret is SecretServerSecret serverSecret)
            {
                templateName = serverSecret.TempleteName;
                credentialsSource = repositoryName;
            }
            else if (secret.Credentials != null)
            {
                switch (secret.Credentials.CredentialsType)
                {
                    case CredentialsType.SecretServer:
                    {
                        usesSecretServerCredentials = true;
                        SecretServerCredentials credentials = secret.Credentials as SecretServerCredentials;
                        templateName = credentials.SecretTemplateName;
                        try
                        {
                            // A null repository id leaves credentialsSource null, an empty one
                            // gives "Unknown", and an id the provider cannot find also gives
                            // "Unknown".
                            if (credentials.SecretRepositoryId != null)
                            {
                                credentialsSource = !string.IsNullOrEmpty(credentials.SecretRepositoryId)
                                    ? repositoriesProvider.GetRepository(credentials.SecretRepositoryId).Name
                                    : "Unknown";
                            }
                        }
                        catch (EntityNotFoundException)
                        {
                            credentialsSource = "Unknown";
                        }
                        break;
                    }
                    case CredentialsType.Inherited:
                    {
                        // Inherited credentials are resolved from the parent folder they come
                        // from; with no such folder, nothing is set and the labels fall back to
                        // plain values.
                        SecretFolder parentFolder = await Mvx.IoCProvider.GetSingleton<ILocalRepositoryContentManager>().GetParentCredentialsInheritedFrom(secret);
                        if (parentFolder != null)
                        {
                            // Writes the parent's credentials and path into the secret's own
                            // InheritedCredentials object, so the source Secret is changed by
                            // mapping.
                            InheritedCredentials inheritedCredentials = (InheritedCredentials)secret.Credentials;
                            inheritedCredentials.Credentials = parentFolder.Credentials;
                            inheritedCredentials.InheritedFullPath = parentFolder.FullPath;

                            // Only a parent holding Secret Server credentials changes the labels;
                            // other inherited types leave the template and source unset.
                            if (parentFolder.Credentials?.CredentialsType == CredentialsType.SecretServer)
                            {
                                usesSecretServerCredentials = true;
                                SecretServerCredentials parentCredentials = parentFolder.Credentials as SecretServerCredentials;
                                templateName = parentCredentials.SecretTemplateName;
                                try
                                {
                                    credentialsSource = !string.IsNullOrEmpty(parentCredentials.SecretRepositoryId)
                                        ? repositoriesProvider.GetRepository(parentCredentials.SecretRepositoryId).Name
                                        : "Unknown";
                                }
                                catch (EntityNotFoundException)
                                {
                                    credentialsSource = "Unknown";
                                }
                            }
                        }
                        break;
                    }
                }
            }

            // Only RDP and SSH secrets get a property list: the computer name first, then whatever
            // their credentials expose.
            if (secret.Type == SecretType.Rdp || secret.Type == SecretType.Ssh)
            {
                viewModel.Properties = new MvxObservableCollection<SecretProperty>();
                viewModel.Properties.Add(new SecretProperty { Name = "Computer", Value = secret.ComputerName });
                if (secret.Credentials != null)
                {
                    foreach (SecretProperty property in secret.Credentials.GetProperties())
                    {
                        viewModel.Properties.Add(property);
                    }
                }
            }

            // Order matters: FillColumnValues copies ConnectionSource and ConnectionType into the
            // columns, so both must be set first.
            viewModel.ConnectionSource = GetConnectionSource(usesSecretServerCredentials, repositoryName, credentialsSource);
            viewModel.ConnectionType = GetConnectionType(secret, usesSecretServerCredentials, templateName);
            FillColumnValues(secret, viewModel);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fill the secret view model details");
        }
    }

    private void FillColumnValues(Secret secret, SecretViewModel viewModel)
    {
        // Turns the secret into a name-to-value dictionary through the shared mapper, then builds
        // one entry per grid column.
        IMapper mapper = Mvx.IoCProvider.GetSingleton<IMapper>();
        Dictionary<string, object> secretValues = mapper.Map<Dictionary<string, object>>(secret);
        Dictionary<string, object> fallbackValues = mapper.Map<Dictionary<string, object>>(secret);
        Dictionary<string, object> columnValues = new Dictionary<string, object>();

        foreach (ColumnDefinition column in Mvx.IoCProvider.GetSingleton<ISecretsGridMetadataProvider>().AllColumns)
        {
            // A column whose InternalName is in neither dictionary gets a null value, so every
            // column always has a key.
            if (!secretValues.TryGetValue(column.InternalName, out object value)
                && !fallbackValues.TryGetValue(column.InternalName, out value))
            {
                value = null;
            }
            // Results are keyed by UnequalName, not by InternalName.
            columnValues[column.UnequalName] = value;
        }

        // These two entries are added after the loop, so they replace any column values stored
        // under the same keys.
        columnValues["ConnectionSource"] = viewModel.ConnectionSource;
        columnValues["ConnectionType"] = viewModel.ConnectionType;
        viewModel.ColumnValues = columnValues;
    }

    private object GetPropertyValue(object source, string propertyName)
    {
        try
        {
            return source.GetType().GetProperty(propertyName).GetValue(source, null);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// With Secret Server credentials the source reads as the localized Secret Server label, " - ",
    /// then credentialsSource, e.g. label + " - Vault A"; otherwise it is just the secret's
    /// repository name.
    /// </summary>
    private string GetConnectionSource(bool usesSecretServerCredentials, string repositoryName, string credentialsSource)
    {
        ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
        string source = string.Empty;
        if (usesSecretServerCredentials)
        {
            source = localization.GetText("Text", "SecretServerSource") + " - " + credentialsSource;
        }
        else
        {
            source = repositoryName;
        }
        return source;
    }

    /// <summary>
    /// Secret types other than RDP, SSH and Secret Server leave typeName empty.
    /// </summary>
    private string GetConnectionType(Secret secret, bool usesSecretServerCredentials, string templateName)
    {
        ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
        string connectionType = string.Empty;
        string typeName = string.Empty;
        switch (secret.Type)
        {
            case SecretType.Rdp:
                typeName = localization.GetText("Text", "RdpConnectionType");
                break;
            case SecretType.Ssh:
                typeName = localization.GetText("Text", "SshConnectionType");
                break;
            case SecretType.SecretServer:
                typeName = templateName;
                break;
        }

        // For an RDP secret using Secret Server credentials with template "Windows Account", the
        // result is the localized RDP text + " - Windows Account"; without such credentials it is
        // the type name alone, and for a Secret Server secret that is its template name.
        if (usesSecretServerCredentials)
        {
            connectionType = typeName + " - " + templateName;
        }
        else
        {
            connectionType = typeName;
        }
        return connectionType;
    }

    /// <summary>
    /// Only the Secret Server type gets the derived view model; all other types get the base class.
    /// </summary>
    private SecretViewModel GetSecretViewModel(Secret secret)
    {
        SecretViewModel viewModel;
        if (secret.Type == SecretType.SecretServer)
        {
            viewModel = new SecretServerSecretViewModel();
        }
        else
        {
            viewModel = new SecretViewModel();
        }
        return viewModel;
    }

    /// <summary>
    /// Being async void, this returns to AutoMapper at the first await that does not complete at
    /// once, so Map can return before the details are filled, and callers cannot await them.
    /// </summary>
    private async void OnAfterMap(Secret secret, SecretViewModel viewModel)
    {
        await FillDetailsAsync(secret, viewModel);
    }
}
