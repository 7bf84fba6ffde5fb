using System;
using System.IO;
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

    public string Log => File.Exists(IfcSettings.logFile) ? File.ReadAllText(IfcSettings.logFile) : "";

    public void Dispose()
    {
      Environment.CurrentDirectory = previousDirectory;
      Directory.Delete(Folder, true);
    }
  }
}
