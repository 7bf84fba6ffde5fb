using System.Net;
using System.Text;

namespace Ifc
{
  static class IfcNet
  {
    /// <summary>
    /// Sendet die XML-Anfrage per POST und liefert die Antwort, "" wenn der Server nicht erreicht wurde.
    /// </summary>
    public static string SendRQandGetRS(string rq, string url, string logFile)
    {
      try
      {
        using (var client = new WebClient())
        {
          client.Encoding = Encoding.UTF8;
          client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
          return client.UploadString(url, rq);
        }
      }
      catch (WebException ex)
      {
        IfcLog.WriteLog(logFile, "Die Verbindung zu " + url + " ist fehlgeschlagen: " + ex.Message);
        return "";
      }
    }
  }
}
