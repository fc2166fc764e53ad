/*
 * Tests QuavaVel's command line end to end. Each test runs the program's entry point with an
 * argument list, captures what it prints, and reads back the state files it changed. Services are
 * simulated as files in a fresh temporary folder named by SERVICE_CONTROL_DIR, one file per
 * service, each holding that service's state. Output is also used by the Exchange tests to capture
 * the console.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

// The tests set SERVICE_CONTROL_DIR, EXCHANGE_ORG, Module1.debugMode and the console: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class QuavaVelTests
{
    readonly string services = Directory.CreateTempSubdirectory().FullName;

    public QuavaVelTests()
    {
        // Spooler starts stopped, W3SVC running, and Fax stopped and disabled. A name with no
        // file, such as Nothing, stands for a service that isn't installed.
        File.WriteAllText(Path.Combine(services, "Spooler"), "Stopped\n");
        File.WriteAllText(Path.Combine(services, "W3SVC"), "Running\n");
        File.WriteAllText(Path.Combine(services, "Fax"), "Stopped Disabled\n");
        Environment.SetEnvironmentVariable("SERVICE_CONTROL_DIR", services);
    }

    // What the action prints on the console.
    internal static string Output(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        // Line breaks are normalized to \n, so the expected strings hold whatever
        // Environment.NewLine is.
        return output.ToString().Replace(Environment.NewLine, "\n");
    }

    // Runs QuavaVel's Main, as the program starts, and returns what it printed.
    static string Run(params string[] args)
    {
        // EntryPoint is Main. The array is wrapped in object[] because Invoke spreads its array
        // over the parameters, and Main takes a single string[].
        return Output(() => Assembly.Load("QuavaVel").EntryPoint.Invoke(null, new object[] { args }));
    }

    string Status(string service)
    {
        // Trim drops the trailing newline the files are written with.
        return File.ReadAllText(Path.Combine(services, service)).Trim();
    }

    [Fact]
    public void StartRunsAStoppedService()
    {
        Assert.Equal("Starting the Spooler service...\nService Spooler started.\n", Run("-start", "Spooler"));
        Assert.Equal("Running", Status("Spooler"));
    }

    [Fact]
    public void StopStopsARunningService()
    {
        Assert.Equal("Stopping the W3SVC service...\nService W3SVC stopped.\n", Run("-stop", "W3SVC"));
        Assert.Equal("Stopped", Status("W3SVC"));
    }

    [Fact]
    public void RestartStopsThenStarts()
    {
        Assert.Equal("Stopping the W3SVC service...\nService W3SVC stopped.\nStarting the W3SVC service...\nService W3SVC started.\n",
            Run("-restart", "W3SVC"));
        Assert.Equal("Running", Status("W3SVC"));
    }

    [Fact]
    public void StartAndStopLeaveAServiceInAnotherStateAlone()
    {
        // Start acts only on a stopped service and stop only on a running one; otherwise nothing
        // is printed and the file stays unchanged.
        Assert.Equal("", Run("-start", "W3SVC"));
        Assert.Equal("", Run("-stop", "Spooler"));
        Assert.Equal("Running", Status("W3SVC"));
        Assert.Equal("Stopped", Status("Spooler"));
    }

    [Fact]
    public void ADisabledServiceCouldNotStart()
    {
        Assert.Equal("Starting the Fax service...\nCould not start Fax service.\n", Run("-start", "Fax"));
        Assert.Equal("Stopped Disabled", Status("Fax"));
    }

    [Fact]
    public void AServiceThatIsNotInstalledCouldNotStartOrStop()
    {
        Assert.Equal("Could not start Nothing service.\n", Run("-start", "Nothing"));
        Assert.Equal("Could not stop Nothing service.\n", Run("-stop", "Nothing"));
    }

    [Fact]
    public void WrongArgumentsPrintTheUsageLine()
    {
        string usage = "Usage: QuavaVel.exe [ -start | -stop | -restart ] service_name\n";
        Assert.Equal(usage, Run());
        Assert.Equal(usage, Run("-start"));
        Assert.Equal(usage, Run("-start", "Spooler", "W3SVC"));
        Assert.Equal(usage, Run("-pause", "W3SVC"));
        // Options are compared case-sensitively, so -Start is rejected and Spooler stays stopped.
        Assert.Equal(usage, Run("-Start", "Spooler"));
        Assert.Equal("Stopped", Status("Spooler"));
    }
}
