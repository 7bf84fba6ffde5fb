using System.Text.RegularExpressions;

namespace Ifc
{
  static class IfcXML
  {
    /// <summary>
    /// Macht aus der Antwort ein Dokument unter dem Element root, ohne XML-Deklaration.
    /// </summary>
    public static string MakeXmlValid(string xml, string root)
    {
      return "<" + root + ">" + Regex.Replace(xml, @"<\?xml[^>]*\?>", "") + "</" + root + ">";
    }
  }
}
