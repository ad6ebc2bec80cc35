using System;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// Shows the wait cursor from construction until Dispose, then puts back the cursor that was
    /// showing before.
    /// </summary>
    internal sealed class WaitCursor : IDisposable
    {
        private readonly Cursor _previous;

        public WaitCursor()
        {
            _previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = _previous ?? Cursors.Default;
        }
    }
}
