using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Starts a stand-in script from stubs/ on a free port with a data folder of its own, and stops it after.
/// </summary>
public class StubProcess : IDisposable
{
    public static readonly string Root = FindRoot();
    public readonly int Port = FreePort();
    public readonly string Data = Path.Combine(Path.GetTempPath(), "stubs-" + Guid.NewGuid().ToString("N"));
    private readonly Process process;

    public StubProcess(string script)
    {
        process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Root, "stubs", script)}\" {Port} \"{Data}\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", Port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new Exception($"{script} did not start on port {Port}");
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string FindRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs")))
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        return dir;
    }

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill();
        process.WaitForExit();
        if (Directory.Exists(Data))
            Directory.Delete(Data, true);
    }
}

public class MyDataStub : StubProcess
{
    public MyDataStub() : base("mydata.py") { }
}
