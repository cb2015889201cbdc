/*
 * Wraps a project update in a disposable scope: construction calls BeginUpdate and records whether
 * it returned OK, and Dispose calls EndUpdate with NeedUpdate.
 */
using System;
using System.Net;
using PwdiProjectPresentationDocument;

namespace PwdiProjectPresentation
{
    public class ProjectLocker : IDisposable
    {
        public ProjectLocker(ProjectDocument proj)
        {
            _proj = proj;
            Locked = _proj.BeginUpdate() == HttpStatusCode.OK;
        }

        public bool Locked { get; private set; }

        /// <summary>
        /// Dispose passes this to EndUpdate even when Locked is false.
        /// </summary>
        public bool NeedUpdate { get; set; }

        public void Dispose()
        {
            _proj.EndUpdate(NeedUpdate);
        }

        private readonly ProjectDocument _proj;
    }
}
