using System.Windows;
using MvvmCross.ViewModels;

// Types that AppPresenterMvvmCross8Fix.Close names in its list of windows to close; nothing in the repository
// shows them or their view models, so they are plain windows (and a plain view model) under the names it uses.
// (Its using line of Dratanor.ConnectionManager.Mvx.Common stays as a comment: a namespace of that name would hide
// MvvmCross's Mvx class from every file of the program.)
namespace Dratanor.ConnectionManager.AppModules
{
    public class AuthenticationWindow : Window { }

    public class ApproveSSUrlDialog : Window { }

    public class TlsValidationBypassDialog : Window { }

    public class SaveCredentialsWindow : Window { }
}

namespace Dratanor.ConnectionManager.Services
{
    public class DialogRdpPasswordScreenshot : Window { }

    public class ShellSizeWindow : Window { }

    public class CustomMessageBox : Window { }

    public class SettingsWindow : Window { }

    public class SuperMessageBoxWindow : Window { }
}


namespace Dratanor.ConnectionManager.Wpf.Views.AppUpdate
{
    public class UpdateAvailableView : Window { }
}

namespace Dratanor.ConnectionManager.Wpf.Providers
{
    public class NavigationProviderViewModel : MvxViewModel { }
}
