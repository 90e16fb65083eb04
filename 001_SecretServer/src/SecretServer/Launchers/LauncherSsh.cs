/*
 * Launcher for SSH secrets: the decrypted launcher arguments are read as PuttyLauncherArguments
 * and mapped to an SshSecret. The target computer name is copied onto the session, and the
 * recording indicator flag is set from the PuTTY options.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Launchers
{
    class LauncherSsh : LauncherWithTarget
    {
        public LauncherSsh(SecretServerSecret secret, SecretServerRepository repository, AutoMapper.IMapper mapper,
            DryIoc.IResolverContext scope, IAppSettings appSettings, string promptFieldValue, int? siteId) : base(secret, repository, mapper,
            scope, appSettings, promptFieldValue, siteId)
        {
        }

        protected override Task PostProcessSessionSettings(IInternalSecretSession session)
        {
            // Arguments of any other type leave ShowRecordingIndicator as it is.
            if (LauncherArguments is PuttyLauncherArguments puttyLauncherArguments)
            {
                // The flag is never cleared here. It becomes true when video recording is on and
                // the indicator is not hidden, or when record, hideRecordingIndicator and
                // EnableSSHVideoRecording are all false; with record true and the other two false
                // it stays false unless it was already true.
                session.ShowRecordingIndicator = session.ShowRecordingIndicator ||
                                                 (puttyLauncherArguments.EnableSSHVideoRecording && !puttyLauncherArguments.hideRecordingIndicator) ||
                                                 (!puttyLauncherArguments.record && !puttyLauncherArguments.hideRecordingIndicator && !puttyLauncherArguments.EnableSSHVideoRecording);
            }
            return Task.CompletedTask;
        }

        protected override Secret SetupConnectionManagerSecret()
        {
            return Mapper.Map<SshSecret>(LauncherArguments);
        }

        protected override LauncherArguments ParseLauncherArguments(string decryptedLauncherArguments)
        {
            return JsonConvert.DeserializeObject<PuttyLauncherArguments>(decryptedLauncherArguments);
        }

        public override async Task<IInternalSecretSession> CreateSession()
        {
            var session = await base.CreateSession();

            // If session.Secret is not an SshSecret, the as-cast yields null and this line throws
            // NullReferenceException.
            session.TargetComputerName = (session.Secret as SshSecret).TargetComputerName;

            return session;
        }
    }
}
