using System.Collections.ObjectModel;
using System.Windows;
using PwdiProject;

namespace PwdiProjectPresentation.NodeViewModels
{
    /// <summary>
    /// Base of every tree node: the bound project object, the parent, the children and what the
    /// tree shows of the node.
    /// </summary>
    public abstract class BaseTreeNodeVm : PropertyObservable
    {
        protected BaseTreeNodeVm _parent;

        /// <summary>
        /// Null until Children builds it; setting it to null makes the next read of Children
        /// rebuild it. Other nodes clear it on their parent, hence internal.
        /// </summary>
        protected internal ObservableCollection<BaseTreeNodeVm> _children;

        private string _name;
        private string _image;
        private string _toolTip;
        private FontStyle _fontStyle = FontStyles.Normal;
        private FontWeight _fontWeight = FontWeights.Normal;
        private bool _isPwMapped;
        private bool _isLocalMapped;
        private bool _isRsMapped;
        private bool _isA360Mapped;
        private bool _isProjectShareMapped;
        private bool _isExpanded;
        private bool _isSelected;

        /// <summary>
        /// Parent and object may be null. The name is taken from the object into the field, not
        /// through the virtual Name, whose overrides may read state the subclass sets later.
        /// </summary>
        protected BaseTreeNodeVm(BaseTreeNodeVm parent, NamedObject obj)
        {
            _parent = parent;
            Object = obj;
            _name = obj == null ? null : obj.Name;
            IsAlive = true;
        }

        public NamedObject Object { get; set; }

        /// <summary>
        /// False once the bound object has gone from the project after a reload.
        /// </summary>
        public bool IsAlive { get; set; }

        public virtual ObservableCollection<BaseTreeNodeVm> Children
        {
            get { return _children; }
        }

        public virtual string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Name)); }
        }

        /// <summary>
        /// Pack URI of the node's icon.
        /// </summary>
        public string Image
        {
            get { return _image; }
            set { _image = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Image)); }
        }

        public string ToolTip
        {
            get { return _toolTip; }
            set { _toolTip = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ToolTip)); }
        }

        public FontStyle FontStyle
        {
            get { return _fontStyle; }
            set { _fontStyle = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => FontStyle)); }
        }

        public FontWeight FontWeight
        {
            get { return _fontWeight; }
            set { _fontWeight = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => FontWeight)); }
        }

        // Badges of the store the node's content lives in.

        public bool IsPwMapped
        {
            get { return _isPwMapped; }
            set { _isPwMapped = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPwMapped)); }
        }

        public bool IsLocalMapped
        {
            get { return _isLocalMapped; }
            set { _isLocalMapped = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsLocalMapped)); }
        }

        public bool IsRsMapped
        {
            get { return _isRsMapped; }
            set { _isRsMapped = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsRsMapped)); }
        }

        public bool IsA360Mapped
        {
            get { return _isA360Mapped; }
            set { _isA360Mapped = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsA360Mapped)); }
        }

        public bool IsProjectShareMapped
        {
            get { return _isProjectShareMapped; }
            set { _isProjectShareMapped = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsProjectShareMapped)); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsExpanded)); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsSelected)); }
        }

        /// <summary>
        /// Expands every ancestor so the node can be seen.
        /// </summary>
        public void ExpandParents()
        {
            for (var node = _parent; node != null; node = node._parent)
            {
                node.IsExpanded = true;
            }
        }

        /// <summary>
        /// Drops the children so the next read of Children rebuilds them from the model.
        /// </summary>
        public void InvalidateChildren()
        {
            _children = null;
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
        }
    }
}
