/*
 * A typed message whose body names a secret by integer id, along with a launch URL, a user id, a
 * tenant URL and a token.
 */
namespace Dratanor.ConnectionManager.WebPasswords.Common
{
    public class LaunchSecretMessage
    {
        public string type { get; set; }
        public LaunchSecretMessageBody body { get; set; }
    }

    public class LaunchSecretMessageBody
    {
        public int secretId { get; set; }
        public string launchUrl { get; set; }

        public string userId { get; set; }
        public string tenantUrl { get; set; }
        public string token { get; set; }
    }
}
