using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ifc
{
  /// <summary>
  /// Liest die Daten des Hotelprogramms: CONFIG.FPW und dBASE/FoxPro-Tabellen (DBF).
  /// </summary>
  static class IfcDBF
  {
    /// <summary>
    /// Ordner der DBF-Tabellen, wie ihn DEFAULT in CONFIG.FPW nennt (relativ zum Programmordner oder absolut).
    /// </summary>
    public static string DBFPath(string localPath)
    {
      foreach (var line in File.ReadAllLines(localPath + "CONFIG.FPW"))
      {
        var pos = line.IndexOf('=');
        if (pos > 0 && line.Substring(0, pos).Trim().Equals("DEFAULT", StringComparison.OrdinalIgnoreCase))
          return Path.Combine(localPath, line.Substring(pos + 1).Trim());
      }
      return localPath;
    }

    /// <summary>
    /// Laufwerk der Daten ohne Trennzeichen ("F:" fuer F:\HOTEL\DATEN), "" fuer einen Pfad ohne Laufwerksbuchstaben.
    /// </summary>
    public static string DLPath(string localPath)
    {
      var dbfPath = DBFPath(localPath);
      return dbfPath.Length > 1 && dbfPath[1] == ':' ? dbfPath.Substring(0, 2) : "";
    }

    /// <summary>
    /// Liefert den Namen des Hotels aus HOTEL.DBF, "" wenn er nicht gelesen werden kann.
    /// </summary>
    public static string CheckLicense(string dbfPath, string logFile)
    {
      try
      {
        return ReadTable(Path.Combine(dbfPath, "HOTEL.DBF"))[0]["HOTELNAME"];
      }
      catch (Exception ex)
      {
        IfcLog.WriteLog(logFile, "Die Lizenz konnte nicht geprüft werden: " + ex.Message);
        return "";
      }
    }

    /// <summary>
    /// Sucht den Zimmertyp-Code des Kanals in IFCZTYP.DBF und liefert "Kategorie,Zimmertyp" (Kategorie EZ, DZ oder MBZ), "" fuer einen unbekannten Code.
    /// </summary>
    public static string GetRoomType(string roomTypeCode, string ifc)
    {
      foreach (var record in ReadTable(Path.Combine(DBFPath(IfcSettings.localPath), "IFCZTYP.DBF")))
      {
        if (record["IFC"].Equals(ifc) && record["IFCCODE"].Equals(roomTypeCode))
          return record["KATEGORIE"] + "," + record["ZIMMERTYP"];
      }
      return "";
    }

    // Die nicht geloeschten Saetze einer DBF-Tabelle, Feldname -> Wert ohne Leerzeichen am Rand
    private static List<Dictionary<string, string>> ReadTable(string file)
    {
      var data = File.ReadAllBytes(file);
      var recordCount = BitConverter.ToInt32(data, 4);
      var headerLength = BitConverter.ToUInt16(data, 8);
      var recordLength = BitConverter.ToUInt16(data, 10);
      var fields = new List<KeyValuePair<string, int>>();
      for (int pos = 32; data[pos] != 0x0D; pos += 32)
        fields.Add(new KeyValuePair<string, int>(Encoding.ASCII.GetString(data, pos, 11).Split('\0')[0], data[pos + 16]));

      var records = new List<Dictionary<string, string>>();
      for (int i = 0; i < recordCount; i++)
      {
        var pos = headerLength + i * recordLength;
        if (data[pos] == '*') continue; // geloeschter Satz
        pos++;
        var record = new Dictionary<string, string>();
        foreach (var field in fields)
        {
          record[field.Key] = Encoding.Default.GetString(data, pos, field.Value).Trim();
          pos += field.Value;
        }
        records.Add(record);
      }
      return records;
    }
  }
}
