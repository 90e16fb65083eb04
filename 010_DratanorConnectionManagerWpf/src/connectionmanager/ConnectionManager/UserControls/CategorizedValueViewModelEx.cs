/*
 * Wraps an existing categorized value view model in a WPF-side subclass that copies its child
 * values, category flag and name, and adds a settable parent-category flag.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Platforms.Wpf.Views;
using System.Windows;
using System.Windows.Controls;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    public class CategorizedValueViewModelEx : CategorizedValueViewModel
    {
        public CategorizedValueViewModelEx(CategorizedValueViewModel cat)
        {
            this.ChildValues = cat.ChildValues;
            this.IsCategory = cat.IsCategory;
            this.Name = cat.Name;
        }
        public bool HasParentCategory { get; set; }
    }
}
