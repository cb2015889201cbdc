/*
 * Declares a handler type that takes a sender and print job change arguments.
 */
using System.Printing;

namespace ProjectPlugin.Utils
{
    public delegate void PrintJobStatusChanged(object Sender, PrintJobChangeEventArgs e);
}
