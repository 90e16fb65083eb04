/*
 * Gives each wait-state scope its own GUID string identity and a waiting flag that can be set.
 */
using MvvmCross.Plugin.Messenger;
using System;


namespace Dratanor.ConnectionManager.Core.Managers
{
    internal class AppWaitStateScope : IWaitStateScope
    {
        public AppWaitStateScope()
        {
            // Set only here, and the private setter keeps it unchanged after construction.
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; private set; }
        public bool IsInWaitState { get; set; }
    }
}
