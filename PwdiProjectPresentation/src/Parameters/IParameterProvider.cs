using System.Collections.Generic;

namespace PwdiProjectPresentation.Parameters
{
    /// <summary>
    /// The interface to supply parameters for some object
    /// </summary>
    public interface IParameterProvider
    {
        string Name { get; }
        List<CategoryBase> Categories { get; }
        /// <summary>
        /// Returns the filled-in text; strings are immutable, so template stays unchanged.
        /// </summary>
        string ApplyParameters(string template, Dictionary<string, string> paramValue);
    }
}
