/*
 * Builds the OTA XML texts exchanged with Hotel-Spider: a read request for undelivered
 * reservations and a success response that confirms received reservations. Both messages share the
 * header and root-attribute constants and carry the current local time as TimeStamp. ResDataString
 * turns the lines of ResCon.txt into HotelReservation elements, and its result is passed as
 * resData to OTA_HotelResNotifRS. OTA_ReadRQ reads user, password and hotel code from IfcSettings,
 * so setConfiguration must run first or the empty defaults are sent.
 */
using System;
using System.Security;
using System.Xml.Linq;

namespace Ifc
{
  /// <summary>
  /// OTA-Nachrichten an Hotel-Spider.
  /// </summary>
  static class IfcOTAMessage
  {
    private const string otaHeader = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n";
    private const string otaRootAttributes = "xmlns=\"http://www.opentravel.org/OTA/2003/05\" Version=\"1.0\"";

    /// <summary>
    /// Fragt die noch nicht abgeholten Reservierungen des Hotels ab.
    /// </summary>
    public static string OTA_ReadRQ()
    {
      // The values sit inside double-quoted attributes, so SecurityElement.Escape replaces &, <,
      // >, " and '; the "s" format yields yyyy-MM-ddTHH:mm:ss without a time zone.
      return otaHeader + "<OTA_ReadRQ " + otaRootAttributes + " TimeStamp=\"" + DateTime.Now.ToString("s") + "\">\n" +
        "  <POS><Source><RequestorID ID=\"" + SecurityElement.Escape(IfcSettings.user) + "\" MessagePassword=\"" + SecurityElement.Escape(IfcSettings.password) + "\"/></Source></POS>\n" +
        "  <ReadRequests><HotelReadRequest HotelCode=\"" + SecurityElement.Escape(IfcSettings.hotelCode) + "\"><SelectionCriteria SelectionType=\"Undelivered\"/></HotelReadRequest></ReadRequests>\n" +
        "</OTA_ReadRQ>";
    }

    /// <summary>
    /// Ein HotelReservation-Element je Zeile von ResCon.txt:
    /// ResID_Value_ResID_Type_ResID_SourceContext der ersten und der zweiten HotelReservationID, dann _Nr_yyMMddhhmm_10_HoRes.
    /// </summary>
    public static string ResDataString(string[] lines)
    {
      // An empty array gives "", so the response then holds an empty HotelReservations element.
      var resData = "";
      foreach (var line in lines)
      {
        // A line needs at least ten underscore-separated parts, or an IndexOutOfRangeException
        // follows; extra parts are ignored, and values must not contain underscores.
        var ids = line.Split('_');
        resData += new XElement("HotelReservation",
          new XElement("ResGlobalInfo",
            new XElement("HotelReservationIDs",
              HotelReservationID(ids[0], ids[1], ids[2]),
              HotelReservationID(ids[3], ids[4], ids[5]),
              HotelReservationID(ids[6] + ids[7], ids[8], ids[9])))).ToString(SaveOptions.DisableFormatting);
      }
      return resData;
    }

    private static XElement HotelReservationID(string value, string type, string sourceContext)
    {
      return new XElement("HotelReservationID", new XAttribute("ResID_Value", value), new XAttribute("ResID_Type", type), new XAttribute("ResID_SourceContext", sourceContext));
    }

    /// <summary>
    /// Bestaetigt Hotel-Spider den Eingang der Reservierungen.
    /// </summary>
    public static string OTA_HotelResNotifRS(string resData)
    {
      // resData is inserted as raw XML, unescaped.
      return otaHeader + "<OTA_HotelResNotifRS " + otaRootAttributes + " TimeStamp=\"" + DateTime.Now.ToString("s") + "\">\n" +
        "  <Success/>\n  <HotelReservations>" + resData + "</HotelReservations>\n</OTA_HotelResNotifRS>";
    }
  }
}
