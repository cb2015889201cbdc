/*
 * Keeps parameter providers in the order they are added and hands them out as an enumeration.
 * Duplicates and nulls are stored as given.
 */
using System.Collections.Generic;

namespace PwdiProjectPresentation.Parameters
{
    public class ParametersRegistry
    {
        private readonly List<IParameterProvider> _providers = new List<IParameterProvider>();

        public void AddProvider(IParameterProvider p)
        {
            _providers.Add(p);
        }

        public IEnumerable<IParameterProvider> Providers { get { return _providers; } }
    }
}
