namespace Ifc
{
  static class IfcOTA
  {
    /// <summary>
    /// "Error" fuer eine OTA-Antwort mit Fehlern, "Success" fuer eine erfolgreiche, sonst "".
    /// </summary>
    public static string RSSuccess(string rs, string logFile)
    {
      if (rs.Contains("<Errors") || rs.Contains("<OTA_ErrorRS"))
        return "Error";
      if (rs.Contains("<Success"))
        return "Success";
      return "";
    }
  }
}
