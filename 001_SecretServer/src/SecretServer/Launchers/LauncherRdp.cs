/*
 * Launcher for RDP secrets: the decrypted launcher arguments are read as MstscLauncherArguments
 * and mapped to an RdpSecret. After the base class builds the session, the target computer name is
 * copied from that secret onto it.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;

namespace Dratanor.ConnectionManager.SecretServer.Launchers
{
    using Newtonsoft.Json;

    class LauncherRdp : LauncherWithTarget
    {
        public LauncherRdp(SecretServerSecret secret, SecretServerRepository repository, AutoMapper.IMapper mapper,
            DryIoc.IResolverContext scope, IAppSettings appSettings, string promptFieldValue, int? siteId) : base(secret, repository, mapper,
            scope, appSettings, promptFieldValue, siteId)
        {
        }

        /// <summary>
        /// Nothing needs adjusting after the session is built.
        /// </summary>
        protected override Task PostProcessSessionSettings(IInternalSecretSession session)
        {
            return Task.CompletedTask;
        }

        protected override Secret SetupConnectionManagerSecret()
        {
            return Mapper.Map<RdpSecret>(LauncherArguments);
        }

        protected override LauncherArguments ParseLauncherArguments(string decryptedLauncherArguments)
        {
            return JsonConvert.DeserializeObject<MstscLauncherArguments>(decryptedLauncherArguments);
        }

        public override async Task<IInternalSecretSession> CreateSession()
        {
            var session = await base.CreateSession();

            // The as-cast yields null when session.Secret is not an RdpSecret, and reading
            // TargetComputerName then throws NullReferenceException.
            session.TargetComputerName = (session.Secret as RdpSecret).TargetComputerName;
                
            return session;
        }
    }
}
