/*
 * Sets DenyChangeProject on the given manager while a using block runs, and clears it when
 * disposed.
 */
using System;

namespace PwdiProjectPresentationDocument
{
    public class ProjectDocumentLocker : IDisposable
    {
        ProjectDocumentManager _pdm;
        public ProjectDocumentLocker(ProjectDocumentManager pdm)
        {
            _pdm = pdm;
            _pdm.DenyChangeProject = true;
        }
        public void Dispose()
        {
            _pdm.DenyChangeProject = false;
        }
    }
}
