/*
 * Declares the managed side of a COM source interface whose single event, MessageReceived, passes
 * an XML document by reference along with a string. It also declares the delegate, event interface
 * and event provider that let .NET code subscribe to that event with += and -=. The provider's
 * explicit event forwards each subscription to its add and remove methods, and its cleanup
 * unadvises the recorded sinks under a lock on the provider itself. MAPIHandler pairs another
 * interface with its coclass.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace CPHandler
{
    /// <summary>
    /// The connection point calls sinks through this dispatch interface, and DispId 1 identifies
    /// MessageReceived when it is invoked through IDispatch.
    /// </summary>
    [ComImport]
    [Guid("6D06F411-F871-447B-9064-E52E84680C49")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FNonExtensible)]
    public interface __CQueueHandler
    {
        [DispId(1)]
        void MessageReceived([In][Out][MarshalAs(UnmanagedType.Interface)] ref MSXML2.IXMLDOMDocument2 a, [In][MarshalAs(UnmanagedType.BStr)] string b);
    }

    [ComVisible(false)]
    public delegate void __CQueueHandler_MessageReceivedEventHandler(ref MSXML2.IXMLDOMDocument2 a, string b);

    /// <summary>
    /// The ComEventInterface attribute ties this event interface to the source interface and to the
    /// provider type; the example and the test read it to build the provider.
    /// </summary>
    [ComVisible(false)]
    [ComEventInterface(typeof(__CQueueHandler), typeof(__CQueueHandler_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface __CQueueHandler_Event
    {
        event __CQueueHandler_MessageReceivedEventHandler MessageReceived;
    }

    internal sealed partial class __CQueueHandler_EventProvider
    {
        /// <summary>
        /// Because the event is implemented explicitly, it can only be reached through an
        /// __CQueueHandler_Event reference.
        /// </summary>
        event __CQueueHandler_MessageReceivedEventHandler __CQueueHandler_Event.MessageReceived
        {
            add { add_MessageReceived(value); }
            remove { remove_MessageReceived(value); }
        }

#pragma warning disable CS0465 // Dispose calls this cleanup by name, so it cannot be a destructor.
        public void Finalize()
#pragma warning restore CS0465
        {
            // Unadvises every listed sink and releases the connection point; nothing is thrown out.
            Monitor.Enter(this);
            // The lock is taken before the try block, so Monitor.Exit in finally only runs after a
            // successful Enter.
            try
            {
                if (m_ConnectionPoint != null)
                {
                    foreach (__CQueueHandler_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }

    /// <summary>
    /// With CoClass, new MAPIHandler() creates a MAPIHandlerClass.
    /// </summary>
    [ComImport]
    [Guid("92E3C7D2-7F19-41C3-A780-75EF1BFD0BF1")]
    [CoClass(typeof(MAPIHandlerClass))]
    public interface MAPIHandler : _MAPIHandler
    {
    }
}
