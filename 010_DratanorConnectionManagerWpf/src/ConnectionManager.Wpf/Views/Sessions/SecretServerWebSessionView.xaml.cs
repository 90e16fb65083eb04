/*
 * Code-behind for a tab-hosted web session view whose only work is loading its XAML content
 * through InitializeComponent.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Wpf.Attributes;
using Microsoft.Extensions.Logging;
using MvvmCross;
using System.Windows;
using System.Windows.Interop;
using Dratanor.ConnectionManager.Wpf.Utills;

namespace Dratanor.ConnectionManager.Wpf.Views.Sessions
{
	[TabPresentation(ShowInMainWindow = true, TabControl = "AppTabs", OpenNewTab = false)]
	public partial class SecretServerWebSessionView
	{
		public SecretServerWebSessionView()
		{
			this.InitializeComponent();
		}
	}
}
