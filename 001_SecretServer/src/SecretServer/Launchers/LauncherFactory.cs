/*
 * Maps a SecretType to the launcher that handles it, handing each launcher the resolver scope,
 * mapper and app settings received by the constructor. The prompt field value and site id reach
 * only the RDP and SSH launchers, and the training manager only the web launcher.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;
using System;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.SecretServer.Launchers
{
    using AutoMapper;
    using DryIoc;

    class LauncherFactory
    {
        readonly IResolverContext scope;
        readonly IMapper mapper;
        readonly IAppSettings appSettings;
        readonly ITrainingManager trainingManager;

        public LauncherFactory(IResolverContext scope, IMapper mapper, IAppSettings appSettings, ITrainingManager trainingManager)
        {
            this.scope = scope;
            this.mapper = mapper;
            this.appSettings = appSettings;
            this.trainingManager = trainingManager;
        }

        /// <summary>
        /// LocalAccount and DomainAccount share the external-application launcher, whose session is
        /// labelled ExternalApplication. Any other type throws NotSupportedException, so callers
        /// must pass one of the five handled values.
        /// </summary>
        public LauncherBase CreateLauncher(SecretType type, SecretServerSecret secret, SecretServerRepository repository, string promptFieldValue = null, int? siteId = null)
        {
            switch (type)
            {
                case SecretType.Rdp:
                    return new LauncherRdp(secret, repository, mapper, scope, appSettings, promptFieldValue, siteId);
                case SecretType.Ssh:
                    return new LauncherSsh(secret, repository, mapper, scope, appSettings, promptFieldValue, siteId);
                case SecretType.ExternalApplication:
                    return new LauncherExternal(secret, repository, mapper, scope, appSettings);
                case SecretType.PasswordAssistedLogonurl:
                    return new LauncherWeb(secret, repository, mapper, scope, appSettings, trainingManager);
                case SecretType.LocalAccount:
                case SecretType.DomainAccount:
                    return new LauncherExternal(secret, repository, mapper, scope, appSettings);
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
