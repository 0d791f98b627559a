/*
 * Exposes a COM object's MessageReceived event to .NET handlers through the connection-point
 * protocol, and declares the COM class and dual interface used to send and merge XML mail. Each
 * added handler gets its own sink helper, which is advised on the connection point found through
 * the container given to the provider. The cookie returned by Advise is kept on the sink so that
 * removal can unadvise it. The connection point and the sink list are shared state, guarded by a
 * monitor on the provider. They are created on the first add and released when the last sink is
 * removed.
 */
using System;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;

namespace CPHandler
{
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class __CQueueHandler_SinkHelper : __CQueueHandler
    {
        /// <summary>
        /// Assigned only after Advise returns; while it is null, MessageReceived drops incoming
        /// events.
        /// </summary>
        public __CQueueHandler_MessageReceivedEventHandler m_MessageReceivedDelegate;

        /// <summary>
        /// Stays 0 until Advise fills it; remove_MessageReceived passes it to Unadvise.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Called by the COM source; the document is forwarded by reference, so the handler can
        /// replace it.
        /// </summary>
        public void MessageReceived(ref MSXML2.IXMLDOMDocument2 a, string b)
        {
            if (m_MessageReceivedDelegate != null)
            {
                m_MessageReceivedDelegate.Invoke(ref a, b);
            }
        }

        internal __CQueueHandler_SinkHelper()
        {
            m_dwCookie = 0;
            m_MessageReceivedDelegate = null;
        }
    }

    internal sealed partial class __CQueueHandler_EventProvider : __CQueueHandler_Event, IDisposable
    {
        private IConnectionPoint m_ConnectionPoint;

        private ArrayList m_aEventSinkHelpers;

        private IConnectionPointContainer m_ConnectionPointContainer;
        private void Init()
        {
            Guid guid = typeof(__CQueueHandler).GUID;
            // Looks up the connection point for the __CQueueHandler event interface by that
            // interface's GUID.
            m_ConnectionPointContainer.FindConnectionPoint(ref guid, out m_ConnectionPoint);
            m_aEventSinkHelpers = new ArrayList();
        }

        public void add_MessageReceived(__CQueueHandler_MessageReceivedEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                // The connection point is null before the first add and again after the last
                // removal, so Init runs again and creates a fresh sink list.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                __CQueueHandler_SinkHelper sinkHelper = new __CQueueHandler_SinkHelper();
                // Advise runs before the sink is stored, so a sink whose Advise throws never
                // enters the list.
                m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                sinkHelper.m_MessageReceivedDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_MessageReceived(__CQueueHandler_MessageReceivedEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    // count is read before RemoveAt, so count <= 1 below means the removed sink
                    // was the only one; for example, with one handler, count is 1 and the
                    // connection point is released.
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        __CQueueHandler_SinkHelper sinkHelper = (__CQueueHandler_SinkHelper)m_aEventSinkHelpers[i];
                        // Only the first matching sink is removed per call, so a handler that was
                        // added twice needs two removals.
                        if (sinkHelper.m_MessageReceivedDelegate != null && sinkHelper.m_MessageReceivedDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public __CQueueHandler_EventProvider(object container)
        {
            // The cast throws if the container does not implement IConnectionPointContainer; no
            // connection-point lookup happens until the first add.
            m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }

        public void Dispose()
        {
            // Runs the Finalize cleanup directly, then suppresses the runtime finalizer so that
            // cleanup does not run a second time.
            Finalize();
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// The runtime creates instances from this GUID and dispatches the extern methods to the COM
    /// object; their DispIds match those on _MAPIHandler.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("5A6659C8-2D33-4075-9A09-04E8C63529CA")]
    [ComImport]
    public class MAPIHandlerClass : _MAPIHandler, MAPIHandler
    {
        [DispId(1610809395)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool Send([In] bool blnShowDialog);

        [DispId(1610809397)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool SendXMLMail([In][Out][MarshalAs(UnmanagedType.Interface)] ref MSXML2.IXMLDOMDocument2 objXMLMailDoc, [In] bool blnShowDialog);

        [DispId(1610809398)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool MergeXMLMail([In][Out][MarshalAs(UnmanagedType.Interface)] ref MSXML2.IXMLDOMDocument2 objXMLMailDoc);
    }

    /// <summary>
    /// In this imported dual interface, the method order sets the vtable layout, so members and
    /// DispIds must match the COM type library.
    /// </summary>
    [Guid("92E3C7D2-7F19-41C3-A780-75EF1BFD0BF1")]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface _MAPIHandler
    {
        [DispId(1610809395)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool Send([In] bool blnShowDialog);

        [DispId(1610809397)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool SendXMLMail([In][Out][MarshalAs(UnmanagedType.Interface)] ref MSXML2.IXMLDOMDocument2 objXMLMailDoc, [In] bool blnShowDialog);

        [DispId(1610809398)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool MergeXMLMail([In][Out][MarshalAs(UnmanagedType.Interface)] ref MSXML2.IXMLDOMDocument2 objXMLMailDoc);
    }

}
