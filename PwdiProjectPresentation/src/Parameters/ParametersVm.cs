/*
 * Tree view models for browsing parameters. A CategoryNodeVm builds its children lazily: first its
 * subcategories, then its parameters, each in list order. A ParameterNodeVm is a semibold leaf
 * whose tooltip is its expression.
 */
using System.Collections.ObjectModel;
using PwdiProjectPresentation.NodeViewModels;

namespace PwdiProjectPresentation.Parameters
{
    public class ParameterNodeVm : BaseTreeNodeVm
    {
        protected ParameterBase _param;

        internal ParameterNodeVm(BaseTreeNodeVm parent, ParameterBase p) : base(parent, p)
        {
            _param = p;
            // The tooltip is captured once at construction, while the Expression property reads
            // the parameter again on each access.
            ToolTip = p.Expression;
            FontWeight = System.Windows.FontWeights.SemiBold;
        }

        public override ObservableCollection<BaseTreeNodeVm> Children { get { return null; } }

        public string Expression
        {
            get
            {
                return _param.Expression;
            }
        }
    }

    public class CategoryNodeVm : BaseTreeNodeVm
    {
        protected CategoryBase _cat;
        public CategoryNodeVm(BaseTreeNodeVm parent, CategoryBase c) : base(parent, c)
        {
            _cat = c;
            ToolTip = c.Name;
        }

        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                // The children are built on first read and then cached, so categories or
                // parameters added to _cat later do not appear.
                if (_children == null)
                {
                    _children = new ObservableCollection<BaseTreeNodeVm>();
                    // build sub categories
                    foreach (var cb in _cat.Categories)
                    {
                        _children.Add(new CategoryNodeVm(this, cb));
                    }
                    foreach (var p in _cat.Parameters)
                    {
                        _children.Add(new ParameterNodeVm(this, p));  
                    }
                }
                return _children;
            }
        }
    }
}
