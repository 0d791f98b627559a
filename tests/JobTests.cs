/*
 * Checks two behaviours. CommonWrapper should raise Error only when Run throws, and Finally in
 * every case. Queue messages should reach each subscribed handler until that handler is removed or
 * the provider is disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CPHandler;
using Xunit;
using ZalroNo.Wrapper;

public class JobTests
{
    /// <summary>
    /// Records the order of events in a log, so each test compares a list of strings.
    /// </summary>
    private static List<string> Execute(Run run, Error error = null)
    {
        var log = new List<string>();
        var wrapper = new CommonWrapper();
        wrapper.Run += () => log.Add("run");
        // The "run" entry is logged before the supplied body runs, so it appears even when that
        // body throws.
        wrapper.Run += run;
        wrapper.Error += message => log.Add("error: " + message);
        wrapper.Error += error;
        wrapper.Finally += () => log.Add("finally");
        wrapper.Execute();
        return log;
    }

    [Fact]
    public void CommonWrapperRunRaisesErrorOnlyOnFailureAndFinallyAlways()
    {
        Assert.Equal(new[] { "run", "finally" }, Execute(() => { }));
        // When Run throws, its message "bad" appears between "run" and "finally".
        Assert.Equal(new[] { "run", "error: bad", "finally" }, Execute(() => throw new InvalidOperationException("bad")));
        // A failing error handler is swallowed and the finally event still follows.
        Assert.Equal(new[] { "run", "error: bad", "finally" }, Execute(() => throw new InvalidOperationException("bad"), message => throw new Exception()));
    }

    private class Document : MSXML2.IXMLDOMDocument2
    {
    }

    [Fact]
    public void QueueMessagesReachEverySubscribedHandler()
    {
        var queue = new CQueueHandlerClass();
        var attribute = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(__CQueueHandler_Event), typeof(ComEventInterfaceAttribute));
        var events = (__CQueueHandler_Event)Activator.CreateInstance(attribute.EventProvider, queue);
        var received = new List<string>();
        var document = new Document();
        // The appended True confirms that the same document object arrived through the ref
        // parameter.
        __CQueueHandler_MessageReceivedEventHandler first = (ref MSXML2.IXMLDOMDocument2 doc, string text) => received.Add("first " + text + (doc == document));
        __CQueueHandler_MessageReceivedEventHandler second = (ref MSXML2.IXMLDOMDocument2 doc, string text) => received.Add("second " + text + (doc == document));
        events.MessageReceived += first;
        events.MessageReceived += second;
        // Both handlers see "a".
        queue.RaiseMessageReceived(document, "a");
        events.MessageReceived -= first;
        // Only second remains subscribed, so only second sees "b".
        queue.RaiseMessageReceived(document, "b");
        ((IDisposable)events).Dispose();
        // After Dispose, no handler should receive "c", which leaves three entries in the expected
        // list.
        queue.RaiseMessageReceived(document, "c");
        Assert.Equal(new[] { "first aTrue", "second aTrue", "second bTrue" }, received);
    }
}
