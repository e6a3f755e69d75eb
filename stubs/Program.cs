// Runs the display stand-in on its own for the README's start: plays the model given (LD220 by
// default) on the port given (COM7 by default) and prints the screen whenever it changes.
using System;
using System.Threading;

namespace Stubs
{
    static class Program
    {
        static void Main(string[] args)
        {
            DisplayStandIn display = new DisplayStandIn(args.Length > 0 ? args[0] : "LD220", args.Length > 1 ? args[1] : "COM7");
            display.Print = true;
            Console.WriteLine("ready: logical device " + display.LogicalName + " on " + display.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
