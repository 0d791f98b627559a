/*
 * Runs each argument through a CommonWrapper that divides 100 by it, then subscribes a console
 * handler to the queue's MessageReceived and raises one message per argument.
 */
using System;
using System.Runtime.InteropServices;
using CPHandler;
using ZalroNo.Wrapper;

public static class Program
{
    public static void Main(string[] args)
    {
        foreach (string word in args)
        {
            var wrapper = new CommonWrapper();
            // For example, "4" prints 25, while "0" or a non-number makes Run throw, which the
            // Error handler reports.
            wrapper.Run += () => Console.WriteLine(100 / int.Parse(word));
            wrapper.Error += message => Console.WriteLine("Error: " + message);
            wrapper.Finally += () => Console.WriteLine("Done with " + word);
            wrapper.Execute();
        }

        // Without COM, the provider is made over the queue stand-in as the runtime makes it for a COM object.
        var queue = new CQueueHandlerClass();
        var attribute = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(__CQueueHandler_Event), typeof(ComEventInterfaceAttribute));
        // The queue is passed as the constructor argument because it is the connection point
        // container.
        var events = (__CQueueHandler_Event)Activator.CreateInstance(attribute.EventProvider, queue);
        events.MessageReceived += (ref MSXML2.IXMLDOMDocument2 document, string text) => Console.WriteLine("Received: " + text);
        foreach (string word in args)
        {
            // The document is null, and the handler ignores it.
            queue.RaiseMessageReceived(null, word);
        }
    }
}
