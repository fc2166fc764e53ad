// Stand-in for the Windows Service Control Manager behind System.ServiceProcess.ServiceController,
// which can't run here. The services are the files in the folder named by SERVICE_CONTROL_DIR: the
// file named like the service holds its status, optionally followed by the word Disabled.
using System;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        public string ServiceName { get; set; }

        public ServiceControllerStatus Status
        {
            get { return StatusOf(Read()); }
        }

        public void Start()
        {
            string[] words = Read();
            if (StatusOf(words) != ServiceControllerStatus.Stopped || words.Length > 1 && words[1] == "Disabled")
                throw new InvalidOperationException(String.Format("Cannot start service {0}.", ServiceName));
            Write(ServiceControllerStatus.Running, words);
        }

        public void Stop()
        {
            string[] words = Read();
            if (StatusOf(words) != ServiceControllerStatus.Running)
                throw new InvalidOperationException(String.Format("Cannot stop service {0}.", ServiceName));
            Write(ServiceControllerStatus.Stopped, words);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
                Thread.Sleep(250);
        }

        string FilePath()
        {
            return Path.Combine(Environment.GetEnvironmentVariable("SERVICE_CONTROL_DIR") ?? ".", ServiceName);
        }

        string[] Read()
        {
            if (!File.Exists(FilePath()))
                throw new InvalidOperationException(String.Format("Service {0} was not found.", ServiceName));
            return File.ReadAllText(FilePath()).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        static ServiceControllerStatus StatusOf(string[] words)
        {
            return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), words[0]);
        }

        // The new status replaces the first word; the rest of the file (Disabled) stays.
        void Write(ServiceControllerStatus status, string[] words)
        {
            words[0] = status.ToString();
            File.WriteAllText(FilePath(), String.Join(" ", words) + "\n");
        }
    }
}
