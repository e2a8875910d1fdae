/*
 * Backs the main window: it keeps the sorted type list and the items of the selected type, and
 * runs one background worker at a time for loading, deleting, shrinking, duplicating, exporting,
 * importing and packaging. StartWorker sets IsBusy and hooks progress and completion; the
 * completion handler clears the busy state, resets Progress, reloads items when the run asked for
 * it and forwards any error through WorkerException. Initialize must run before any operation,
 * because it reads the types and creates the workers. Items arrive one by one from the retrieval
 * worker's ItemRetreived event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Valvabex.Generics;
using Valvabex.StorageManager.Contracts;

namespace StorageBrowser
{
    public class MainViewModel : ObservableModel
    {
		public event EventHandler<Exception> WorkerException;

		readonly ObservableCollection<IStoredID> m_types;
		readonly ObservableCollection<IStoredID> m_items;
		readonly Valvabex.StorageManager.Client m_storageMgr;

		IStoredID m_selectedType;
		ItemViewModel _selectedItemViewModel;
		StoredItem _selectedStoredItem;
		
		RetreiveWorker m_retreiveWorker;
		BackgroundWorker m_exportWorker;
		BackgroundWorker m_importWorker;
        BackgroundWorker m_deleteWorker;
        BackgroundWorker m_packageWorker;
        BackgroundWorker m_duplicateWorker;
       
        BackgroundWorker m_currentWorker;
		/// <summary>
		/// Set when a run should reload the item list on completion; RetreiveItems also sets it
		/// when called while busy, so the reload is deferred rather than lost.
		/// </summary>
		bool m_refresh;

		bool m_isBusy;
		int m_progress;
		int m_count;
		
		public MainViewModel(Valvabex.StorageManager.Client storageMgr)
		{
			m_storageMgr = storageMgr;
			m_types = new ObservableCollection<IStoredID>();
			m_items = new ObservableCollection<IStoredID>();
		}

		public void Initialize()
		{
			ReadTypes();

			m_exportWorker = new ExportWorker(m_storageMgr);
			m_retreiveWorker = new RetreiveWorker(m_storageMgr);
			m_importWorker = new ImportWorker(m_storageMgr);
            m_deleteWorker = new DeleteWorker(m_storageMgr);
            m_packageWorker = new PackageWorker(m_storageMgr);
            m_duplicateWorker = new DuplicateWorker(m_storageMgr);
			// Calling Initialize again creates fresh workers and reloads the types, and the new
			// retrieval worker gets its own subscription.
			m_retreiveWorker.ItemRetreived += new EventHandler<IStoredID>(RetreiveWorker_ItemRetreived);
		}

		public int Count
		{
			get { return m_count; } 
			set { 
				m_count = value;
				RaiseEvent("Count");
			}
		}

		void ReadTypes()
		{
			m_types.Clear();
			StorageInfo info;
			m_storageMgr.GetInfo(out info);
			foreach (IStoredID ID in info.Types.Values.OrderBy(t => t.Name))
			{
				Types.Add(ID);
			}
		}

		public ObservableCollection<IStoredID> Types
		{
			get { return m_types; }
		}

		public ObservableCollection<IStoredID> Items
		{
			get { return m_items; }
		}

		public IStoredID SelectedType
		{
			get { return m_selectedType; }
			set
			{
				m_selectedType = value;
				// Choosing a type starts loading its items at once; no change notification is
				// raised for this property.
				RetreiveItems();
			}
		}

		public bool IsBusy
		{
			get { return m_isBusy; }
			set { 
				m_isBusy = value;
				RaiseEvent("IsBusy");
				// IsIdle is derived from the same field, so its change must be announced too.
				RaiseEvent("IsIdle");
			}
		}

		public bool IsIdle
		{
			get { return !m_isBusy; }
		}

		public int Progress
		{
			get { return m_progress; }
			set { 
				m_progress = value;
				RaiseEvent("Progress");
			}
		}

		public void Abort()
		{
			if (m_currentWorker != null)
			{
				// This only requests cancellation; workers check it between items, so the current
				// item still finishes.
				m_currentWorker.CancelAsync();
			}
		}

		IEnumerable<IStoredID> _selectedItems;

		public IEnumerable<IStoredID> SelectedItems
		{
			get { return _selectedItems; }
			set
			{
				_selectedItems = value;
				RaiseEvent("SelectedItems");
				UpdateSelectedObject();
			}
		}

		void UpdateSelectedObject()
		{
			// Details are shown only when exactly one item is selected; zero or several selections
			// clear them.
			if (_selectedItems.Count() != 1)
			{
				SelectedObject = null;
				_selectedStoredItem = null;
			}
			else
			{
				var item = _selectedItems.First();
				StoredItem storedItem;
				m_storageMgr.Retrieve(item.ID, out storedItem);
                var vm = ItemViewModel.Create(storedItem);
                // Create may return null, and then the details are cleared as for a multiple
                // selection.
                if (vm != null)
                {
                    SelectedObject = vm;
                    _selectedStoredItem = storedItem;
                    return;
                }
                SelectedObject = null;
                _selectedStoredItem = null;
            }
		}

		public void Save()
		{
			if (_selectedItemViewModel == null)
			{
				return;
			}
			// Pushes the edits into the stored item, stamps the DateTimeModified tag with local
			// time and stores it, then copies the data back onto the item loaded at selection so
			// both stay in step.
			_selectedItemViewModel.UpdateModel();
			var storedItem = _selectedItemViewModel.StoredItem;
			storedItem.Tags.AddOrReplace(new Parameter() { Name = "DateTimeModified", Value = DateTime.Now });
			m_storageMgr.Store(storedItem);
			_selectedStoredItem.Data = storedItem.Data;
		}

		public ItemViewModel SelectedObject
		{
			get { return _selectedItemViewModel; }
			set
			{
				_selectedItemViewModel = value;
				RaiseEvent("SelectedObject");
			}
		}
        
        public void Refresh()
        {
            RetreiveItems();
        }

		void RetreiveItems()
		{
			if (SelectedType == null)
			{
				return;
			}
			if (IsBusy)
			{
				// For example, while a delete runs, picking another type only sets this flag, and
				// the completion handler then loads the new type.
				m_refresh = true;
				return;
			}
			m_items.Clear();
			StartWorker(m_retreiveWorker, SelectedType.ID, false, false);
		}

		public void Delete()
		{
            // Delete and Shrink share one worker; the bool in the tuple picks the shrink path.
            StartWorker(m_deleteWorker, Tuple.Create(SelectedItems, false), true, false);
		}

	    public void Shrink()
	    {
            StartWorker(m_deleteWorker, Tuple.Create(SelectedItems, true), true, false);
	    }

		public void Duplicate(int count)
		{
			StartWorker(m_duplicateWorker, Tuple.Create(SelectedItems, count), true, false);
		}

		public void CreatePackage(string path, string passphrase)
		{
			m_currentWorker = m_exportWorker;
			var args = new Tuple<string, IEnumerable<IStoredID>, string>(path, SelectedItems, passphrase);
			StartWorker(m_packageWorker, args, false, false);
		}

		public void Export(string path)
		{
			m_currentWorker = m_exportWorker;
			var args = new Tuple<string, IEnumerable<IStoredID>>(path, SelectedItems);
			StartWorker(m_exportWorker, args, false, false);
		}

		public void Import(IEnumerable<string> files, string passphrase)
		{
			var args = new Tuple<IEnumerable<string>, string>(files, passphrase);
			StartWorker(m_importWorker, args, true, false);
		}

		public void StartWorker(BackgroundWorker worker, object data, bool refresh, bool shrink = false)
		{
			// A request made while another worker runs is dropped silently.
			if (IsBusy)
			{
				return;
			}

			IsBusy = true;
			m_refresh = refresh;
			m_currentWorker = worker;
			
			// Handlers are attached for each run and removed in the completion handler, so a
			// worker used again is not subscribed twice.
			worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
			worker.RunWorkerAsync(data);
		}

		void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			(sender as BackgroundWorker).ProgressChanged -= worker_ProgressChanged;
			(sender as BackgroundWorker).RunWorkerCompleted -= worker_RunWorkerCompleted;
			// IsBusy must be false before RetreiveItems runs, otherwise it would only set the
			// refresh flag and return.
			IsBusy = false;
			Progress = 0;
			if (m_refresh)
			{
				RetreiveItems();
			}
			if (e.Error != null && WorkerException != null)
			{
				WorkerException(this, new EventArgs<Exception>(e.Error));
			}
		}

		void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			Progress = e.ProgressPercentage;
		}

		void RetreiveWorker_ItemRetreived(object src, EventArgs<IStoredID> args)
		{
			m_items.Add(args.Item);
			Count = m_items.Count;
		}
	}
}
