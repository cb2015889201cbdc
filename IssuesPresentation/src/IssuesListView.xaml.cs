using System.Windows.Controls;

namespace IssuesPresentation
{
    /// <summary>
    /// The issues list: toolbar, filters and the grid. Hands its grid to the <c>IssuesListViewModel</c>
    /// it is given as data context, which fills it.
    /// </summary>
    public partial class IssuesListView : UserControl
    {
        public IssuesListView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                var model = e.NewValue as IssuesListViewModel;
                if (null != model)
                    model.IssuesDataGrid = IssuesGrid;
            };
        }
    }
}
