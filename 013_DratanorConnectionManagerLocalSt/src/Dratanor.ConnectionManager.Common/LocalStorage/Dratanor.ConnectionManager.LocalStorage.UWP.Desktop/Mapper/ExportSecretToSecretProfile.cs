/*
 * Converts an ExportSecret into an RdpSecret or SshSecret according to its Type, by resolving the
 * shared IMapper from the MvvmCross container and delegating to those type-specific maps.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.LocalStorage.Models;
using System;

namespace LocalStorageServices {
    internal sealed class ExportSecretProfile : Profile
    {
        public ExportSecretProfile()
        {
            CreateMap<ExportSecret, Secret>().ConvertUsing(es => ConvertToSecret(es));
        }

        private Secret ConvertToSecret(ExportSecret es)
        {
            // Resolved on each conversion, so an IMapper must be registered in the container
            // before any mapping runs.
            var mapper = MvvmCross.Mvx.IoCProvider.GetSingleton<IMapper>();
            Secret secret = null;
            switch (es.Type)
            {
                case SecretType.Rdp:
                    secret = mapper.Map<RdpSecret>(es);
                    break;
                case SecretType.Ssh:
                    secret = mapper.Map<SshSecret>(es);
                    break;
                // Any other type stops the whole mapping with NotSupportedException.
                default:
                    throw new NotSupportedException();
            }
            return secret;
        }
    }
}
