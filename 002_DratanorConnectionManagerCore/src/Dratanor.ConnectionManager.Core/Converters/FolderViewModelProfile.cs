/*
 * Configures AutoMapper to turn a SecretFolder into a FolderViewModel. Identity, name, favorite
 * flag and paths are copied directly, and an after-map step fills the property list and the grid
 * column values. The after-map step resolves inherited credentials through a content manager,
 * lists the folder's properties, and then flattens the entity with the registered IMapper to pick
 * out each grid column. All services come from the MvvmCross IoC provider as singletons, so they
 * must be registered before any folder is mapped.
 */
using AutoMapper;

using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using DryIoc;
using MvvmCross;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace Dratanor.ConnectionManager.Core.Converters
{
    public class FolderViewModelProfile : AutoMapper.Profile
    {
        public FolderViewModelProfile() : this(null) { } // AutoMapper's AddMaps creates profiles without arguments

        public FolderViewModelProfile(DryIoc.IResolverContext iocContainer)
        {
            // Properties and ColumnValues are ignored in the member mappings because AfterMap
            // assigns both.
            CreateMap<SecretFolder, FolderViewModel>()
                .ForMember(viewModel => viewModel.FolderPath, expression => expression.MapFrom(secretFolder => secretFolder.Id))
                .ForMember(viewModel => viewModel.RepositoryId, expression => expression.MapFrom(secretFolder => secretFolder.SecretRepositoryId))
                .ForMember(viewModel => viewModel.Name, expression => expression.MapFrom(secretFolder => secretFolder.Name))
                .ForMember(viewModel => viewModel.Properties, expression => expression.Ignore())
                .ForMember(viewModel => viewModel.Entity, expression => expression.MapFrom(secretFolder => secretFolder))
                .ForMember(viewModel => viewModel.IsFavorite, expression => expression.MapFrom(secretFolder => secretFolder.IsFavorite))
                .AfterMap(async (entity, viewModel) => await AfterMap(entity, viewModel))
                .ForMember(viewModel => viewModel.FolderPath, expression => expression.MapFrom(secretFolder => secretFolder.FolderPath))
                .ForMember(viewModel => viewModel.FullPath, expression => expression.MapFrom(secretFolder => secretFolder.FullPath))
                .ForMember(prop => prop.ColumnValues, expression => expression.Ignore());
        }

        private async Task AfterMap(SecretFolder entity, FolderViewModel viewModel)
        {
            // A fresh collection is created on every mapping, so "Folder Path" is always the first
            // entry and nothing from an earlier mapping is kept.
            viewModel.Properties = new MvxObservableCollection<Dratanor.ConnectionManager.SecretServer.Models.SecretProperty>();
            viewModel.Properties.Add(new Dratanor.ConnectionManager.SecretServer.Models.SecretProperty() { Name = "Folder Path", Value = entity.FolderPath });

            if (entity.Credentials != null)
            {
                if (entity.Credentials.CredentialsType == CredentialsType.Inherited)
                {
                    // For inherited credentials, the parent's credentials and full path are
                    // written into the entity's own InheritedCredentials object, so the loop below
                    // lists the parent's values; if no parent is found the entity is left as it
                    // was.
                    var parentCredentials = await Mvx.IoCProvider.GetSingleton<ILocalRepositoryContentManager>().GetParentCredentialsInheritedFrom(entity);

                    if (parentCredentials != null)
                    {
                        ((InheritedCredentials)entity.Credentials).Credentials = parentCredentials.Credentials;
                        ((InheritedCredentials)entity.Credentials).InheritedFullPath = parentCredentials.FullPath;
                    }
                }

                // Credential properties are appended after the folder path, in the order
                // GetProperties returns them.
                foreach (var prop in entity.Credentials.GetProperties())
                {
                    viewModel.Properties.Add(prop);
                }
            }

            // Runs whether or not the folder has credentials.
            BindColumnValues(entity, viewModel);
        }

        private void BindColumnValues(SecretFolder entity, FolderViewModel viewModel)
        {
            // Map the column values for the viewModel

            var model = Mvx.IoCProvider.GetSingleton<AutoMapper.IMapper>().Map<Dictionary<string, object>>((object)entity);
            var tableProperties = Mvx.IoCProvider.GetSingleton<ISecretsGridMetadataProvider>().AllColumns;
            var columnValues = new Dictionary<string, object>();

            foreach (var property in tableProperties)
            {
                // A column whose InternalName is missing from the flattened model leaves value
                // null, so every column still gets an entry, keyed by UnequalName.
                model.TryGetValue(property.InternalName, out var value);
                columnValues[property.UnequalName] = value;
            }

            viewModel.ColumnValues = columnValues;
        }


        private object GetPropertyValueSafely(object entity, string propertyName)
        {
            try
            {
                // If the property does not exist, GetProperty returns null and the resulting
                // exception is caught, so the method returns null, as it does when the getter
                // throws.
                return entity.GetType().GetProperty(propertyName).GetValue(entity);
            }
            catch
            {
                return null;
            }
        }


    }
}
