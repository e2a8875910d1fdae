/*
 * Main window of the browser: it asks for a storage volume, connects a storage client to it and
 * binds a new MainViewModel as DataContext, and it repeats this whenever the user picks another
 * volume. Button handlers check the selection where needed, show dialogs, then call the view
 * model, turning exceptions into error message boxes. Clicking a column header sorts the item list
 * through its default collection view. The window also implements the WinForms IWin32Window so
 * that folder dialogs can use it as owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using Valvabex.Security.Accounts;
using Valvabex.StorageManager.Contracts;
using Binding = System.Windows.Data.Binding;
using MessageBox = System.Windows.MessageBox;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace StorageBrowser
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, System.Windows.Forms.IWin32Window
	{
		Valvabex.StorageManager.Client m_storageMgr;

		/// <summary>
		/// Kept across exports so the dialog reopens on the folder chosen last.
		/// </summary>
		System.Windows.Forms.FolderBrowserDialog m_ExportDialog = new System.Windows.Forms.FolderBrowserDialog();

		private MainViewModel m_viewModel;

		/// <summary>
		/// Together with m_lastDirection, this lets a second click on the same header reverse the
		/// sort.
		/// </summary>
		private GridViewColumnHeader m_lastHeaderClicked;
		
		#region Public Interface

		public MainWindow()
		{
			InitializeComponent();

            // The volume is chosen inside the constructor, before the window is shown, so a
            // cancelled choice exits before anything appears.
            SelectVolume();
		}

	    void SelectVolume()
	    {
	        try
	        {
                // Dispose of old view model/storage manager
                if (m_viewModel != null)
                {
                    // The old view model is unsubscribed so its worker errors no longer reach this
                    // window.
                    m_viewModel.WorkerException -= m_viewModel_WorkerException;
                }
	            if (m_storageMgr != null)
	            {
	                m_storageMgr.Disconnect();
	            }

                // Assert the Valvabex Service account
                AccountManager.AssertValvabexServiceAccount();

                var dlg = new VolumeSelectionView();
	            var dialogResult = dlg.ShowDialog();
	            // Cancelling the volume dialog ends the process with exit code 1, also when
	            // switching away from a volume that is already open.
	            if (dialogResult == null || !(bool) dialogResult)
	            {
                    Environment.Exit(1);
	            }

	            Volume = dlg.Volume;
                m_storageMgr = new Valvabex.StorageManager.Client(dlg.Volume);
                m_storageMgr.Connect();
                m_viewModel = new MainViewModel(m_storageMgr);
                m_viewModel.WorkerException += m_viewModel_WorkerException;
                m_viewModel.Initialize();

		        var volumeName = string.IsNullOrEmpty(dlg.Volume) ? "Default" : dlg.Volume; // Null = default volume
		        Title = string.Format("Storage Browser - {0}", volumeName);
	        }
	        catch (Exception ex)
	        {
	            // Any failure while connecting or building the view model is shown and then ends
	            // the process.
	            HandleException("Failed to initialize", ex);
	            Environment.Exit(1);
	        }

			this.DataContext = m_viewModel;
	    }

	    string Volume { get; set; }

		#endregion

		#region Window Events

		/// <summary>
		/// Window closing, abort any operation and disconnect from volume
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Abort only requests cancellation and does not wait before the client is
			// disconnected.
			m_viewModel.Abort();
			if (m_storageMgr != null)
			{
				m_storageMgr.Disconnect();
			}
		}

		#endregion

		#region Button Events

		/// <summary>
		/// Abort request 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void btnAbort_Click(object sender, RoutedEventArgs e)
		{
			m_viewModel.Abort();
		}

		/// <summary>
		/// Import request
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void btnImport_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The import passphrase comes from its own text box, separate from the one used
				// for packages.
				DoImport(txtPassphraseImport.Text);
			}
			catch (Exception ex)
			{
				HandleException("Import failed", ex);
			}
		}

		/// <summary>
		/// Export request
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void btnExport_Click(object sender, RoutedEventArgs e)
		{
			// Export, delete, package and duplicate all refuse to start with an empty selection.
			if (!VerifySelection())
			{
				return;
			}
			try
			{
				DoExport();
			}
			catch (Exception ex)
			{
				HandleException("Export failed", ex);
			}
		}



		/// <summary>
		/// Delete request
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			if (!VerifySelection())
			{
				return;
			}
			try
			{
				m_viewModel.Delete();
			}
			catch (Exception ex)
			{
				HandleException("Delete failed", ex);
			}
		}

        /// <summary>
        /// Shrink database
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnShrink_Click(object sender, RoutedEventArgs e)
        {
            // There is no selection check here, since the shrink path ignores the selected items.
            try
            {
                m_viewModel.Shrink();
            }
            catch (Exception ex)
            {
                HandleException("Shrink failed", ex);
            }
        }

		/// <summary>
		/// Selection changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void lstItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Cast is deferred, so the view model holds a live query over the list's selection;
			// any later enumeration, such as by a worker, sees the selection as it is at that
			// moment.
			var list = lstItems.SelectedItems.Cast<IStoredID>();
			try
			{
				m_viewModel.SelectedItems = list;
			}
			catch (Exception ex)
			{
				HandleException("Selection failed", ex);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Verify selection list
		/// </summary>
		/// <returns>True if there are selected items, otherwise false</returns>
		bool VerifySelection()
		{
			if (lstItems.SelectedItems.Count == 0)
			{
				MessageBox.Show("No items selecteds", Title);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Thrown by the view model
		/// </summary>
		/// <param name="source"></param>
		/// <param name="error"></param>
		void m_viewModel_WorkerException(object source, EventArgs<Exception> args)
		{
			// Forwarded errors come from the completion handler, which runs on the UI thread, so a
			// message box can be shown directly.
			HandleException("Unknowm worker error", args.Item);
		}

		/// <summary>
		/// Generic exception handling
		/// </summary>
		/// <param name="message"></param>
		/// <param name="e"></param>
		void HandleException(string message, Exception e)
		{
			MessageBox.Show(this, string.Format("{0} : {1}", message, e.Message), Title, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <summary>
		/// Handle sorting request
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
		{
			var headerClicked = e.OriginalSource as GridViewColumnHeader;
			// The padding header fills the space to the right of the last column and has no column
			// to sort by.
			if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
			{
				System.ComponentModel.ListSortDirection direction;
				if (headerClicked != m_lastHeaderClicked)
				{
					direction = System.ComponentModel.ListSortDirection.Ascending;
				}
				else
				{
					direction = m_lastDirection == System.ComponentModel.ListSortDirection.Ascending ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending;
				}
				// The header text is used as the property path, so a header reading Name sorts by
				// the Name property of each item.
				var sortBy = headerClicked.Column.Header as string;
				Sort(sortBy, direction);
				m_lastHeaderClicked = headerClicked;
				m_lastDirection = direction;
			}
		}

		/// <summary>
		/// Sort list based on user request
		/// </summary>
		/// <param name="sortBy"></param>
		/// <param name="direction"></param>
		void Sort(string sortBy, System.ComponentModel.ListSortDirection direction)
		{
			ICollectionView dataView = CollectionViewSource.GetDefaultView(lstItems.ItemsSource);
			// Old descriptions are cleared so only the latest column sorts the list.
			dataView.SortDescriptions.Clear();
			SortDescription sd = new SortDescription(sortBy, direction);
			dataView.SortDescriptions.Add(sd);
			dataView.Refresh();
		}

		System.ComponentModel.ListSortDirection m_lastDirection;

		void btn_Save(object sender, RoutedEventArgs e)
		{
			try
			{
				this.Cursor = Cursors.Wait;
				m_viewModel.Save();
				this.Cursor = Cursors.Arrow;
				MessageBox.Show(this, "Saved!");
			}
			catch (Exception ex)
			{
				// The cursor is restored here as well, since the exception skips the reset in the
				// try block.
				this.Cursor = Cursors.Arrow;
				HandleException("Save failed", ex);
			}
		}

		void btnRefresh_Click(object sender, RoutedEventArgs e)
		{
            // If a worker is running, the reload happens when it completes.
            m_viewModel.Refresh();
            
		}

		void btnRefreshTypes_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Re-reads the types and recreates the workers of the current view model.
				m_viewModel.Initialize();
			}
			catch (Exception ex)
			{
				HandleException("Refresh types failed", ex);
			}
            
		}

	    void btnSelectVolume_Click(object sender, RoutedEventArgs e)
	    {
            SelectVolume();
	    }

		void btnPackage_Click(object sender, RoutedEventArgs e)
		{
            if (!VerifySelection())
            {
                return;
            }

            var folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            folderDlg.RootFolder = System.Environment.SpecialFolder.Desktop;
            folderDlg.SelectedPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var folderResult = folderDlg.ShowDialog(this);
            if (folderResult == System.Windows.Forms.DialogResult.OK)
            {
                var pathPackageFile = folderDlg.SelectedPath;
				try
				{
                    // The package always has this fixed name inside the chosen folder; answering
                    // No deletes an existing one, and Yes leaves it for the package worker.
                    var packageFile = System.IO.Path.Combine(pathPackageFile, "StorageBrowser.package");
                    if (System.IO.File.Exists(packageFile) && MessageBox.Show("Package exists. Click YES to append to an existing package, NO to create a new package", "Package", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        File.Delete(packageFile);
                    }
                    // CreatePackage only starts the worker, so the folder prompt below can appear
                    // while the package is still being written, and errors during the run come
                    // back through WorkerException instead.
                    m_viewModel.CreatePackage(pathPackageFile, txtPassphrase.Text);
					
				        if (MessageBox.Show("Open containing folder?", this.Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				        {
					        System.Diagnostics.Process.Start("explorer", pathPackageFile);
				        }
				}

				catch (Exception ex)
				{
					HandleException("Package creation failed", ex);
				}
                
            }
		}

		void btnDuplicate_Click(object sender, RoutedEventArgs e)
		{
			if (!VerifySelection())
			{
				return;
			}
			try
			{
				// A non-numeric count throws from int.Parse and ends in the error box below.
				int count = int.Parse(txtDuplicateCount.Text);
				m_viewModel.Duplicate(count);
			}
			catch (Exception ex)
			{
				HandleException("Delete failed", ex);
			}
		}

	    IntPtr System.Windows.Forms.IWin32Window.Handle
	    {
	        get
	        {
                // This works only once the window has a presentation source, that is, after it has
                // been shown.
                var source = (HwndSource)PresentationSource.FromVisual(this);
                return source.Handle;
            }
        }

		void DoExport()
		{
			var result = m_ExportDialog.ShowDialog(this);
			if (result == System.Windows.Forms.DialogResult.OK)
			{
				// Set exported path
				var path = m_ExportDialog.SelectedPath;
				// Export runs in the background, so the folder may still be filling when the
				// prompt appears.
				m_viewModel.Export(path);
				
				if (MessageBox.Show("Open containing folder?", this.Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					System.Diagnostics.Process.Start("explorer", path);
				}
			}
		}

		/// <summary>
		/// Import button clicked
		/// </summary>
		void DoImport(string passphrase)
		{
			// Open file dialog with components of the current stored item to import
			Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Storage items (.xml)|*.xml";
		    // Package files can be imported only by super users and administrators; everyone else
		    // sees only the .xml filter.
		    if (AccountManager.IsInRole(ValvabexRoles.VALVABEX_SUPER_USER) || AccountManager.IsInRole(ValvabexRoles.VALVABEX_ADMINISTRATOR))
		    {
                openFileDialog.Filter += "|Package (.package)|*.package";
		    }
            openFileDialog.Multiselect = true;

            // A null dialog result counts as cancel.
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                var fileNames = openFileDialog.FileNames;
                m_viewModel.Import(fileNames, passphrase);
            }
		}

	    #endregion
	}
}
