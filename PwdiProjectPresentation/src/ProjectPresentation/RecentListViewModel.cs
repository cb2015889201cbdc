/*
 * Holds the recent-projects list in memory and mirrors it to a string collection obtained through
 * a delegate, saving the application settings after each change. Items are parsed once at
 * construction. Adding a document moves its entry, or a new entry for it, to the front and trims
 * the list to MaxListSize. Removal drops one entry. Each change that alters order or content is
 * written back by Save.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.Properties;
using PwdiProjectPresentation.ProjectStorage;

namespace PwdiProjectPresentation.ProjectPresentation
{
    public class RecentListViewModel : PropertyObservable
    {
        public delegate StringCollection GetStringCollection();

        private readonly GetStringCollection _getList;
        private int MaxListSize = Settings.Default.MaxListSize;

        public RecentListViewModel(ProjectBrowserViewModel parent, GetStringCollection getteer)
        {
            Items = new ObservableCollection<RecentListItem>();
            ProjectBrowserViewModel = parent;
            _getList = getteer;
            foreach (var item in _getList())
                Items.Add(RecentListItem.FromString(item, this));
            // This is subscribed after the initial fill, so only later changes raise the NotEmpty
            // notification.
            Items.CollectionChanged += (o, e) => OnPropertyChanged(()=> NotEmpty);

        }

        public ObservableCollection<RecentListItem> Items { get; private set; }

        public ProjectBrowserViewModel ProjectBrowserViewModel { get; set; }

        public void AddProjectDocument(IProjectDocument doc)
        {
            // Documents are matched by ID against Odmaid, so reopening a known project reorders
            // the list rather than adding a duplicate.
            var item = Items.FirstOrDefault(i => i.Odmaid == doc.ID);
            if (item == null)
            {
                try
                {
                    Items.Add(new RecentListItem(this)
                    {
                        Moniker = doc.Moniker,
                        Odmaid = doc.ID,
                        Name = doc.ID.IsOdmaid() ? (doc.Moniker.GetFileName() + doc.ID.GetVersionSuffix()) 
                                                 : doc.Moniker
                    });
                    // The new item was appended at the end; after the move to the front, the last
                    // index holds the oldest entry, and the oldest entries are dropped while the
                    // list exceeds MaxListSize.
                    var count = Items.Count - 1;
                    if (Items.Count > 1)
                        Items.Move(count, 0);
                    // Example with MaxListSize 3: [A,B,C] plus D becomes [A,B,C,D], then
                    // [D,A,B,C], then [D,A,B].
                    while (Items.Count > MaxListSize)
                        Items.RemoveAt(Items.Count - 1);
                    Save();
                }
                catch { }
            }
            else
            {
                var index = Items.IndexOf(item);
                // An item already at the front leaves the order unchanged, so nothing is saved.
                if (index != 0)
                {
                    Items.Move(index, 0);
                    Save();
                }
            }
        }

        public void RemoveProjectItem(RecentListItem item)
        {
            if (item != null)
                Items.Remove(item);
            Save();
        }

        private void Save()
        {
            // The delegate is called again for each step, so Save writes into whatever collection
            // it returns on each call.
            _getList().Clear();

            foreach (var item in Items)
                _getList().Add(item.ToString());

            Settings.Default.Save();
        }

        public bool NotEmpty { get { return Items.Count > 0; } }
    }
}
