// Stand-in for Hotel-Spider's OTA server (the channel manager), not the real one, which cannot be
// reached here. A small HttpListener on 127.0.0.1 that answers what Hotel-Spider - Interface sends:
// - OTA_ReadRQ with the hotel code, user and password it was given: <Success/> and every reservation
//   not yet confirmed (one OTA HotelReservation XML file each in its folder); otherwise OTA_ErrorRS.
// - OTA_HotelResNotifRS: marks the reservations it names (first HotelReservationID) as confirmed, so
//   that they are not sent again; one that names a reservation it doesn't hold gets OTA_ErrorRS.
// Usage: mono HotelSpider.exe <port> <reservations folder> <hotel code> <user> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace HotelSpider
{
  public class SpiderServer : IDisposable
  {
    private static readonly XNamespace ota = "http://www.opentravel.org/OTA/2003/05";
    private readonly HttpListener listener = new HttpListener();
    private readonly string folder, hotelCode, user, password;
    public readonly HashSet<string> Confirmed = new HashSet<string>();
    public readonly string Url;

    public SpiderServer(int port, string folder, string hotelCode, string user, string password)
    {
      this.folder = folder;
      this.hotelCode = hotelCode;
      this.user = user;
      this.password = password;
      Url = "http://127.0.0.1:" + port + "/";
      listener.Prefixes.Add(Url);
      listener.Start();
      new Thread(Serve) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
      var server = new SpiderServer(int.Parse(args[0]), args[1], args[2], args[3], args[4]);
      Console.WriteLine("Hotel-Spider stand-in listening on " + server.Url);
      Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => listener.Close();

    private void Serve()
    {
      while (listener.IsListening)
      {
        HttpListenerContext context;
        try { context = listener.GetContext(); }
        catch (Exception) { return; } // closed
        string request;
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
          request = reader.ReadToEnd();
        var answer = Encoding.UTF8.GetBytes(Answer(request));
        context.Response.ContentType = "text/xml; charset=utf-8";
        context.Response.OutputStream.Write(answer, 0, answer.Length);
        context.Response.Close();
      }
    }

    private string Answer(string request)
    {
      XElement rq;
      try { rq = XDocument.Parse(request).Root; }
      catch (XmlException) { return Error("321", "Malformed request"); }
      lock (Confirmed)
      {
        var reservations = Directory.GetFiles(folder, "*.xml").OrderBy(f => f).Select(f => XDocument.Load(f, LoadOptions.PreserveWhitespace).Root)
          .ToDictionary(r => (string)r.Descendants("HotelReservationID").First().Attribute("ResID_Value"));
        if (rq.Name == ota + "OTA_ReadRQ")
        {
          var requestor = rq.Descendants(ota + "RequestorID").FirstOrDefault();
          var hotel = rq.Descendants(ota + "HotelReadRequest").FirstOrDefault();
          if ((string)requestor?.Attribute("ID") != user || (string)requestor?.Attribute("MessagePassword") != password
              || (string)hotel?.Attribute("HotelCode") != hotelCode)
            return Error("497", "Authorization failed for hotel " + (string)hotel?.Attribute("HotelCode"));
          var open = reservations.Where(r => !Confirmed.Contains(r.Key)).Select(r => "    " + r.Value.ToString(SaveOptions.DisableFormatting)).ToList();
          if (open.Count == 0)
            return Success("OTA_ResRetrieveRS", "");
          return Success("OTA_ResRetrieveRS", "\n  <ReservationsList>\n" + string.Join("\n", open) + "\n  </ReservationsList>");
        }
        if (rq.Name == ota + "OTA_HotelResNotifRS")
        {
          var named = rq.Descendants(ota + "HotelReservation")
            .Select(r => (string)r.Descendants(ota + "HotelReservationID").First().Attribute("ResID_Value")).ToList();
          var unknown = named.FirstOrDefault(id => !reservations.ContainsKey(id));
          if (unknown != null)
            return Error("245", "Unknown reservation " + unknown);
          Confirmed.UnionWith(named);
          return Success("OTA_NotifReportRS", "");
        }
        return Error("448", "Unsupported message " + rq.Name.LocalName);
      }
    }

    private static string Success(string root, string content)
    {
      return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<" + root + " xmlns=\"" + ota + "\" Version=\"1.0\">\n  <Success/>" + content + "\n</" + root + ">";
    }

    private static string Error(string code, string text)
    {
      return new XElement(ota + "OTA_ErrorRS", new XAttribute("Version", "1.0"),
        new XElement(ota + "Errors", new XElement(ota + "Error", new XAttribute("Type", "3"), new XAttribute("Code", code), text))).ToString();
    }
  }
}
