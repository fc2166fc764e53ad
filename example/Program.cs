/*
 * Runs one public method of CMSExchangePS from the command line. It reads an optional -debug flag,
 * the server, the Exchange version and a method name, then picks the first method matching that
 * name and argument count. It converts each argument to its parameter's type, opens the matching
 * session, invokes the method and prints the result. Any failure prints its message and returns 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Example
{
    /// <summary>
    /// Calls CMSExchangePS as its caller does: the server's name as a char*, an open, one public
    /// method with the arguments given, then closePowerShell.
    /// </summary>
    class Program
    {
        static unsafe int Main(string[] args)
        {
            // first is 1 only when -debug leads, which shifts every later index by one.
            int first = args.Length > 0 && args[0] == "-debug" ? 1 : 0;
            string[] arguments = args.Skip(first + 3).ToArray();
            // With fewer than first+3 arguments, method stays null. For example, "-debug S 2010 M
            // x" gives first=1, method name "M" and arguments ["x"].
            MethodInfo method = args.Length < first + 3 ? null : typeof(CMSExchangePS).GetMethods()
                .FirstOrDefault(m => m.Name == args[first + 2] && m.GetParameters().Length == arguments.Length);
            // && binds tighter than ||, so usage prints when no method matched or the version is
            // neither 2007 nor 2010.
            if (method == null || args[first + 1] != "2007" && args[first + 1] != "2010")
            {
                Console.WriteLine("Usage: Example [-debug] SERVER 2007|2010 METHOD [ARGUMENT...]");
                return 1;
            }
            Module1.debugMode = first;

            try
            {
                // A non-numeric value for an int parameter throws FormatException, which is caught
                // below.
                object[] values = method.GetParameters().Select((p, i) => p.ParameterType == typeof(int) ? Int32.Parse(arguments[i])
                    : p.ParameterType.IsPointer ? Pin(arguments[i]) : (object)arguments[i]).ToArray();
                using (CMSExchangePS exchange = new CMSExchangePS((char*)Pointer.Unbox(Pin(args[first]))))
                {
                    if (args[first + 1] == "2007")
                        exchange.openPowerShell2007();
                    else
                        exchange.openPowerShell2010();

                    // Reflection wraps the method's own exception in TargetInvocationException,
                    // and the catch unwraps it.
                    object result = method.Invoke(exchange, values);
                    if (result is IEnumerable<PSObject> objects)
                    {
                        foreach (PSObject o in objects)
                            Console.WriteLine(o);
                    }
                    else if (result != null)
                    {
                        Console.WriteLine(result);
                    }
                    // closePowerShell runs only if the method returned, but the using still
                    // disposes exchange on an exception.
                    exchange.closePowerShell();
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine((e is TargetInvocationException ? e.InnerException : e).Message);
                return 1;
            }
        }

        // The string stays pinned, null-terminated, for the rest of the run.
        static unsafe object Pin(string s)
        {
            return Pointer.Box((void*)GCHandle.Alloc(s, GCHandleType.Pinned).AddrOfPinnedObject(), typeof(char*));
        }
    }
}
