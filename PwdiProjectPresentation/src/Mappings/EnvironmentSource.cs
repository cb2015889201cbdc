/*
 * Presents one DMS environment as an attribute source. Each attribute definition the provider
 * returns for that environment is exposed as an EnvAttribute, sorted by name. The list is built on
 * the first read of Attributes and reused after that, so later changes to the definitions are not
 * seen by the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using DmsApi;
using DmsInterfaces;

namespace PwdiProjectPresentation.Mappings
{
    public class EnvironmentSource : IAttributeSource
    {
        private readonly Environment _environment;

        private List<IAttribute> _attrDefs;

        public EnvironmentSource(Environment env)
        {
            _environment = env;
        }

        public IEnumerable<IAttribute> Attributes
        {
            get
            {
                // _attrDefs stays null until the first read, so the provider is queried only once
                // per instance.
                if (_attrDefs == null)
                {
                    _attrDefs = new List<IAttribute>();
                    foreach (EnvironmentAttribute at in PwdiProjectPresentationDms.Dms.Provider.Environment.GetAttributeDefinitions(_environment).OrderBy(ad=>ad.Name))
                    {
                        _attrDefs.Add(new EnvAttribute(at));
                    }
                }
                return _attrDefs;
            }
        }

        public object AttrSource
        {
            get { return _environment; }
        }

        public string Name
        {
            get { return _environment.Name; }
        }

        public string Type
        {
            // The type string is the enum member's name, so it matches SourceType.Environment as
            // text.
            get { return SourceType.Environment.ToString(); }
        }
    }
}
