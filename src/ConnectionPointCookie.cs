/*
 * Wraps one COM event subscription. The constructor finds the connection point for the event
 * interface's GUID on the source and advises the sink on it, keeping the point and the returned
 * cookie. DisconnectAsync unadvises with that same cookie. A non-null point together with a
 * non-zero cookie is the only connected state. Both operations switch to the main thread first.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
	/// <summary>
	/// Helper class encapsulating a connection point cookie
	/// </summary>
	[ComVisible(false)]
	internal sealed class ConnectionPointCookie
	{
		IConnectionPoint connectionPoint;
		uint cookie;

		public ConnectionPointCookie(object source, object sink, System.Type eventInterface) :
			this(source, sink, eventInterface, true)
		{
		}

		/// <summary>
		/// If throwException is true, any failure throws out of the blocking Run. The exception is
		/// InvalidCastException when the source is not an IConnectionPointContainer or the sink
		/// does not implement the interface, and a plain Exception otherwise. If it is false, the
		/// object is simply left disconnected.
		/// </summary>
		public ConnectionPointCookie(object source, object sink, System.Type eventInterface, bool throwException)
		{
		    ThreadHelper.JoinableTaskFactory.Run(async () =>
		    {
		        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
		        Exception failureException = null;
		        IConnectionPointContainer cpc = source as IConnectionPointContainer;

		        if (cpc != null)
		        {
		            try
		            {
		                Guid guid = eventInterface.GUID;
		                cpc.FindConnectionPoint(ref guid, out connectionPoint);
		            }
		            catch
		            {
		                connectionPoint = null;
		            }

		            if (connectionPoint == null)
		            {
		                failureException = new Exception();
		            }
		            else
		            {
		                // The sink's type is checked before Advise, so a wrong sink is reported as
		                // a cast failure and not as an Advise error.
		                if (!eventInterface.IsInstanceOfType(sink))
		                {
		                    failureException = new InvalidCastException();
		                }
		                else
		                {
		                    try
		                    {
		                        cookie = 0;
		                        connectionPoint.Advise(sink, out cookie);
		                    }
		                    catch
		                    {
		                        cookie = 0;
		                    }

		                    // A cookie of 0 counts as failure, whether Advise threw or returned
		                    // it. Clearing connectionPoint also makes a later DisconnectAsync do
		                    // nothing.
		                    if (cookie == 0)
		                    {
		                        connectionPoint = null;
		                        failureException = new Exception();
		                    }
		                }
		            }
		        }
		        else
		        {
		            failureException = new InvalidCastException();
		        }

		        if (throwException)
		        {
		            if (connectionPoint == null || cookie == 0)
		            {
		                if (failureException != null)
		                {
		                    throw failureException;
		                }
		                else
		                {
		                    throw new Exception();
		                }
		            }
		        }
		    });
		}

	    /// <summary>
	    /// The parameterless form always asks for the connection point to be released after
	    /// unadvising.
	    /// </summary>
	    public async System.Threading.Tasks.Task DisconnectAsync()
        {
            await DisconnectAsync(true);
        }

        /// <summary>
		/// Disconnect from the connection point
		/// </summary>
		public async System.Threading.Tasks.Task DisconnectAsync(bool release)
		{
			await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
			// Because cookie is reset to 0 after Unadvise, a second call finds the guard false and
			// does nothing.
			if (connectionPoint != null && cookie != 0)
			{
				connectionPoint.Unadvise(cookie);
				cookie = 0;
				// We must always release the connection point when we're done with it.
				if(release && Marshal.IsComObject(connectionPoint))
				{
					Marshal.ReleaseComObject(connectionPoint);
				}
				connectionPoint = null;
			}
		}
	}
}
