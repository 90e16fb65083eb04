using System;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    /// <summary>What the explorer grid shows (ExplorerViewModelBase.ContentType; ExplorerView picks its layout by it).</summary>
    public enum ExplorerContentType
    {
        None,
        Default,
        Root,
        AllRepositories,
        Repository,
        RepositoryLocal,
        RepositoryLocked,
        RepositoryUnlocking,
        RepositorySecretServer,
        RepositorySecretServerLocked,
        SecretServer,
        LocalStore,
        FolderLocal,
        Entities,
        List,
        ResultsLocal,
        NoMatchFind,
        NoRecordsFound,
    }

    /// <summary>The explorer toolbar commands that are shown (ExplorerViewModelBase.UpdatePossibilities).</summary>
    [Flags]
    public enum ToolbarCommandsVisibility
    {
        Default = Dratanor.ConnectionManager.Core.Constants.ToolbarCommands.DEFAULT,
        SingleMode = Dratanor.ConnectionManager.Core.Constants.ToolbarCommands.SINGLE_MODE,
        OpenEditCheckoutExtend = Dratanor.ConnectionManager.Core.Constants.ToolbarCommands.TOOLBAR_OPEN_EDIT_CHECKOUT_EXTEND,
        CreateSshGroup = Dratanor.ConnectionManager.Core.Constants.ToolbarCommands.TOOLBAR_CREATE_SSH_GROUP,
        SetFolderEditCheckoutExtend = Dratanor.ConnectionManager.Core.Constants.ToolbarCommands.TOOLBAR_SET_FOLDER_EDIT_CHECKOUT_EXTEND,
        CopyCut = Dratanor.ConnectionManager.Core.Constants.ToolbarCommands.TOOLBAR_COPY_CUT,
    }
}

namespace Dratanor.ConnectionManager.Core.Constants
{
    /// <summary>Bits of <see cref="ViewModels.ToolbarCommandsVisibility"/> as ExplorerViewModelBase combines them.</summary>
    public static class ToolbarCommands
    {
        public const int DEFAULT = 1;
        public const int SINGLE_MODE = 2;
        public const int TOOLBAR_OPEN_EDIT_CHECKOUT_EXTEND = 4;
        public const int TOOLBAR_CREATE_SSH_GROUP = 8;
        public const int TOOLBAR_SET_FOLDER_EDIT_CHECKOUT_EXTEND = 16;
        public const int TOOLBAR_COPY_CUT = 32;
    }
}

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    /// <summary>Steps of the Secret Server vault dialog, in order (Back goes one step down).</summary>
    public enum VaultCreatingSteps
    {
        InputSS,
        // the create dialog opens on this step (its Prepare names it Credentials): name and URL, read back as InputSS
        Credentials = InputSS,
        SelectLoginType,
        Connecting,
        SelectTemplates,
        ParametersCreation,
    }
}
