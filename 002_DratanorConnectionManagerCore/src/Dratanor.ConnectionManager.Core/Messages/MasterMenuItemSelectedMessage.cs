/*
 * Declares a sealed MvvmCross messenger message carrying a repository id and an optional Type.
 * When that Type argument is omitted, SidebarNodeModel is null.
 */
using System;
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public sealed class MasterMenuItemSelectedMessage : MvxMessage
    {
        public MasterMenuItemSelectedMessage(object sender, string repositoryId, Type sidebarNodeModel = null) : base(sender)
        {
            RepositoryId = repositoryId;
            SidebarNodeModel = sidebarNodeModel;
        }

        public string RepositoryId { get; private set; }

        public Type SidebarNodeModel { get; private set; }
    }
}
