/*
 * Runs full polls through LocalLibrary.RequestData against a loopback SpiderServer that holds
 * chosen sample reservations, then checks the files under the internet folder, the log and the ids
 * the server has confirmed. Each test gets a fresh Workspace. Any edits to the copied samples or
 * to IfcSettings come before the poll, because the server rereads its folder on every request.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Ifc;
using Xunit;

namespace IfcWin.Tests
{
  // Polls of LocalLibrary.RequestData against the Hotel-Spider stand-in, as the window's timer makes them.
  public class ExchangeTests
  {
    /// <summary>
    /// Output files are expected on the data folder's drive, as DLPath gives it, below
    /// \IFC\internet\.
    /// </summary>
    private static string Internet(string file) => IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + file;

    [Fact]
    public void QuietPollsAreLoggedAndFoldedIntoOneLine()
    {
      using (var workspace = new Workspace())
      using (workspace.StartSpider())
      {
        IfcLog.WriteLog(IfcSettings.logFile, Program.ifcName + " wurde gestartet.");
        LocalLibrary.RequestData();
        LocalLibrary.RequestData();
        var lines = File.ReadAllLines(IfcSettings.logFile);
        // After the start line, two empty polls still leave only two lines, so the second poll's
        // note must take the place of the first's instead of adding a line.
        Assert.Equal(2, lines.Length);
        Assert.EndsWith(" wurde gestartet.", lines[0]);
        Assert.EndsWith("| Keine neuen Reservierungen eingetroffen.", lines[1]);
      }
    }

    [Fact]
    public void NewReservationsBecomeDatFilesAndAreConfirmed()
    {
      using (var workspace = new Workspace())
      using (var spider = workspace.StartSpider("1-new-single.xml", "2-new-double.xml"))
      {
        LocalLibrary.RequestData();

        var single = File.ReadAllText(Internet("HS10001.DAT")).Split(',');
        Assert.Equal(76, single.Length);
        // Each DAT file holds 76 comma-separated fields, read here by index. A single room fills
        // columns 20, 21 and 26, and 240.00 over three nights gives 80.
        Assert.Equal(new[] { "Anna Muster", "1", "EZ-STD", "80", "15.01.2027", "3", "Muster", "Anna", "Switzerland", "CH", "CHE", "HS10001" },
          new[] { single[5], single[20], single[21], single[26], single[29], single[30], single[33], single[72], single[35], single[36], single[73], single[70] });
        var doubleRoom = File.ReadAllText(Internet("HS10002.DAT")).Split(',');
        // A double room uses columns 22, 23 and 27 instead, with both guests in 15 and 16; 300.00
        // over two nights gives 150.
        Assert.Equal(new[] { "Karl Beispiel", "Eva Beispiel", "1", "DZ-STD", "150", "10.02.2027", "2", "Beispiel AG", "Germany", "DEU" },
          new[] { doubleRoom[15], doubleRoom[16], doubleRoom[22], doubleRoom[23], doubleRoom[27], doubleRoom[29], doubleRoom[30], doubleRoom[31], doubleRoom[35], doubleRoom[73] });
        Assert.False(File.Exists(Internet("HS10001.RIN")));
        Assert.Equal(new[] { "HS10001", "HS10002" }, spider.Confirmed.OrderBy(id => id));
        Assert.Contains("Der Eingang der Reservierung: HS10002 wurde erfolgreich bestätigt.", workspace.Log);
        // This number from the sample must never reach the log.
        Assert.DoesNotContain("4111111111111111", workspace.Log);

        // The server withholds ids it has confirmed, so the next poll finds nothing new.
        LocalLibrary.RequestData();
        Assert.EndsWith("| Keine neuen Reservierungen eingetroffen.", File.ReadAllLines(IfcSettings.logFile).Last());
      }
    }

    [Fact]
    public void FractionalPricesPerNightUnderAGermanCulture()
    {
      var culture = Thread.CurrentThread.CurrentCulture;
      using (var workspace = new Workspace())
      using (workspace.StartSpider("1-new-single.xml", "2-new-double.xml"))
      {
        // Both stays become three nights. 250.00 / 3 = 83.33 must give 83, and 299.99 / 3 = 99.997
        // must give 100, so prices are rounded, not truncated.
        foreach (var sample in Directory.GetFiles(workspace.Folder + "spider"))
          File.WriteAllText(sample, File.ReadAllText(sample).Replace("240.00", "250.00").Replace("300.00", "299.99").Replace("Duration=\"2\"", "Duration=\"3\""));
        try
        {
          // Under de-DE the period separates digit groups, so reading "250.00" by the current
          // culture would give 25000. The finally block restores the culture for later tests.
          Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
          LocalLibrary.RequestData();
        }
        finally
        {
          Thread.CurrentThread.CurrentCulture = culture;
        }
        Assert.Equal("83", File.ReadAllText(Internet("HS10001.DAT")).Split(',')[26]);
        Assert.Equal("100", File.ReadAllText(Internet("HS10002.DAT")).Split(',')[27]);
      }
    }

    [Fact]
    public void FamilyRoomGoesIntoTheDoubleRoomColumns()
    {
      using (var workspace = new Workspace())
      using (workspace.StartSpider("2-new-double.xml"))
      {
        var sample = Path.Combine(workspace.Folder + "spider", "2-new-double.xml");
        // FAM must map to FAM-4 in IFCZTYP.DBF, and it is expected in the same columns as a double
        // room.
        File.WriteAllText(sample, File.ReadAllText(sample).Replace("\"DBL\"", "\"FAM\""));
        LocalLibrary.RequestData();
        var family = File.ReadAllText(Internet("HS10002.DAT")).Split(',');
        Assert.Equal(new[] { "Karl Beispiel", "1", "FAM-4", "150" }, new[] { family[15], family[22], family[23], family[27] });
      }
    }

    [Fact]
    public void CancellationAndModificationGoToTheirFolders()
    {
      using (var workspace = new Workspace())
      using (var spider = workspace.StartSpider("3-cancelled.xml", "4-modified.xml"))
      {
        LocalLibrary.RequestData();
        // Each message gets a file with its own extension in a subfolder of Spider, and both are
        // confirmed to the server.
        Assert.True(File.Exists(Internet(@"Spider\Cancelled\HS10003.CANC")));
        Assert.True(File.Exists(Internet(@"Spider\Modified\HS10004.MODC")));
        Assert.Contains("Der Eingang der Stornierung: HS10003 wurde erfolgreich bestätigt.", workspace.Log);
        Assert.Equal(new[] { "HS10003", "HS10004" }, spider.Confirmed.OrderBy(id => id));
      }
    }

    [Fact]
    public void UnknownRoomTypeMakesAnIncompleteReservation()
    {
      using (var workspace = new Workspace())
      using (workspace.StartSpider("5-unknown-room-type.xml"))
      {
        LocalLibrary.RequestData();
        // Without an IFCZTYP.DBF entry, GetRoomType returns "", and the reservation is expected as
        // an .ERR file in IncomplRes instead of a .DAT.
        Assert.True(File.Exists(Internet(@"Spider\IncomplRes\HS10005.ERR")));
        Assert.False(File.Exists(Internet("HS10005.DAT")));
        Assert.Contains("Zimmertyp für die Reservierung: HS10005 fehlt!", workspace.Log);
      }
    }

    [Fact]
    public void ErrorAnswerIsLoggedWithItsText()
    {
      using (var workspace = new Workspace())
      using (workspace.StartSpider("1-new-single.xml"))
      {
        // The server answers a wrong password with OTA_ErrorRS code 497, and WriteOTALog writes
        // that code and its text.
        IfcSettings.password = "falsch";
        LocalLibrary.RequestData();
        Assert.Contains("OTA-Fehler 497: Authorization failed for hotel 4711", workspace.Log);
        Assert.False(File.Exists(Internet("HS10001.DAT")));
      }
    }

    [Fact]
    public void UnreachableServerIsLogged()
    {
      using (var workspace = new Workspace())
      {
        // Nothing is expected to listen on port 1, so SendRQandGetRS logs the failure and returns
        // "". The empty answer must also be logged as faulty data.
        IfcSettings.url = "http://127.0.0.1:1/";
        LocalLibrary.RequestData();
        Assert.Contains("Die Verbindung zu http://127.0.0.1:1/ ist fehlgeschlagen", workspace.Log);
        Assert.Contains("Fehlerhafte Daten wurden empfangen", workspace.Log);
      }
    }

    [Fact]
    public void RefusedConfirmationIsLogged()
    {
      using (var workspace = new Workspace())
      using (var spider = workspace.StartSpider("1-new-single.xml"))
      {
        // The server checks every named id before confirming any, so the unknown id HS99999
        // rejects the whole notice and Confirmed stays empty.
        LocalLibrary.SendConfirmation(IfcOTAMessage.OTA_HotelResNotifRS(IfcOTAMessage.ResDataString(new[] { "HS99999_14_Hotel-Spider_BK1_16_Booking.com_1_2612101200_10_HoRes" })));
        Assert.Contains("Ein Problem beim Bestätigen der Reservierungen ist aufgetreten", workspace.Log);
        Assert.Contains("Unknown reservation HS99999", workspace.Log);
        Assert.Empty(spider.Confirmed);
      }
    }
  }
}
