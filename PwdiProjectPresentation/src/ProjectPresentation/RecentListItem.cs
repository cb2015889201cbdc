/*
 * Represents one entry of the recent-projects list, stored as a single semicolon-separated text
 * record and rebuilt from that record by FromString. Each item takes the browser view model from
 * its owning list, and its command reopens the project through that view model unless it is
 * already the open document.
 */
using System;
using System.IO;

namespace PwdiProjectPresentation.ProjectPresentation
{
    public class RecentListItem : PropertyObservable
    {
        private const char Delimiter = ';';

        public RecentListItem(RecentListViewModel list)
        {
            OpenRecentProjectCmd = new RelayCommand(OpenRecentProjectCmdCanExecute, OpenRecentProjectCmdExecute);
            ProjectBrowserViewModel = list.ProjectBrowserViewModel;
        }

        private ProjectBrowserViewModel ProjectBrowserViewModel { get; set; }

        public string Name { get; internal set; }
        public string Odmaid { get; internal set; }
        public string Moniker { get; internal set; }

        public bool IsProjectWise { get { return Odmaid.IsOdmaid(); } }
        public bool IsProjectShare { get { return !Odmaid.IsOdmaid(); } }

        public override string ToString()
        {
            // The record order is Odmaid;Moniker;Name, which FromString reads back by position.
            return string.Concat(Odmaid, Delimiter, Moniker, Delimiter, Name);
        }

        public static RecentListItem FromString(string item, RecentListViewModel list)
        {
            var parts = item.Split(Delimiter);
            // With only two fields the name falls back to the moniker's file name, e.g.
            // "id;C:\p\a.dgn" gives Name "a.dgn".
            return new RecentListItem(list) { Odmaid = parts[0], Moniker = parts[1], Name = parts.Length > 2 ? parts[2] : Path.GetFileName(parts[1]) };
        }

        public RelayCommand OpenRecentProjectCmd { get; set; }

        public void OpenRecentProjectCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                // Skipping the project that is already open avoids reopening it and raising a
                // needless change notification.
                if (ProjectBrowserViewModel.ProjectDocument != null && ProjectBrowserViewModel.ProjectDocument.Odmaid == Odmaid)
                    return;

                ProjectBrowserViewModel.OpenProject(Odmaid);
                ProjectBrowserViewModel.RaiseProjectChanged();
            }
        }

        public bool OpenRecentProjectCmdCanExecute(object parameter)
        {
            return true;
        }
    }
}
