/*
 * Class named Model that holds only a version string, exposed through VersionResponse.model.
 */
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class Model
    {
        public Model()
        {
        }

        public string version { get; set; }
    }
}
