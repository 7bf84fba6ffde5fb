/*
 * Checks start-up pieces one at a time: the licence name from HOTEL.DBF, the data path from
 * CONFIG.FPW, the shipped settings file, log rotation and the window's timer.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Ifc;
using Xunit;

namespace IfcWin.Tests
{
  public class StartTests
  {
    [Fact]
    public void LicenceCheckRefusesTheStandInHotel()
    {
      using (var workspace = new Workspace())
      {
        // HOTELNAME of the table's first record is expected to differ from Program.license.
        var hotel = IfcDBF.CheckLicense(IfcDBF.DBFPath(IfcSettings.localPath), IfcSettings.logFile);
        Assert.Equal("Pension Platzhalter", hotel);
        Assert.NotEqual(Program.license, hotel);
      }
    }

    [Fact]
    public void LicenceCheckWithoutHotelTableLogsAndRefuses()
    {
      using (var workspace = new Workspace())
      {
        // The workspace root holds no HOTEL.DBF (only DATEN does), so ReadTable throws and
        // CheckLicense logs the error and returns "".
        Assert.Equal("", IfcDBF.CheckLicense(workspace.Folder, IfcSettings.logFile));
        Assert.Contains("Die Lizenz konnte nicht geprüft werden", workspace.Log);
      }
    }

    [Fact]
    public void ConfigFpwNamesTheDataFolderWithoutDrive()
    {
      using (var workspace = new Workspace())
      {
        // DEFAULT names DATEN relative to the folder. The expected "" needs a path whose second
        // character is not a colon.
        Assert.Equal(Path.Combine(workspace.Folder, "DATEN"), IfcDBF.DBFPath(workspace.Folder));
        Assert.Equal("", IfcDBF.DLPath(workspace.Folder));
        // Without a DEFAULT line, DBFPath falls back to the folder itself.
        File.WriteAllText(workspace.Folder + "CONFIG.FPW", "RESOURCE = OFF\r\n");
        Assert.Equal(workspace.Folder, IfcDBF.DBFPath(workspace.Folder));
      }
    }

    [Fact]
    public void ShippedSettingsNameHotelSpiderAndAnInterval()
    {
      IfcSettings.setConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IfcWin.ini"));
      Assert.Equal("https://extranet.hotel-spider.com/shared/ota/2009A/OTA_HotelResNotif.php", IfcSettings.url);
      Assert.Equal("", IfcSettings.hotelCode);
      Assert.Equal(300, IfcSettings.interval);
    }

    [Fact]
    public void LogIsMovedAsideOnlyPastItsLimit()
    {
      using (var workspace = new Workspace())
      {
        // A file of exactly 5 MB equals maxLogSize and stays, since only a larger file is moved.
        // One more byte moves it to IfcWin_ plus a timestamp.
        File.WriteAllText(IfcSettings.logFile, new string('x', 5 * 1024 * 1024));
        IfcLog.CheckLogFile(IfcSettings.logFileName);
        Assert.True(File.Exists(IfcSettings.logFile));
        File.AppendAllText(IfcSettings.logFile, "x");
        IfcLog.CheckLogFile(IfcSettings.logFileName);
        Assert.False(File.Exists(IfcSettings.logFile));
        Assert.Single(Directory.GetFiles(workspace.Folder, "IfcWin_*.log"));
      }
    }

    [Fact]
    public void WindowTimerPolls()
    {
      using (var workspace = new Workspace())
      {
        // One second gives a 1000 ms timer. Its ticks run only while the loop pumps messages with
        // DoEvents, for at most 20 seconds.
        IfcSettings.interval = 1;
        using (workspace.StartSpider())
        using (var form = new IfcForm())
        {
          Assert.Equal(Program.ifcName, form.Text);
          var end = DateTime.Now.AddSeconds(20);
          while (workspace.Log == "" && DateTime.Now < end)
            Application.DoEvents();
        }
        Assert.Contains("| Keine neuen Reservierungen eingetroffen.", workspace.Log);
      }
    }
  }
}
