/*
 * Checks the lookups: room type codes are read from IFCZTYP.DBF in a fresh Workspace, while the
 * country code lookups need no files.
 */
using Ifc;
using Xunit;

namespace IfcWin.Tests
{
  public class LookupTests
  {
    [Fact]
    public void KnownRoomTypeCodesGiveCategoryAndPmsRoomType()
    {
      using (new Workspace())
      {
        Assert.Equal("EZ,EZ-STD", IfcDBF.GetRoomType("SGL", "Spider"));
        Assert.Equal("DZ,DZ-STD", IfcDBF.GetRoomType("DBL", "Spider"));
      }
    }

    /// <summary>
    /// Each code misses for a different reason: it has no row, its row is marked deleted and
    /// ReadTable skips it, or its row's IFC column names another interface.
    /// </summary>
    [Theory]
    [InlineData("SUITE")] // not in the table
    [InlineData("OLD")]   // deleted record
    [InlineData("TWN")]   // another interface's code
    public void OtherRoomTypeCodesGiveNothing(string code)
    {
      using (new Workspace())
        Assert.Equal("", IfcDBF.GetRoomType(code, "Spider"));
    }

    [Fact]
    public void CountryCodesAndNames()
    {
      Assert.Equal("DEU", IfcTools.ChangeCountryCode("DE"));
      Assert.Equal("CH", IfcTools.ChangeCountryCode("CHE"));
      Assert.Equal("Austria", IfcTools.GetCountryNameFromCode("AT"));
      Assert.Equal("Switzerland", IfcTools.GetCountryNameFromCode("CHE"));
      Assert.Equal("", IfcTools.ChangeCountryCode("XX"));
      Assert.Equal("", IfcTools.GetCountryNameFromCode("XXX"));
    }
  }
}
