/*
 * Starts, stops or restarts a Windows service from the command line: the first argument picks the
 * action and the second names the service. Each action builds its own ServiceController, reads the
 * current status, sends the command, waits for the target status and reports progress on the
 * console. Restart runs the stop path and then the start path. Any other argument shape prints
 * usage.
 */
using System;
using System.ServiceProcess;

namespace QuavaVel
{
    class Program
    {
        static void Main(string[] args)
        {
            // An action flag and a service name are both required. Flags are compared
            // case-sensitively, so "-Start" falls through to usage.
            if (args.Length != 2)
            {
                PrintUsage();
            }
            else if (args[0] == "-start")
            {
                StartService(args[1]);
            }
            else if (args[0] == "-stop")
            {
                StopService(args[1]);
            }
            else if (args[0] == "-restart")
            {
                RestartService(args[1]);
            }
            else
            {
                PrintUsage();
            }
        }

        public static void StartService(String serviceName)
        {
            ServiceController sc = new ServiceController();

            sc.ServiceName = serviceName;

            try
            {
                // The service is started only from Stopped. A service that is running or in a
                // pending state is left alone, and nothing is printed.
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    Console.WriteLine("Starting the {0} service...", serviceName);
                    sc.Start();
                    // With no timeout, this call blocks until the status becomes Running.
                    sc.WaitForStatus(ServiceControllerStatus.Running);
                    Console.WriteLine("Service {0} started.", serviceName);
                }
            }
            catch (InvalidOperationException)
            {
                // Reading Status throws InvalidOperationException when no service has this name,
                // so that case is reported here.
                Console.WriteLine("Could not start {0} service.", serviceName);
            }
        }

        public static void StopService(String serviceName)
        {
            ServiceController sc = new ServiceController();

            sc.ServiceName = serviceName;
            try
            {
                // As in StartService, only a Running service is stopped. Any other state is passed
                // over silently.
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    Console.WriteLine("Stopping the {0} service...", serviceName);
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                    Console.WriteLine("Service {0} stopped.", serviceName);
                }
            }
            catch (InvalidOperationException)
            {
                Console.WriteLine("Could not stop {0} service.", serviceName);
            }
        }

        public static void RestartService(String serviceName)
        {
            // StopService returns only after the service reaches Stopped, so StartService then
            // sees Stopped. If the stop fails, the status is not Stopped and StartService does
            // nothing. A service that isn't installed is reported as one that could not stop or start.
            StopService(serviceName);
            StartService(serviceName);
        }

        public static void PrintUsage()
        {
            Console.WriteLine("Usage: QuavaVel.exe [ -start | -stop | -restart ] service_name");
        }
    }
}
