/*
 * Maps ISO country codes of two or three letters to .NET region data, giving the English country
 * name or the code of the other length. Both public methods search through FindRegion and return
 * "" when no region matches.
 */
using System;
using System.Globalization;

namespace Ifc
{
  static class IfcTools
  {
    public static string GetCountryNameFromCode(string code)
    {
      var region = FindRegion(code);
      return region == null ? "" : region.EnglishName;
    }

    /// <summary>
    /// Der dreistellige ISO-Code fuer einen zweistelligen und umgekehrt, "" fuer einen unbekannten.
    /// </summary>
    public static string ChangeCountryCode(string code)
    {
      var region = FindRegion(code);
      if (region == null)
        return "";
      // "DE" gives "DEU" and "DEU" gives "DE".
      return code.Length == 2 ? region.ThreeLetterISORegionName : region.TwoLetterISORegionName;
    }

    private static RegionInfo FindRegion(string code)
    {
      // Each call scans every specific culture, matching case-insensitively; a null code throws at
      // code.Equals.
      foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
      {
        var region = new RegionInfo(culture.Name);
        if (code.Equals(region.TwoLetterISORegionName, StringComparison.OrdinalIgnoreCase) || code.Equals(region.ThreeLetterISORegionName, StringComparison.OrdinalIgnoreCase))
          return region;
      }
      return null;
    }
  }
}
