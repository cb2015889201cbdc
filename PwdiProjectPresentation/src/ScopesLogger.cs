namespace PwdiProjectPresentation
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Logs entry to and exit from the calling scope to the trace, as in
    /// <c>using (new ScopesLogger()) { ... }</c>
    /// </summary>
    public class ScopesLogger : IDisposable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScopesLogger()
        {
            MethodBase method = new StackFrame(1).GetMethod();
            _scope = method == null ? "?" : method.DeclaringType + "." + method.Name;
            Trace.WriteLine("Enter " + _scope);
        }

        public void Dispose()
        {
            Trace.WriteLine("Leave " + _scope);
        }

        private readonly string _scope;
    }
}
