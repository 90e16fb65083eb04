/*
 * Declares an MvvmCross messenger message reporting a finished bulk explorer command for one
 * repository. It carries the command type and the lists of affected folders, and HasFolders tells
 * subscribers whether those lists matter for that command.
 */
using System.Collections.Generic;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Constants;
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages;

public class ExplorerBulkCommandCompletedMessage : MvxMessage
{
    public ExplorerBulkCommandCompletedMessage(object sender, string repositoryId, ItemCommandType commandType) :
        base(sender)
    {
        RepositoryId = repositoryId;
        CommandType = commandType;
    }

    public string RepositoryId { get; private set; }

    public ItemCommandType CommandType { get; private set; }

    /// <summary>
    /// Unlike the ids, both lists have public setters and the constructor leaves them unset, so
    /// publishers must fill them in after creating the message.
    /// </summary>
    public List<SecretFolder> DeletedFolders { get; set; }

    public List<SecretFolder> AddedOrUpdatedFolders { get; set; }

    /// <summary>
    /// Delete is true only when DeletedFolders passes IsNullOrEmpty as false, and Copy only when
    /// AddedOrUpdatedFolders does; any command type other than Delete, Copy or Cut always gives
    /// false.
    /// </summary>
    public bool HasFolders =>
        (CommandType == ItemCommandType.Delete && !DeletedFolders.IsNullOrEmpty()) ||
        (CommandType == ItemCommandType.Copy && !AddedOrUpdatedFolders.IsNullOrEmpty()) ||
        (CommandType == ItemCommandType.Cut && (!DeletedFolders.IsNullOrEmpty() || AddedOrUpdatedFolders.IsNullOrEmpty()));
}
