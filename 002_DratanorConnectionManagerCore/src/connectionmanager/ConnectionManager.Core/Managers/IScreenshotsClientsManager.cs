/*
 * Ties each screenshot client id to a window and a list of session ids. Clients can be enabled per
 * window, removed, and checked for a given session.
 */
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public interface IScreenshotsClientsManager
    {
        void SetClient(string clientId, string windowId);
        void SetSessionsForClient(string clientId, List<string> sessionIds);
        void EnableClientsForWindow(string windowId, bool enable);
        bool AreClientsForSession(string sessionId);
        void RemoveClient(string clientId);
    }
}
