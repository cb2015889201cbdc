using System;

namespace ProjectPlugin.Utils
{
    /// <summary>
    /// Arguments of <see cref="PrintJobStatusChanged"/>.
    /// </summary>
    public class PrintJobChangeEventArgs : EventArgs
    {
    }
}
