/*
 * Declares an MvvmCross messenger message carrying an optional Type, which is null when the
 * constructor argument is omitted.
 */
using System;
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public class TabItemSelectedMessage : MvxMessage
    {
        public TabItemSelectedMessage(object sender, Type sidebarNodeModel = null) : base(sender)
        {
            SidebarNodeModel = sidebarNodeModel;
        }

        public Type SidebarNodeModel { get; private set; }
    }
}
