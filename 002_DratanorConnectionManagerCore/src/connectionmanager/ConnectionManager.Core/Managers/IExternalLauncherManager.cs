/*
 * Starts and stops the external launcher, and processes protocol URL parameters given as a string
 * dictionary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public interface IExternalLauncherManager
    {
        Task Start();

        Task Stop();

        void ProcessProtocolUrl(Dictionary<string, string> parameters);
    }
}
