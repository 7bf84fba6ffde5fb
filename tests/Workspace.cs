/*
 * Gives each test its own temp folder as the program folder, with CONFIG.FPW and the DATEN tables
 * copied in. It points the static IfcSettings paths and the current directory at that folder, and
 * Dispose restores the directory and deletes the folder. Because these settings are process-wide,
 * the assembly runs tests one at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using HotelSpider;
using Ifc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IfcWin.Tests
{
  // A fresh folder as the program's folder: the PMS stand-in beside it, the log and the PMS files in it.
  class Workspace : IDisposable
  {
    public static readonly string PmsStandIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pms") + Path.DirectorySeparatorChar;
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "ifcwin-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
    private readonly string previousDirectory = Environment.CurrentDirectory;

    public Workspace()
    {
      Directory.CreateDirectory(Folder + "DATEN");
      File.Copy(PmsStandIn + "CONFIG.FPW", Folder + "CONFIG.FPW");
      foreach (var table in Directory.GetFiles(PmsStandIn + "DATEN"))
        File.Copy(table, Folder + "DATEN" + Path.DirectorySeparatorChar + Path.GetFileName(table));
      IfcSettings.localPath = Folder;
      IfcSettings.ifcPath = Folder;
      IfcSettings.logFile = Folder + IfcSettings.logFileName;
      Environment.CurrentDirectory = Folder;
    }

    // The Hotel-Spider stand-in on a free loopback port, holding the given samples; the settings point at it.
    public SpiderServer StartSpider(params string[] samples)
    {
      var reservations = Directory.CreateDirectory(Folder + "spider").FullName;
      foreach (var sample in samples)
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples", sample), Path.Combine(reservations, sample));
      // Port 0 lets the system choose a free loopback port, which is released before SpiderServer
      // binds it.
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      // The settings match the server's credentials, so polls are authorized unless a test changes
      // them.
      IfcSettings.hotelCode = "4711";
      IfcSettings.user = "pension";
      IfcSettings.password = "geheim";
      var spider = new SpiderServer(port, reservations, "4711", "pension", "geheim");
      IfcSettings.url = spider.Url;
      return spider;
    }

    /// <summary>
    /// Empty until the first entry is written, which WindowTimerPolls waits for.
    /// </summary>
    public string Log => File.Exists(IfcSettings.logFile) ? File.ReadAllText(IfcSettings.logFile) : "";

    public void Dispose()
    {
      // Restored first, so the folder is no longer the current directory when it is deleted.
      Environment.CurrentDirectory = previousDirectory;
      Directory.Delete(Folder, true);
    }
  }
}
