/*
 * Prepares an external-application launch from a Secret Server secret. The decrypted launcher
 * arguments are deserialized as custom launcher arguments and mapped to an
 * ExternalApplicationSecret, and the argument string is rewritten after the session is built. A
 * prompted value can replace one argument token. When a repository is set, each file(slug) token
 * in the Windows or Mac argument string is replaced by the path of a temp file holding that file
 * field's contents, which are fetched through a connected data provider. GetSlugNames finds the
 * slugs, and GetSlugsFromArgsAndCreateFiles downloads them, writes them, substitutes the paths and
 * records them on the secret.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dratanor.ConnectionManager.Common.Models;
using System.Threading.Tasks;
using System.Linq;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;
using Dratanor.ConnectionManager.SecretServer.Utils;

namespace Dratanor.ConnectionManager.SecretServer.Launchers
{
    using System.IO;

    using DryIoc;

    using Newtonsoft.Json;

    /// <summary>
    /// Launcher used for external applications, and by the factory also for local and domain
    /// accounts; unlike the RDP and SSH launchers it takes no prompt value or site id.
    /// </summary>
    class LauncherExternal : LauncherBase
    {
        public LauncherExternal(SecretServerSecret secret, SecretServerRepository repository, AutoMapper.IMapper mapper,
            DryIoc.IResolverContext scope, IAppSettings appSettings) : base(secret, repository, mapper,
            scope, appSettings)
        {
        }

        /// <summary>
        /// Runs after the session exists; both rewrites change the ExternalApplicationSecret on
        /// session.Secret in place.
        /// </summary>
        protected override async Task PostProcessSessionSettings(IInternalSecretSession session)
        {
            // The data provider is resolved from this child scope, so its lifetime ends when this
            // method finishes.
            using (var scope = Scope.OpenScope())
            {
                var customLauncherArguments =
                    session.Secret as ExternalApplicationSecret;

                // A session whose secret is not an external application is left untouched, since
                // every step below works on its argument strings.
                if (customLauncherArguments == null)
                {
                    return;
                }

                // A replacement is attempted only when the prompted value itself contains
                // $PROMPTVALUE$.
                if (session.PromptFieldValue != null && session.PromptFieldValue.Contains("$PROMPTVALUE$"))
                {
                    var argumentsList = customLauncherArguments.ProcessArguments.Split(' ');

                    string argToReplace = null;
                    // Takes the first space-separated token that holds both $PROMPTVALUE$ and
                    // $PROMPTPATH$; in "-x $PROMPTVALUE$$PROMPTPATH$ -y" that is the middle token,
                    // which then becomes the whole prompted value. If no token matches, nothing
                    // changes.
                    foreach (var arg in argumentsList)
                    {
                        if (arg.Contains("$PROMPTVALUE$"))
                        {
                            if (arg.Contains("$PROMPTPATH$"))
                            {
                                argToReplace = arg;
                                break;
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(argToReplace))
                    {
                        // String.Replace swaps every occurrence of that token, not only the first.
                        customLauncherArguments.ProcessArguments = (session.Secret as ExternalApplicationSecret).ProcessArguments.Replace(argToReplace, session.PromptFieldValue);
                    }

                }

                //post processing setup when ss repository is defined
                if (Repository != null)
                {
                    var secretServerDataProvider =
                        scope.Resolve<ISecretServerDataProvider>();
                    // The connection must be made before the file and field lookups below use the
                    // provider.
                    await secretServerDataProvider.Connect(Repository);

                    //filter out windows specific args for mac
                    if (!AppSettings.IsMacApp)
                    {
                        // windows
                        if (customLauncherArguments.ProcessArguments?.Contains("file(") ??false)
                        {
                            // Only the argument string for the current platform is scanned; the
                            // secret id comes from the session's Secret Server secret cast to
                            // SecretRepositoryEntity.
                            customLauncherArguments.ProcessArguments = await GetSlugsFromArgsAndCreateFiles(customLauncherArguments, ((SecretRepositoryEntity)session.SecretServerSecret).Id, 
                                customLauncherArguments.ProcessArguments, secretServerDataProvider);
                        }

                    }
                    else
                    {
                        // mac
                        if (customLauncherArguments.MacProcessArguments?.Contains("file(") ?? false)
                        {
                            customLauncherArguments.MacProcessArguments = await GetSlugsFromArgsAndCreateFiles(customLauncherArguments, ((SecretRepositoryEntity)session.SecretServerSecret).Id,
                                customLauncherArguments.MacProcessArguments, secretServerDataProvider);
                        }
                    }
                }
            }
        }

        protected override Secret SetupConnectionManagerSecret()
        {
            return Mapper.Map<ExternalApplicationSecret>(LauncherArguments);
        }

        public override async Task<IInternalSecretSession> CreateSession()
        {
            var session = await base.CreateSession();
            session.Launcher = new SecretLauncher { Type = SecretType.ExternalApplication, Name = SecretType.ExternalApplication.ToString() };
                
            return session;
        }

        

        protected override LauncherArguments ParseLauncherArguments(string decryptedLauncherArguments)
        {
            return JsonConvert.DeserializeObject<CustomLauncherArguments>(decryptedLauncherArguments);
        }

        /// <summary>
        /// Returns processArguments with each resolvable file(slug) replaced by a temp path. A slug
        /// with no file contents throws EmptySlugException and stops processing, and files already
        /// written stay on disk.
        /// </summary>
        private async Task<string> GetSlugsFromArgsAndCreateFiles(ExternalApplicationSecret secret, string secretServerSecretId, string processArguments,
            ISecretServerDataProvider secretServerDataProvider)
        {
            // Reset so that the list holds only the paths written by this pass.
            secret.FilesToCreate = new List<string>();

            // match all instances of file(...)
                var fileSlugNames = GetSlugNames(processArguments);

                    
            // A repeated slug is fetched once per occurrence, although the first Replace already
            // substitutes all of its occurrences.
            foreach (var slugname in fileSlugNames)
                {
                    var fileContents = await secretServerDataProvider.GetSecretFileBySlug(secretServerSecretId, slugname);
                    if (fileContents == null)
                    {
                        throw new EmptySlugException{SlugName = slugname};
                    }


                    // get the filename

                    var results = await secretServerDataProvider.GetSecretFields(secretServerSecretId);
                    // The name comes from the first field whose slug matches and is marked as a
                    // file; backslashes are removed and only the last path part is kept, so
                    // "dir\id.pem" becomes "dirid.pem".
                    var fileName = Path.GetFileName(results?.Items?.Where(i => i.Slug == slugname && (i.IsFile ?? false)).FirstOrDefault().Filename?.Replace(@"\",string.Empty));

                    // If no usable name is found, the file(slug) token stays in the arguments
                    // unchanged.
                    if (fileName != null && fileName != "." && fileName != "..")
                    {
                        // file name to save.  will use temp path +  filename, can't use temp path only beucase might not have admin rights to overwrite existing filename
                        var destPath = Path.Combine(Path.GetTempPath(), fileName);

                        // write to contents to temp file location
                        await FileUtils.WriteBytesToFileAsync(destPath, fileContents);

                        // replace slugname with the dest file path in the process arguments
                        processArguments = processArguments.Replace($@"file({slugname})", destPath);
                        secret.FilesToCreate.Add(destPath);
                        destPath = null;
                    }

                    fileContents = null;
                }

                return processArguments;
           
            
        }

        /// <summary>
        /// Returns slugs in order of appearance, so "-i file(ssh-key) -c file(cfg)" gives
        /// ["ssh-key", "cfg"]; a slug cannot contain ")", and "file()" is not matched because the
        /// pattern needs at least one character.
        /// </summary>
        private List<string> GetSlugNames(string input)
        {
            // Regular expression to match file(...)
            string pattern = @"file\(([^)]+)\)"; // Captures the slug value inside the parentheses

            // Find all matches of the pattern in the input string
            MatchCollection matches = Regex.Matches(input, pattern);

            // Create a list to hold the captured slug values
            List<string> slugNames = new List<string>();

            // Iterate through each match and add the captured slug value to the list
            foreach (Match match in matches)
            {
                if (match.Groups.Count > 1)
                {
                    slugNames.Add(match.Groups[1].Value); // Group 1 contains the captured slug value
                }
            }

            return slugNames;
        }
    }
        
}
