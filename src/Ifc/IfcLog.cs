using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace Ifc
{
  /// <summary>
  /// Protokoll der Schnittstelle: eine Zeile je Eintrag, Zeitstempel und Meldung.
  /// </summary>
  static class IfcLog
  {
    private const long maxLogSize = 5 * 1024 * 1024;

    public static void WriteLog(string logFile, string message)
    {
      File.AppendAllText(logFile, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + message + Environment.NewLine);
    }

    public static void WriteLog(string logFile, Exception ex)
    {
      WriteLog(logFile, "Fehler: " + ex);
    }

    public static void DeleteLastLine(string logFile)
    {
      var lines = File.ReadAllLines(logFile);
      File.WriteAllLines(logFile, lines.Take(lines.Length - 1));
    }

    /// <summary>
    /// Legt das Protokoll ab einer Groesse von 5 MB beiseite, damit es nicht ohne Grenze waechst.
    /// </summary>
    public static void CheckLogFile(string logFileName)
    {
      var file = new FileInfo(IfcSettings.localPath + logFileName);
      if (file.Exists && file.Length > maxLogSize)
        file.MoveTo(IfcSettings.localPath + Path.GetFileNameWithoutExtension(logFileName) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(logFileName));
    }

    /// <summary>
    /// Schreibt die Fehler einer OTA-Antwort (Code und Text) in das Protokoll.
    /// </summary>
    public static void WriteOTALog(string otaMessage, string text, string logFile)
    {
      try
      {
        var doc = new XmlDocument();
        doc.LoadXml(otaMessage);
        foreach (XmlElement error in doc.GetElementsByTagName("Error", "*"))
        {
          WriteLog(logFile, text + "OTA-Fehler " + error.GetAttribute("Code") + ": " + error.InnerText.Trim());
        }
      }
      catch (XmlException)
      {
        WriteLog(logFile, text + "Fehlerhafte OTA-Antwort: " + otaMessage);
      }
    }
  }
}
