/*
 * Exposes one static list of printer names, taken from the supported printers of
 * ObservableCommand.Observer.
 */
namespace PwdiProjectPresentation.Editors
{
    using PwdiProjectPresentation.ProjectPresentation;
    using System.Collections.Generic;

    public class ProjectSettingsSources
    {
        public static List<string> Printers
        {
            get
            {
                // With no observer set, every read returns a new empty list.
                return ObservableCommand.Observer != null ? ObservableCommand.Observer.SupportedPrinters : new List<string>();
            }
        }
    }
}
