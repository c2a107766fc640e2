/*
 * Hosts one export run. On load it sends the forms host's events to itself, then starts the view
 * model's export with the host's handle and the export window that supplies the settings. Cancel
 * and media events go straight to the view model, and Dispose releases it.
 */
using System;
using System.Windows;
using DalnoLor.ViewModel;

namespace DalnoLor.View
{
    /// <summary>
    /// The progress of an export, convert or connect; DialogResult is true when it finished.
    /// </summary>
    public partial class ProgressWindow : Window, IEventListenable, IDisposable
    {
        private readonly ExportWindow dataSource;
        private readonly CNorbelioProgressWindowViewModel ViewModel;

        public ProgressWindow(ExportWindow exportWindow)
        {
            InitializeComponent();
            dataSource = exportWindow;
            ViewModel = new CNorbelioProgressWindowViewModel(this);
            DataContext = ViewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            formsHost.ParentListenableWnd = this;
            // Started on load because the host's handle exists only then.
            ViewModel.StartExport(formsHost.Handle, dataSource, this);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.OnCancel();
        }

        public void OnMediaEvent(int eventCode, uint errorCode)
        {
            ViewModel.OnMediaEvent(eventCode, errorCode);
        }

        /// <summary>
        /// Size changes of the host are ignored in this window.
        /// </summary>
        public void OnSizeChangedChildFormsHost(int newWidth, int newHeight)
        {
        }

        /// <summary>
        /// Nothing here calls this on close, so the code that creates the window has to call it.
        /// </summary>
        public void Dispose()
        {
            ViewModel.Dispose();
        }
    }
}
