// Namespaces that Core's files name in using lines without calling anything in them and that no part
// holds. Each gets one internal marker so that the using line binds.

namespace Dratanor.ConnectionManager.Common.Abstractions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Configuration
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Constants.Plugin
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Contexts
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.DTO
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Delegates
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Extensions.EnumExtensions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Helpers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Interfaces.Notification
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Interfaces.Providers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Interfaces.Repository.CommonConnection
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Interfaces.ServiceFactories
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Interfaces.Services
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Logging
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Models.Actions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Models.Configuration
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Models.GroupPolicy
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Models.LocalSettings
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Models.PlatformNodes
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Models.SequencesData
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Models.ServiceHostResponseModels
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Models.Sessions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Platforms
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Providers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Providers.AWS.Responses
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Providers.AzureVaultKeys.Responses
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Providers.EntraId.Responses
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Providers.GoogleCloud.Responses
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Providers.HashiCorp.Responses
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Providers.Swimlane.Responses
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Repositories
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Repository
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Security
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Serializers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Services
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Services.Base.Impl
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Services.Configuration
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Services.Impl
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Services.SaveFile
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Services.SessionRecording
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.SidebarNodeViewModel
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Test
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Tools
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Types
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Utilities
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Utils.Comparers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Accessibility
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Applications
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Behaviours
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Commands
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Comparers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Configs
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Configuration
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Controllers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Controls.Bar
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Converter
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.DataAccess.Repositories
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Dialogs.EntitySecuritySettings.Events
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Dialogs.Enums
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions.InfoDialogs
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Dialogs.Requests
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Dialogs.Validators
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels.InfoDialogs
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Enumerations
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Enums
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Events
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ExtensionMethods
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Extensions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Extensions.Utf8Strings
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Extenstions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ExtraClasses
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Globalization
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.GroupNodes
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Handlers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Handlers.SshShell
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Helpers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Initialization
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Interactions.DisabledFeature.Models
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Interactions.SynchronizeCredential
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Interfaces
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.IocCollections.Factories
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Logging
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.LoginWizard.Abstractions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Managers.ApplicationUpdater.Interfaces
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Managers.Base
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Managers.EventArgs
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Managers.GlobalStateUpdater
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Managers.PamConnectionLauncher
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Managers.PamConnectionLauncher.Interfaces
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Managers.PamLastLoginChangedProcessor
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Managers.Reminders
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Managers.Sequences.Models
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Managers.Storage
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Managers.Storage.Models
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Mapper
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Mappers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Messages.TerminalTab
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Models
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Models.Requests
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Navigation
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Navigation.ExternalDataProviders
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Navigation.Interfaces
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Operations.Local.Commands
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.PasswordSaverProviders
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Providers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Providers.Auth
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Providers.Identity.Models
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Providers.Search.Models
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.QuickSearchHandlers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Repositories
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Repositories.Local
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Repository
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Requests
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Results
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Sections
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Services.PamProcess
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Services.PamProcess.Models
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Services.Reporting
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ServicesInterfaces
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Session
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Specifications
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Tabs
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Tabs.OperationStepsTab
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Tools
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Translations
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.UseCases
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.UserControls
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Utilities
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Utils.RestClient
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Utils.ScriptsExporter
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Utils.ScriptsExporter.Models
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Utils.SecretDataConverters
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Utils.Sorting
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Utils.Sorting.Comparers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Validations
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Validators
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Attachments
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Dashboards
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Export
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Import
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Items
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Monitor
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation.Actions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation.SshBroker
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation.Status
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation.Tiles
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation.Toolbar
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Parameters
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Pickers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Repository
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.RepositoryContent
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Results
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.SecretSelection
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.SessionGroups
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.SettingsLogic
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Shortcuts
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Tabs
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.ToolBars
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.ToolTipTemplates
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.Tree
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Export
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Export.Models
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.ExternalStorage.APIConnectors
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.ExternalStorage.Helpers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.ExternalStorage.Models.SecretServerBindings
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.ExternalStorage.Services
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.ExternalStorage.Tools
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.LocalStorage.Adapter
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.LocalStorage.Context
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.LocalStorage.Entities
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.LocalStorage.Helpers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.LocalStorage.Interfaces
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.LocalStorage.Messages
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.LocalStorage.Models.Entities
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.LocalStorage.Repositories
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.LocalStorage.Repositories.Interfaces
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.LocalStorage.Services
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Localization
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretCheckoutManager
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.ApiWrappers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Args
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.BaseAPI.Extensions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Configuration
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Enumerations
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Exceptions.Session
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Extensions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Healtcheck
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Interfaces
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Managers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.Checkout
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.MultiRename
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.RestClient
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretAccess
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer.CheckOut
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer.Folders
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer.SecretAccessRequests
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.SmallSecrets
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.SmallSecrets.SshBrokering
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.Wizard
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.Wizard.Requests
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Service
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Services
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecretServer.Services.Interfaces
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecureStrings.Extensions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecureStrings.Messages
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.SecureStrings.WPM
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.TransportProtocols
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Validators
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.WebPasswords.Common.Enums
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.WebPasswords.Common.Gateway
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.WebPasswords.Common.Interaction
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.WebPasswords.Common.WebRequestManagers
{
    internal static class NamespaceMarker { }
}
