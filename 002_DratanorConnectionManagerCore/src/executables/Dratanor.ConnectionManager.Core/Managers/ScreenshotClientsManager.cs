/*
 * Tracks screenshot clients in a concurrent map keyed by client id, each holding a window id, an
 * enabled flag and a set of session ids. SetClient and SetSessionsForClient each create the client
 * if it is absent, so either may be called first. Enabling is switched per window, and
 * AreClientsForSession asks whether any enabled client covers a session.
 */
using Dratanor.ConnectionManager.Core.Managers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Dratanor.ConnectionManager.Core.Managers
{
    internal class ScreenshotsClientsManager : IScreenshotsClientsManager
    {
        internal class ScreenshotsClient
        {
            public ScreenshotsClient(string ClientId, string WindowId, List<string> SessionIds)
            {
                this.ClientId = ClientId;
                this.WindowId = WindowId;
                this.SessionIds = SessionIds;
                IsEnabled = true;
            }
            public string WindowId { set; get; }
            public string ClientId { set; get; }
            public bool IsEnabled { set; get; }
            public Dictionary<string, string> Sessions { set; get; }
            public List<string> SessionIds { 
                set {
                    // Each id maps to itself, so a null list gives an empty dictionary and a
                    // duplicate id makes ToDictionary throw.
                    this.Sessions = value?.ToDictionary((s) => s) ?? new Dictionary<string, string>();                    
                } 
            }
            
        }
        private readonly ConcurrentDictionary<string, ScreenshotsClient> _streamingClients = new();  // Key is streamingClientId
        public ScreenshotsClientsManager()
        {

        }

        public bool AreClientsForSession(string sessionId)
        {   
            // Disabled clients are skipped even if they list the session.
            return _streamingClients.Where((ssClient) => ssClient.Value.IsEnabled).Any((s) => s.Value.Sessions.ContainsKey(sessionId));
        }

        public void EnableClientsForWindow(string windowId, bool enable)
        {   
            _streamingClients.Values.Where((client) => client.WindowId == windowId).ToList().ForEach((client) => client.IsEnabled = enable);
        }

        public void RemoveClient(string clientId)
        {
            ScreenshotsClient client;
            var cl = _streamingClients.TryRemove(clientId, out client);
        }

        public void SetClient(string clientId, string windowId)
        {
            if(_streamingClients.TryGetValue(clientId, out var client)) 
            { 
                // Only the window changes; sessions and the enabled flag keep their values.
                client.WindowId= windowId;
                return;
            }

            // A new client starts enabled with an empty session set.
            _streamingClients[clientId] = new ScreenshotsClient(clientId, windowId, null);
        }

        public void SetSessionsForClient(string clientId, List<string> sessionIds)
        {
            
            if (_streamingClients.TryGetValue(clientId, out var client))
            {
                client.SessionIds = sessionIds;
                return;
            }

            // WindowId stays null, so EnableClientsForWindow cannot match this client until
            // SetClient gives it a window.
            _streamingClients[clientId] = new ScreenshotsClient(clientId, null, sessionIds);
        }
    }
}
