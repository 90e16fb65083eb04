/*
 * Describes a dialog for connecting to a secret server: its auth and two-factor types, login and
 * server URLs, a certificate bypass flag and URL suffixes. The view hands in a password as a
 * SecureString through SetPasswordCommand, or a token through SetTokenCommand or
 * SetIdentityTokenCommand. Connecting is the only settable member.
 */
using System.Security;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using MvvmCross.Commands;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public interface IConnectSecretServerDialogViewModel
    {
        public bool IsPlatformLogin { get; }

        bool Connecting { get; set; }
        SecretServerAuthType AuthType { get; }

        SecretServerTwoFactorAuthType TwoFactorAuthType { get; }

        string LoginUrl { get; }

        string SSUrl { get; }

        bool BypassCert { get; }

        public string [] URLSuffixes { get; }

        SecureString SecurePassword { get; }

        IMvxCommand<SecureString> SetPasswordCommand { get; }

        IMvxCommand RefreshExternalLoginCommand { get; }

        IMvxCommand<SecretServerToken> SetTokenCommand { get; }

        IMvxCommand<PlatformToken> SetIdentityTokenCommand { get; }
    }
}
