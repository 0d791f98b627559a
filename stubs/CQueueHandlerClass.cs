// Stand-in for the CPHandler COM server's queue object, which needs COM and is not on these machines.
// It hands out its one connection point, for __CQueueHandler, and raises MessageReceived on each advised sink.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace CPHandler
{
    public class CQueueHandlerClass : IConnectionPointContainer, IConnectionPoint
    {
        private readonly Dictionary<int, __CQueueHandler> sinks = new Dictionary<int, __CQueueHandler>();
        private int lastCookie;

        public void RaiseMessageReceived(MSXML2.IXMLDOMDocument2 document, string text)
        {
            foreach (__CQueueHandler sink in sinks.Values.ToList())
            {
                sink.MessageReceived(ref document, text);
            }
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            // CONNECT_E_NOCONNECTION for any other interface.
            ppCP = riid == typeof(__CQueueHandler).GUID ? this : throw new COMException(null, unchecked((int)0x80040200));
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = ++lastCookie;
            sinks.Add(pdwCookie, (__CQueueHandler)pUnkSink);
        }

        public void Unadvise(int dwCookie)
        {
            sinks.Remove(dwCookie);
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotSupportedException();
        public void GetConnectionInterface(out Guid pIID) => throw new NotSupportedException();
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => throw new NotSupportedException();
        public void EnumConnections(out IEnumConnections ppEnum) => throw new NotSupportedException();
    }
}
