/*
 * Moves secrets and folders between the loaded local storage and an export file. Export reads one
 * secret, one folder subtree or, for any other entity, every folder and secret. It clears
 * passwords unless the options allow them, maps the items to export models and hands them to the
 * export store. Import loads a file, moves the misspelled template-name property forward for older
 * schema versions and maps the items back to models. A shared overload then validates them,
 * rebuilds folders from the top down and attaches secrets to the new folder ids before one save.
 * Every public entry point throws unless local storage is already loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Import;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.LocalStorage.Models;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;

namespace LocalStorageServices
{
    using Dratanor.ConnectionManager.LocalStorage;

    internal partial class LocalStorageExporter : IExportImportLocalStorage
    {
        private readonly ILocalStorage _localStorage;
        private readonly IExportContentStore _exportContentStore;
        private readonly IMapper _mapper;
        private readonly IValidation _validation;
        private readonly ILogger<LocalStorageExporter> _logger;

        public LocalStorageExporter(ILocalStorage localStorage, IExportContentStore exportContentStore, IMapper mapper, IValidation validation, ILogger<LocalStorageExporter> logger)
        {
            _localStorage = localStorage;
            _exportContentStore = exportContentStore;
            _mapper = mapper;
            _validation = validation;
            _logger = logger;
        }

        public string LocalRepositoryId => _localStorage.LocalRepositoryId;

        /// <summary>
        /// Used when a caller passes null options, so by default exported passwords are cleared.
        /// </summary>
        private static readonly ExportOptions DefaultExportOptions = new ExportOptions { ExportPassword = false };

        /// <summary>
        /// Builds an export tagged with schema V2_1_0 from a single entity and writes it to the
        /// given file through the export store.
        /// </summary>
        public async Task Export(string fileName, SecretRepositoryEntity source, ExportOptions options)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            options ??= DefaultExportOptions;

            var storageContent = new ExportContent
            {
                SchemaVersion = Version.V2_1_0,
                Folders = new List<ExportFolder>(),
                Secrets = new List<ExportSecret>()
            };


            PopulateExportContentWith(storageContent, options, source);

            await _exportContentStore.SaveExportAsync(storageContent, fileName).ConfigureAwait(false);
        }
        /// <summary>
        /// Same as the single-entity export, but every item in the source is appended into one
        /// shared content object before a single save.
        /// </summary>
        public async Task Export(string fileName, IEnumerable<SecretRepositoryEntity> source, ExportOptions options)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            options ??= DefaultExportOptions;

            var storageContent = new ExportContent
            {
                SchemaVersion = Version.V2_1_0,
                Folders = new List<ExportFolder>(),
                Secrets = new List<ExportSecret>()
            };

            foreach(var item in source)
            {
                PopulateExportContentWith(storageContent, options, item);
            }

            await _exportContentStore.SaveExportAsync(storageContent, fileName).ConfigureAwait(false);
        }

        public async Task<ImportResult> Import(string fileName, SecretFolder target, ImportOptions options)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            // The loaded content is converted and mapped before anything touches local storage.
            var content = await _exportContentStore.LoadExportAsync(fileName).ConfigureAwait(false);
            //Renaming credentials property SecretTempleteName to SecretTemplateName
            if (content.SchemaVersion == Version.V2_0_0 
                || content.SchemaVersion == Version.V2_1_0 
                || content.SchemaVersion == Version.V2_2_0 
                || content.SchemaVersion == Version.V2_3_0)
            {
                // For the listed schema versions, including V2_1_0 which Export itself writes, the
                // old SecretTempleteName value is copied into SecretTemplateName before mapping.
                content.Secrets.ForEach(SecretCredentialsConversion);
                content.Folders.ForEach(FolderCredentialsConversion);
            }

            List<Secret> newSecrets = _mapper.Map<List<Secret>>(content.Secrets);
            List<SecretFolder> newFolders = _mapper.Map<List<SecretFolder>>(content.Folders);

            // Passes append as true, which makes ConvertSecrets record error rows only for invalid
            // secrets, with identifying details in front.
            return await Import(newSecrets, newFolders, target, true);
        }
      
        /// <summary>
        /// Validates the given items, adds the valid ones under the target folder (or at top level
        /// when target is null) and saves; newSecrets must not be null, while a null newFolders is
        /// treated as empty.
        /// </summary>
        public async Task<ImportResult> Import(IEnumerable<Secret> newSecrets, IEnumerable<SecretFolder> newFolders, SecretFolder target, bool append= false)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            if (newSecrets == null)
            {
                throw new ArgumentException("Missing argument: newSecrets");
            }

            var result = new ImportResult();
            result.Entities = new List<SecretRepositoryEntity>();
            result.ImportResults = new List<List<string>>();
            result.FailedToConvertRecordsCount = 0;
            result.SuccessConvertedRecordsCount = 0;

            // Get the target folder if it is provided.
            if (target != null)
            {
                // Replaces the caller's folder with the instance held in storage, looked up by its
                // id.
                SecretFolder targetFolder = _localStorage.GetFolder(target.Id);
                target = targetFolder;
            }

            List<Secret> secrets = ConvertSecrets(newSecrets.ToList(), ref result, append);
            List<SecretFolder> folders = ConvertFolders(newFolders?.ToList(), ref result);

            // Maps each imported folder id to the storage id it ends up with; the empty-string key
            // stands for "no parent" and maps to the target's id, or null for top level.
            var folderIdentityboundary = new Dictionary<string, string>();
            // Folders are grouped by parent id, with null parents under the empty key, so the walk
            // can start from the imported roots.
            var groupedFolders = folders.GroupBy(x => x.ParentFolderId ?? string.Empty)
                .ToDictionary(x => x.Key, x => x.ToList());
            folderIdentityboundary[string.Empty] = target?.Id;

            // Depth-first walk: children are pushed only after their parent has been handled, so
            // the parent's entry is already in the id map. A folder whose parent id is neither
            // null nor an imported folder's id is never visited.
            if (groupedFolders.TryGetValue(string.Empty, out var parents))
            {
                var stack = new Stack<SecretFolder>();
                parents.ForEach(stack.Push);
                while (stack.Count > 0)
                {
                    var folder = stack.Pop();
                    // Only imported top-level folders are reported in result.Entities; nested ones
                    // are added to storage but not listed.
                    var addToResult = folder.ParentFolderId == null;

                    var parentId = folderIdentityboundary[folder.ParentFolderId ?? string.Empty];
                    var existingFolder = parentId == null
                        ? null
                        : _localStorage.GetFolder(parentId);

                    // An existing sibling whose name matches case-insensitively under the
                    // invariant culture is reused rather than duplicated. For example, importing
                    // "Servers" next to an existing "SERVERS" maps to the existing folder, and the
                    // imported children are merged into it.
                    var folderToReplace =
                        _localStorage.GetChildFolders(existingFolder).FirstOrDefault(x => string.Compare(x.Name, folder.Name, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0);
                    if (folderToReplace != null)
                    {
                        folderIdentityboundary[folder.Id] = folderToReplace.Id;
                        if (addToResult)
                        {
                            result.Entities.Add(folderToReplace);
                        }
                    }
                    else
                    {
                        // A new folder is rewired to this repository and to its translated parent,
                        // and the id returned by AddFolder is recorded for its children and
                        // secrets.
                        folder.SecretRepositoryId = _localStorage.LocalRepositoryId;
                        folder.ParentFolderId = parentId;
                        var newFolder = _localStorage.AddFolder(folder);
                        folderIdentityboundary[folder.Id] = newFolder.Id;
                        if (addToResult)
                        {
                            result.Entities.Add(newFolder);
                        }
                    }

                    if (groupedFolders.TryGetValue(folder.Id, out var children))
                    {
                        children.ForEach(stack.Push);
                    }
                }               
            }
            
            // A secret's parent id is translated through the map. If its original parent was not
            // imported (for example, it failed validation), TryGetValue yields null and the secret
            // is added at top level, not under target, and is not listed in the result.
            secrets.ForEach(secret =>
            {
                secret.SecretRepositoryId = _localStorage.LocalRepositoryId;
                var addToResult = secret.ParentFolderId == null;
            
                folderIdentityboundary.TryGetValue(secret.ParentFolderId ?? string.Empty, out var parentId);
                secret.ParentFolderId = parentId;
                var addedSecret = _localStorage.AddSecret(secret);

                if (addToResult)
                {
                    result.Entities.Add(addedSecret);
                }
            });

            // A single save after all additions; it runs on a thread-pool task so the caller is
            // not blocked.
            await Task.Run(() => _localStorage.Save()).ConfigureAwait(false);
            return result;
        }
  
        /// <summary>
        /// Three cases: a secret is exported alone, a folder is exported with its whole subtree,
        /// and any other entity exports every folder and secret in storage.
        /// </summary>
        private void PopulateExportContentWith(ExportContent content, ExportOptions options, SecretRepositoryEntity source)
        {
            if (source is Secret sourceSecret)
            {
                // The secret is re-read from storage by id, and its parent id is cleared so that
                // on import it lands directly under the target.
                sourceSecret = _localStorage.GetSecret(sourceSecret.Id);
                sourceSecret.ParentFolderId = null;
                content.Secrets.Add(_mapper.Map<ExportSecret>(UpdateSecretExportOptions(sourceSecret, options)));
            }
            else if (source is SecretFolder parentFolder)
            {
                // Only the subtree root has its parent cleared; descendants keep their parent ids,
                // which Import resolves through its id map. Each popped folder is written, then
                // its direct secrets, then its child folders are pushed.
                var stack = new Stack<SecretFolder>();
                parentFolder = _localStorage.GetFolder(parentFolder.Id);
                parentFolder.ParentFolderId = null;
                stack.Push(parentFolder);

                while (stack.Count > 0)
                {
                    var folder = stack.Pop();
                    content.Folders.Add(_mapper.Map<ExportFolder>(UpdateFolderExportOptions(folder, options)));

                    var childSecrets = _localStorage.GetChildSecrets(folder).Select(x => UpdateSecretExportOptions(x, options));
                    content.Secrets.AddRange(_mapper.Map<IEnumerable<ExportSecret>>(childSecrets));

                    _localStorage.GetChildFolders(folder).ToList().ForEach(stack.Push);
                }
            }
            else
            {
                // A whole-repository export keeps all parent ids as stored.
                var folders = _localStorage.GetFolders().Select(x => UpdateFolderExportOptions(x, options));
                content.Folders.AddRange(_mapper.Map<IEnumerable<ExportFolder>>(folders));

                var secrets = _localStorage.GetSecrets().Select(x => UpdateSecretExportOptions(x, options));
                content.Secrets.AddRange(_mapper.Map<IEnumerable<ExportSecret>>(secrets));
            }
        }

        /// <summary>
        /// Changes the given secret in place and returns it. When passwords are not exported, both
        /// the secret's own password and any embedded credential password are set to null. Any type
        /// other than Rdp or Ssh throws, which aborts the whole export.
        /// </summary>
        private Secret UpdateSecretExportOptions(Secret secret, ExportOptions options)
        {
            switch (secret.Type)
            {
                case SecretType.Rdp:
                    var rds = secret as RdpSecret;

                    if (!options.ExportPassword)
                    {
                        rds.Password = null;
                        if (rds.Credentials is EmbededCredentials embededCredentials)
                        {
                            embededCredentials.Password = null;
                        }
                    }
                    break;

                case SecretType.Ssh:
                    var ssh = secret as SshSecret;
                    if (!options.ExportPassword)
                    {
                        ssh.Password = null;
                        if (ssh.Credentials is EmbededCredentials embededCredentials)
                        {
                            embededCredentials.Password = null;
                        }
                    }

                    break;

                default:
                    throw new InvalidOperationException();
            }

            return secret;
        }

        /// <summary>
        /// Folders carry no password of their own, so only an embedded credential password is
        /// cleared.
        /// </summary>
        private SecretFolder UpdateFolderExportOptions(SecretFolder folder, ExportOptions options)
        {
            if(!options.ExportPassword)
            {
                if (folder.Credentials is EmbededCredentials embeded)
                {
                    embeded.Password = null;
                }
            }
            return folder;
        }

        /// <summary>
        ///  Method to perform credientialsType Conversion for secrets on import. 
        ///  Copies SecretTempleteName to SecretTemplateName.
        /// </summary>
        /// <param name="secret">source secret</param>
        private void SecretCredentialsConversion(ExportSecret secret)
        {
            ExportCredentialsConversion(secret.Credentials);
        }

        /// <summary>
        ///  Method to perform credientialsType Conversion for folders on import. 
        ///  Copies SecretTempleteName to SecretTemplateName.
        /// </summary>
        /// <param name="folder">source folder</param>
        private void FolderCredentialsConversion(ExportFolder folder)
        {
            ExportCredentialsConversion(folder.Credentials);
        }
        /// <summary>
        /// Null credentials are left alone; otherwise the old property's value, even null,
        /// overwrites SecretTemplateName.
        /// </summary>
        private void ExportCredentialsConversion(ExportCredentials credentials)
        {
            if (credentials != null)
            {
                credentials.SecretTemplateName = credentials.SecretTempleteName;
            }
        }

        /// <summary>
        /// Validates each secret, keeps the valid ones and adds to the success or failure counters.
        /// Without append, every secret adds one error row, empty when valid. With append, only
        /// invalid secrets add a row. Rdp and Ssh rows are prefixed with name, type label, computer
        /// name, port, user name and plain-text password. For example, an invalid Ssh secret with
        /// two errors yields one row of eight strings.
        /// </summary>
        private List<Secret> ConvertSecrets(List<Secret> newSecrets, ref ImportResult importResult, bool append) 
        {

            List<Secret> newConvertSecrets = new List<Secret>();  
          
            foreach (Secret item in newSecrets)
            {
               // Validate also stamps the local repository id onto the item, and that id stays on
               // it afterwards.
               ValidationResult results = Validate(item);

               List<string> errorMessages = results.Errors.Select(v => v.ErrorMessage).ToList();

               if (append)
               {
                    if (item is RdpSecret rdp && errorMessages.Count != 0)
                    {
                         errorMessages.InsertRange(0, new string[]{rdp.Name, ExportImportContants.RDPSecret, rdp.ComputerName, rdp.Port, rdp.UserName, rdp.Password?.GetPlainText()});
                    }
                    else if (item is SshSecret ssh && errorMessages.Count != 0)
                    {
                         errorMessages.InsertRange(0, new string[]{ssh.Name, ExportImportContants.SSHSecret, ssh.ComputerName, ssh.Port, ssh.UserName, ssh.Password?.GetPlainText()});
                    }
               }

               if (!append || errorMessages.Count != 0 )
               {        
                    importResult.ImportResults.Add(errorMessages);                
               }

               if (results.IsValid)
               {
                    importResult.SuccessConvertedRecordsCount += 1;
                    newConvertSecrets.Add(item);
               }
               else
               {
                    importResult.FailedToConvertRecordsCount += 1;
                    _logger.LogDebug(ExportImportContants.InvalidSecretName, item.Name);
               }

            }
        
            return newConvertSecrets;
        }
        /// <summary>
        /// Folders only affect the counters; they never add rows to ImportResults, and a null list
        /// gives an empty result.
        /// </summary>
        private List<SecretFolder> ConvertFolders(List<SecretFolder> newFolders, ref ImportResult importResult) 
        {
            List<SecretFolder> newConvertFolders = new List<SecretFolder>();
           
            if (newFolders != null)
            {
                foreach (SecretFolder item in newFolders)
                {
                    ValidationResult results = Validate(item);

                    
                    if (results.IsValid)
                    {
                        importResult.SuccessConvertedRecordsCount += 1;
                        newConvertFolders.Add(item);
                    }
                    else
                    {
                        importResult.FailedToConvertRecordsCount += 1;
                        _logger.LogDebug(ExportImportContants.InvalidFolderName, item.Name);
                    }
                }
            }

            return newConvertFolders;
        }
        /// <summary>
        /// The repository id is set before validation so the folder is checked as belonging to this
        /// repository.
        /// </summary>
        private ValidationResult Validate (SecretFolder folder)
        {
            folder.SecretRepositoryId = _localStorage.LocalRepositoryId;
            return _validation.Validate(folder); 
        }
       
        /// <summary>
        /// Dispatches on the runtime type to the typed validator; any other type gets a single
        /// failure on the secret-type property without calling the validator.
        /// </summary>
        private ValidationResult Validate (Secret secret)
        {
            secret.SecretRepositoryId = _localStorage.LocalRepositoryId;

            switch (secret)
            {
                case SshSecret sshSecret:
                    return _validation.Validate(sshSecret);

                case RdpSecret rdpSecret:
                    return _validation.Validate(rdpSecret);

                default:
                    return new ValidationResult(new List<ValidationFailure>{ new ValidationFailure(ExportImportContants.SecretType, ExportImportContants.SecretTypeIsInvalid) });
            }
        }
    }
}
