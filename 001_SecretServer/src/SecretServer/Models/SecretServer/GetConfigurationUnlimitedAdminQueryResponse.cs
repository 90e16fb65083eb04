namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{

    using System = global::System;

}
