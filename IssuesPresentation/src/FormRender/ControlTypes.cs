namespace IssuesPresentation.FormRender
{
    /// <summary>
    /// Internally supported control types by 'FormRender'
    /// </summary>
    public static class ControlTypes
    {
        /// <summary>
        /// A single, multi line text control
        /// </summary>
        public const string TextBox = "TextBox";
        
        /// <summary>
        /// A combobox based control presenting a limited set of options
        /// </summary>
        public const string SelectList = "SelectList";

        /// <summary>
        /// A checkbox
        /// </summary>
        public const string Checkbox = "Checkbox";
    }
}
