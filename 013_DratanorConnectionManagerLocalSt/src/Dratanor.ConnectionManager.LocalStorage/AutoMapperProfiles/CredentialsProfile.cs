/*
 * Registers AutoMapper conversions that turn a Credentials object, or an ExportCredentials record,
 * into the matching concrete credentials type. Both maps hand the whole conversion to a
 * MapCredentials overload. That overload reads the type discriminator and re-dispatches to the
 * per-type map through the IMapper singleton taken from the MvvmCross container, so that singleton
 * must be registered before any mapping runs.
 */
using System;

using AutoMapper;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.LocalStorage.Models;
using MvvmCross;

namespace LocalStorageServices
{
    internal sealed class CredentialsProfile : Profile
    {
        /// <summary>
        /// Each map uses ConvertUsing, so AutoMapper does no member mapping of its own and the
        /// lambda's overload alone builds the result.
        /// </summary>
        public CredentialsProfile()
        {
            this.CreateMap<Credentials, Credentials>()
                .ConvertUsing(c => MapCredentials(c));

            this.CreateMap<ExportCredentials, Credentials>()
                .ConvertUsing(c => MapCredentials(c));
        }

        public static Credentials MapCredentials(Credentials s)
        {
            if (s == null) { return null; }
            Credentials cred = null;
            var mapper = Mvx.IoCProvider.GetSingleton<IMapper>();
            // CredentialsType.None has no case here, so it throws like any unknown value, unlike
            // in the ExportCredentials overload.
            switch (s.CredentialsType)
            {
                case CredentialsType.Embedded:
                    cred = mapper.Map<EmbededCredentials, EmbededCredentials>(s as EmbededCredentials);
                    break;
                case CredentialsType.Inherited:
                    cred = mapper.Map<InheritedCredentials, InheritedCredentials>(s as InheritedCredentials);
                    break;
                case CredentialsType.SecretServer:
                    cred = mapper.Map<SecretServerCredentials, SecretServerCredentials>(s as SecretServerCredentials);
                    break;
                default:
                    throw new NotSupportedException();
            }
            return cred;
        }

        private Credentials MapCredentials(ExportCredentials s)
        {
            if (s == null) { return null; }
            Credentials cred = null;
            var mapper = Mvx.IoCProvider.GetSingleton<IMapper>();
            switch (s?.Type)
            {
                case CredentialsType.Embedded:
                    cred = mapper.Map<EmbededCredentials>(s);
                    break;
                case CredentialsType.Inherited:
                    cred = mapper.Map<InheritedCredentials>(s);
                    break;
                case CredentialsType.SecretServer:
                    cred = mapper.Map<SecretServerCredentials>(s);
                    break;
                // An export with type None produces a null result rather than an exception.
                case CredentialsType.None:
                    cred = null;
                    break;
                default:
                    throw new NotSupportedException();
            }
            return cred;
        }
    }
}
