/*
 * A named node of a parameter tree that holds child categories and parameters. The lists are
 * exposed directly for callers to fill and for CategoryNodeVm to read.
 */
using System.Collections.Generic;
using PwdiProject;

namespace PwdiProjectPresentation.Parameters
{
    public class CategoryBase : NamedObject
    {
        protected List<CategoryBase> _categories = new List<CategoryBase>();
        protected List<ParameterBase> _parameters = new List<ParameterBase>();

        public List<CategoryBase> Categories { get { return _categories; } }
        public List<ParameterBase> Parameters { get { return _parameters; } }
    }
}
