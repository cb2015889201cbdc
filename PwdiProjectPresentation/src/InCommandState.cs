/*
 * Marks a command as running for the lifetime of a using scope: the constructor sets a static flag
 * and, when a view model is given, its CommandIsInProgress, and Dispose clears both.
 */
using System;

namespace PwdiProjectPresentation
{
    public class InCommandState : IDisposable
    {
        public static bool Executing
        {
            get { return _processingCommand; }
        }


        /// <summary>
        /// Shared by every instance, so any Dispose resets it to false, even while another instance
        /// is still open.
        /// </summary>
        private static bool _processingCommand;
        private readonly PwdiProjectPresentation.ProjectPresentation.ProjectBrowserViewModel _vm;


        public InCommandState(PwdiProjectPresentation.ProjectPresentation.ProjectBrowserViewModel vm)
        {
            _processingCommand = true;
            _vm = vm;
            // so that UI would be properly updated.
            if (_vm != null)
            {
                _vm.CommandIsInProgress = true;
            }
        }

        public void Dispose()
        {
            _processingCommand = false;
            // so that UI would be properly updated.
            if (_vm != null)
            {
                _vm.CommandIsInProgress = false;
            }
        }
    }
}
