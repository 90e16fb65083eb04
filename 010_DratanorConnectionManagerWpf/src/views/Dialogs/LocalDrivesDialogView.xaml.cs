/*
 * Shows the machine's drive roots in a modal list with a check box each, marking which drives the
 * view model holds as shared. The first LayoutUpdated that finds a nonzero size and a
 * LocalDrivesDialogViewModel as DataContext reads the drives and sends them through
 * SetDrivesCommand. It then binds SharedDrives one-way from the view model. Every new SharedDrives
 * value rebuilds the list items against the drives read then, so that read has to come before the
 * binding is applied.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Wpf.Interactions;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;


namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(LocalDrivesDialogView), Modal = true)]
    public partial class LocalDrivesDialogView : DialogViewBase
    {
        /// <summary>
        /// Stops the setup from running again, since LayoutUpdated fires on every layout pass.
        /// </summary>
        private bool loaded = false;
        private List<string> currentDrives;

        private MvxObservableCollection<string> sharedDrives;
        public MvxObservableCollection<string> SharedDrives
        {
            get => sharedDrives;

            set
            {
                sharedDrives = value;
                // The one-way binding pushes each new view-model value through here, so every push
                // rebuilds the list.
                SynchronizeDrives();
            }
        }


        private DialogToModelCommand<LocalDrivesDialogView, LocalDrivesDialogViewModel, List<string>> setDrivesCommand;

        public LocalDrivesDialogView()
        {
            InitializeComponent();
        }

        private List<string> GetLogicalDrives()
        {
            List<string> result = new List<string>();
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                // DriveInfo.Name is the root directory, such as "C:\", and it is also the string
                // matched against SharedDrives.
                result.Add(drive.Name ?? "");
            }
            return result;
        }

        private void SynchronizeDrives()
        {
            // The null-conditional makes a null SharedDrives compare false, so null and empty both
            // take the else branch.
            if (SharedDrives?.Count > 0)
            {
                // Shared {C:\, Z:\} against current {C:\, D:\} gives C:\ checked and D:\
                // unchecked, and Z:\ is not listed at all.
                List<string> intersect = SharedDrives.ToList().Intersect(currentDrives).ToList();
                ListBoxDrives.ItemsSource = currentDrives.Select(d => new Drive { Name = d, IsChecked = intersect.Contains(d) });

            }
            else
            {
                // A null SharedDrives checks every drive, while an empty one checks none.
                ListBoxDrives.ItemsSource = currentDrives.Select(d => new Drive { Name = d, IsChecked = SharedDrives == null });
            }
        }


        private void DialogViewBase_LayoutUpdated(object sender, EventArgs e)
        {
            // Requires a nonzero size and the right view-model type, so the earlier layout passes
            // before the window is sized or bound are skipped.
            if (!loaded && this.ActualHeight > 0 && this.ActualWidth > 0 && this.DataContext is LocalDrivesDialogViewModel)
            {
                currentDrives = GetLogicalDrives();
                setDrivesCommand = new DialogToModelCommand<LocalDrivesDialogView, LocalDrivesDialogViewModel, List<string>>(this, viewModel => viewModel.SetDrivesCommand);
                // Runs before the binding below, so the view model gets the drive list before
                // SharedDrives is first pushed.
                setDrivesCommand.Execute(currentDrives);


                this.CreateBindingSet<LocalDrivesDialogView, LocalDrivesDialogViewModel>().
                                Bind(this).For(view => view.SharedDrives).To(model => model.SharedDrives).
                                OneWay().Apply();
                loaded = true;
            }
        }

        internal class Drive
        {
            public string Name { get; set; }
            public bool IsChecked { get; set; }

        }
    }
}
