using System;
using System.IO;

namespace Ifc
{
  /// <summary>
  /// Einstellungen der Schnittstelle. Pfade stehen fest, die Daten des Hotels stehen in der Konfigurationsdatei.
  /// </summary>
  static class IfcSettings
  {
    // Die Schnittstelle ist im Ordner des Hotelprogramms installiert, neben CONFIG.FPW
    public static string localPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
    public static string settingsFile = localPath + "IfcWin.ini";
    public static string iconFile = localPath + "IfcWin.ico";
    public static string logFileName = "IfcWin.log";
    public static string logFile = localPath + logFileName;
    public static string ifcPath = localPath;

    public static string url = "";
    public static string hotelCode = "";
    public static string user = "";
    public static string password = "";
    public static int interval = 300; // Sekunden

    /// <summary>
    /// Liest die Konfigurationsdatei (Zeilen "Schluessel = Wert").
    /// </summary>
    public static void setConfiguration(string file)
    {
      foreach (var line in File.ReadAllLines(file))
      {
        var pos = line.IndexOf('=');
        if (pos < 0) continue;
        var value = line.Substring(pos + 1).Trim();
        switch (line.Substring(0, pos).Trim())
        {
          case "url": url = value; break;
          case "hotelCode": hotelCode = value; break;
          case "user": user = value; break;
          case "password": password = value; break;
          case "interval": interval = Convert.ToInt32(value); break;
        }
      }
    }
  }
}
