/*
 * Fetches reservation data from the Spider server, turns each reservation in the XML answer into a
 * comma-separated record file, and sends the booking numbers back as a confirmation. RequestData
 * sends the read request and checks the answer. If the answer has more than five lines, it
 * archives the raw text and hands it to ParseReservations. ParseReservations streams the XML into
 * a 75-field array that is reset after each reservation, and writes the fields to a .RIN, .CAN or
 * .MOD file depending on the status. CheckBookingNumbers then reads those files back, moves
 * incomplete ones aside through IncompleteDAT, renames accepted ones, and the collected booking
 * paths go out through SendConfirmation.
 */
using Ifc;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace IfcWin
{
  /// <summary>
  /// All members are static and share no fields; the only shared state is the log file, the
  /// settings in IfcSettings and the files under the DLPath\IFC\internet tree and ifcPath.
  /// </summary>
  class LocalLibrary
  {
    // Handle the last log entry and correct output if neccesary
    private static void HandleLastLogEntry()
    {
      // Reading the last line of an empty log makes Last() throw; that exception reaches the catch
      // in RequestData, which is the only shown caller.
      string lastLine = File.ReadLines(IfcSettings.logFile).Last();
      // Only lines containing '|' are examined; other last lines leave the log unchanged.
      if (lastLine.Contains('|'))
      {
        string[] entryArr = lastLine.Split('|');
        // The text after the first '|' is compared, so a line such as "<prefix>| Keine neuen X
        // eingetroffen." matches when Program.dataRequest is X.
        if (entryArr[1].Trim().Equals("Keine neuen " + Program.dataRequest + " eingetroffen."))
        {
          // Removing the new line and at most one earlier matching line, then writing one fresh
          // entry, keeps a run of empty polls down to a single line instead of one line per poll.
          IfcLog.DeleteLastLine(IfcSettings.logFile);
          // Nur eine vorige "Keine neuen ..."-Zeile wird zusammengefasst, andere Eintraege bleiben stehen
          if (File.ReadLines(IfcSettings.logFile).LastOrDefault()?.EndsWith("Keine neuen " + Program.dataRequest + " eingetroffen.") == true)
            IfcLog.DeleteLastLine(IfcSettings.logFile);
          // Written with the same "| " marker that RequestData uses, so the next call recognises
          // this line again and folds it in the same way.
          IfcLog.WriteLog(IfcSettings.logFile, "| Keine neuen " + Program.dataRequest + " eingetroffen.");
        }
      }
    }
    /// <summary>
    /// Sendet eine OTA_ReadRQ an den Spider-Server. Empfängt & verarbeitet die Antwort und inkl. alle eingehenden Reservierungen.
    /// </summary>
    public static void RequestData()
    {
      // Any exception from sending, parsing or writing files ends up in the catch below and is
      // logged, so one failed poll does not stop the caller.
      try
      {
        string responseData = "";
        // The request body comes from IfcOTAMessage.OTA_ReadRQ and is posted to IfcSettings.url;
        // the raw answer text is what all following checks work on.
        responseData = IfcNet.SendRQandGetRS(IfcOTAMessage.OTA_ReadRQ(), IfcSettings.url, IfcSettings.logFile);
        // Ueberpruefe die Antwort auf Fehler
        if (IfcOTA.RSSuccess(responseData, IfcSettings.logFile).Equals("Success"))
        {
          // Line count of the raw answer, split on '\n'; a bare success answer is expected to stay
          // at five lines or fewer.
          int count = responseData.Split('\n').Length;
          // Example: a three-line success answer takes the "no new data" branch, while a
          // twenty-line answer is parsed as reservations.
          if (count > 5) // Wenn ReservierungsDaten vorhanden sind, dann überprüfe sie....
          {
            // The answer is passed through MakeXmlValid with "ReceivedReservations" before
            // parsing; only this processed text is archived and parsed.
            responseData = IfcXML.MakeXmlValid(responseData, "ReceivedReservations");
            IfcLog.WriteLog(IfcSettings.logFile, "Es sind neue " + Program.dataRequest + " eingetroffen.");
            Console.WriteLine(DateTime.Now.ToString() + " : Es sind neue " + Program.dataRequest + " eingetroffen:");

            // Schreibe die Response auf dem Server in die Datei SpiderLog
            if (!System.IO.Directory.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\SpiderLog\"))
              System.IO.Directory.CreateDirectory(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\SpiderLog\");
            // The archive file name is the current time from year to second, e.g. fourteen digits,
            // so each poll with data leaves one .log file in SpiderLog.
            var folderName = DateTime.Now.ToString("yyyyMMddHHmmss");
            File.WriteAllText(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\SpiderLog\" + folderName + ".log", responseData);

            // Prüfe die Rückgabe dahingehend, ob Daten welche aufbereitet werden müßen
            ParseReservations(responseData, IfcSettings.logFile);
          }
          else
          {
            // The leading " | " is what HandleLastLogEntry splits on when it merges repeated "no
            // new data" lines.
            IfcLog.WriteLog(IfcSettings.logFile, " | Keine neuen " + Program.dataRequest + " eingetroffen.");
            Console.WriteLine(DateTime.Now.ToString() + " : Keine neuen " + Program.dataRequest + " eingetroffen.");
          }
        }
        else if (IfcOTA.RSSuccess(responseData, IfcSettings.logFile).Equals("Error"))
          IfcLog.WriteOTALog(responseData, "", IfcSettings.logFile);
        else
        {
          // Answers that RSSuccess reports as neither "Success" nor "Error" are logged with their
          // full text and not parsed.
          IfcLog.WriteLog(IfcSettings.logFile, "Fehlerhafte Daten wurden empfangen: " + responseData);
        }
        // Runs after every non-throwing branch, including the error branches, so the log tail is
        // tidied after each poll.
        HandleLastLogEntry();

      }
      catch (Exception ex)
      {
        // Catches everything thrown below, including exceptions escaping ParseReservations such as
        // an invalid booking number.
        IfcLog.WriteLog(IfcSettings.logFile, ex);
      }
    }
    /// <summary>
    /// Collapses runs of the plain space character only; tabs are untouched. "a   b" becomes "a b",
    /// and a value of only spaces becomes " ", which is why callers compare against " " and clear
    /// it.
    /// </summary>
    private static string RemoveDoubleSpaceCharacters(string text) => Regex.Replace(text, "[ ]+", " ");
    // Buchungsnummern werden als Dateinamen verwendet und duerfen keine Pfadangaben enthalten
    private static bool IsPlainFileName(string name) => name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
    /// <summary>
    /// Fills the given array in place and returns the same instance; setting "" rather than leaving
    /// null lets the many Equals checks in ParseReservations run without null tests.
    /// </summary>
    private static string[] IniArray(string[] strArr)
    {
      for (int i = 0; i < strArr.Length; i++)
      {
        strArr[i] = "";
      }
      return strArr;
    }
    /// <summary>
    /// Numeric overload: sets every element to zero so the per-room sums and counters start fresh
    /// for each reservation.
    /// </summary>
    private static double[] IniArray(double[] strArr)
    {
      for (int i = 0; i < strArr.Length; i++)
      {
        strArr[i] = 0;
      }
      return strArr;
    }
    private static int[] IniArray(int[] strArr)
    {
      for (int i = 0; i < strArr.Length; i++)
      {
        strArr[i] = 0;
      }
      return strArr;
    }
    // Reservierungsdaten fuer das Log ohne Kartendaten
    private static string RoomStayDataForLog(string[] roomStayData)
    {
      // Clone gives a separate array, so masking here leaves the record that is written to file
      // untouched.
      var logData = (string[])roomStayData.Clone();
      // Slots 44 and 45 hold the PaymentCard CardNumber and ExpireDate; non-empty values become
      // "****", empty ones stay empty so the log shows whether a card was sent.
      if (!string.IsNullOrEmpty(logData[44])) logData[44] = "****";
      if (!string.IsNullOrEmpty(logData[45])) logData[45] = "****";
      // Same layout as the record file: every field followed by a comma, including the last.
      return string.Join(",", logData) + ",";
    }
    /// <summary>
    /// Reads the XML once with a forward-only reader and builds one 75-slot record per RoomStays
    /// element. The record is written when the next RoomStays element starts and once more after
    /// the loop for the last one. Each written booking path is collected and confirmed at the end.
    /// Nodes are matched by local state flags because the reader has no parent context.
    /// </summary>
    public static void ParseReservations(string xmlString, string logFile)
    {
      string bookingNumbersPath = "";
      string roomStayDataString = "";
      string bookingNumbers = "";
      string guestName = "";
      // Status slots: [0] is "Reserved", [1] "Cancelled", [2] "Modified"; each is set only when
      // the RoomStayStatus attribute has exactly that value.
      string[] roomStayStatus = new string[3];
      // [0] holds the raw "category,code" lookup result, [1] is "EZ" once an EZ room type was
      // seen, [2] is "DZ" for DZ or MBZ room types.
      string[] roomType = new string[3];
      // The record written to file; indexes are fixed positions that CheckBookingNumbers and
      // IncompleteDAT read back, e.g. 29 arrival date, 30 nights, 70 booking number, 71 free
      // remarks.
      string[] roomStayData = new string[75];
      // Up to 400 booking paths per answer, one per written record, in the order the records were
      // written.
      string[] bookingNumbersArr = new string[400];
      string[] checkedBookingNumbersArr = new string[400];
      // Index 0 holds the reservation total read after ResGuests, 1 the summed EZ room amounts, 2
      // the summed DZ room amounts; the two counter arrays below use the same 0/1/2 layout.
      double[] amountAfterTaxPerRoomAndTotal = new double[3];
      int[] roomsCounterPerRoomAndTotal = new int[3];
      int[] durationCounterPerRoomAndTotal = new int[3];
      // Next free slot in bookingNumbersArr, advanced by each record written inside the loop.
      int newResCount = 0;
      int guestCount = 0;
      // Counts RoomStays elements; values above zero mean a previous record is pending, and the
      // number is also built into the booking path.
      int roomStaysCount = 0;
      // Position counter for HotelReservationID elements: 1 before the first, 2 before the second,
      // 3 afterwards, when further ones are ignored for the path.
      byte amountUniqueID = 1;
      // Set once ResGuests is reached; from then on TimeSpan and Total describe the whole
      // reservation rather than one room.
      bool amountAfterTaxIsTotal = false;
      // Set at the first HotelReservationID; afterwards GivenName and Surname go to the booker
      // slots 72 and 33 instead of the per-room guest slots.
      bool resGuestNodeIsUsed = false;
      // Lets the "could not be checked" price warning be prepended only once per reservation.
      bool priceWarningPending = true;
      // True between a Rate element and the next GuestCounts or TimeSpan, so only Totals inside
      // that range add to the per-room sums.
      bool rateNodeIsUsed = false;
      // Stays true until the first TimeSpan Start before ResGuests is stored, so later room
      // TimeSpans do not overwrite the arrival date.
      bool startDateWasRead = true;
      bool specialRequestNodeIsUsed = false;
      bool commentsNodeIsUsed = false;
      // Fresh arrays come with defaults (null for strings), so they are filled here before
      // parsing; the same calls reset them after each written record.
      amountAfterTaxPerRoomAndTotal = IniArray(amountAfterTaxPerRoomAndTotal);
      roomsCounterPerRoomAndTotal = IniArray(roomsCounterPerRoomAndTotal);
      durationCounterPerRoomAndTotal = IniArray(durationCounterPerRoomAndTotal);
      roomStayStatus = IniArray(roomStayStatus);
      roomType = IniArray(roomType);
      roomStayData = IniArray(roomStayData);
      bookingNumbersArr = IniArray(bookingNumbersArr);
      checkedBookingNumbersArr = IniArray(checkedBookingNumbersArr);

      // Reading stops at the first malformed node; the catch below logs it and the code after the
      // using still writes whatever record was gathered so far.
      using (XmlReader reader = XmlReader.Create(new StringReader(xmlString)))
      {
        try
        {
          // Only element start nodes are handled; some cases call reader.Read() themselves to
          // reach the text, and nodes consumed that way never reach this switch.
          while (reader.Read())
          {
            if (reader.NodeType == XmlNodeType.Element)
            {
              switch (reader.Name)
              {
                // A RoomStays start marks the end of the previous reservation's data, so its
                // record is flushed before any new values are stored.
                case "RoomStays":
                  // Nothing is pending before the first RoomStays, hence the counter check.
                  if (roomStaysCount > 0)
                  {
                    // Joins all 75 slots with a comma after each; free-text values have their
                    // commas replaced earlier so that Split(',') on read-back keeps the positions.
                    for (int i = 0; i < roomStayData.Length; i++) // RoomStay
                    {
                      roomStayDataString += roomStayData[i] + ",";
                    }
                    // Priority when several statuses were seen: Cancelled wins over Modified, and
                    // Reserved is used only when neither of them is set; a record with no status
                    // is not written at all.
                    if (roomStayStatus[0].Equals("Reserved") && !roomStayStatus[1].Equals("Cancelled") && !roomStayStatus[2].Equals("Modified"))
                    {
                      // The booking number is the file name, checked by IsPlainFileName when it
                      // was read; an existing file with that name is overwritten.
                      File.WriteAllText(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + bookingNumbers + ".RIN", roomStayDataString, Encoding.Default);
                      IfcLog.WriteLog(IfcSettings.logFile, "New Reservation: " + RoomStayDataForLog(roomStayData));
                      // The full path string (number, type, source, second ID, counters) is
                      // stored, while the file itself is named by the number alone.
                      bookingNumbersArr[newResCount] = bookingNumbersPath;
                      newResCount = newResCount + 1;

                    }
                    else if (roomStayStatus[1].Equals("Cancelled"))
                    {
                      if (!System.IO.Directory.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\Cancelled\"))
                        System.IO.Directory.CreateDirectory(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\Cancelled\");
                      File.WriteAllText(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\Cancelled\" + bookingNumbers + ".CAN", roomStayDataString, Encoding.Default);
                      IfcLog.WriteLog(IfcSettings.logFile, "Cancelled Reservation: " + RoomStayDataForLog(roomStayData));
                      bookingNumbersArr[newResCount] = bookingNumbersPath;
                      newResCount = newResCount + 1;
                      // With attributes in the order ResID_Value, ResID_Type, ResID_SourceContext,
                      // part 0 is the number and part 2 the source context; e.g.
                      // "12345_14_ABC_..." gives "ABC 12345" for the message.
                      var bookingNumberParts = bookingNumbersPath.Split('_');
                      var bookingNumberWithSource = bookingNumberParts[2] + " " + bookingNumberParts[0];
                      // Message.txt is the text shown by IfcMessage.exe; it is rewritten for each
                      // cancelled or modified reservation.
                      File.WriteAllText(IfcSettings.ifcPath + "Message.txt", "Folgende Reservierung wurde storniert: " + Environment.NewLine + "Buchungsnummer: " + bookingNumberWithSource + Environment.NewLine + "Firma: " + roomStayData[31] + Environment.NewLine + "Name: " + roomStayData[72] + " " + roomStayData[33] + Environment.NewLine + "Ankunft: " + roomStayData[29] + Environment.NewLine + "Bitte überprüfen sie ihre Emails.");
                      if (File.Exists(IfcSettings.ifcPath + "IfcMessage.exe"))
                      {
                        System.Diagnostics.Process messageProcess = new System.Diagnostics.Process();
                        messageProcess.StartInfo.FileName = IfcSettings.ifcPath + "IfcMessage.exe";
                        messageProcess.Start();
                        // The pause keeps Message.txt unchanged for two seconds after the message
                        // program starts, before the next write or the final delete.
                        Thread.Sleep(2000);
                      }
                    }
                    else if (roomStayStatus[2].Equals("Modified"))
                    {
                      if (!System.IO.Directory.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\Modified\"))
                        System.IO.Directory.CreateDirectory(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\Modified\");
                      File.WriteAllText(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\Modified\" + bookingNumbers + ".MOD", roomStayDataString, Encoding.Default);
                      IfcLog.WriteLog(IfcSettings.logFile, "Modified Reservation: " + RoomStayDataForLog(roomStayData));
                      bookingNumbersArr[newResCount] = bookingNumbersPath;
                      newResCount = newResCount + 1;
                      var bookingNumberParts = bookingNumbersPath.Split('_');
                      var bookingNumberWithSource = bookingNumberParts[2] + " " + bookingNumberParts[0];
                      File.WriteAllText(IfcSettings.ifcPath + "Message.txt", "Folgende Reservierung wurde geändert: " + Environment.NewLine + "Buchungsnummer: " + bookingNumberWithSource + Environment.NewLine + "Firma: " + roomStayData[31] + Environment.NewLine + "Name: " + roomStayData[72] + " " + roomStayData[33] + Environment.NewLine + "Ankunft: " + roomStayData[29] + Environment.NewLine + "Bitte überprüfen sie ihre Emails.");
                      if (File.Exists(IfcSettings.ifcPath + "IfcMessage.exe"))
                      {
                        System.Diagnostics.Process messageProcess = new System.Diagnostics.Process();
                        messageProcess.StartInfo.FileName = IfcSettings.ifcPath + "IfcMessage.exe";
                        messageProcess.Start();
                        Thread.Sleep(2000);
                      }
                    }
                    // Resets every per-reservation value so the next RoomStays starts from an
                    // empty record; roomStaysCount and newResCount are kept because they run
                    // across the whole answer.
                    bookingNumbers = "";
                    guestCount = 0;
                    roomStayDataString = "";
                    bookingNumbersPath = "";
                    amountUniqueID = 1;
                    amountAfterTaxIsTotal = false;
                    resGuestNodeIsUsed = false;
                    priceWarningPending = true;
                    rateNodeIsUsed = false;
                    startDateWasRead = true;
                    specialRequestNodeIsUsed = false;
                    commentsNodeIsUsed = false;
                    amountAfterTaxPerRoomAndTotal = IniArray(amountAfterTaxPerRoomAndTotal);
                    roomsCounterPerRoomAndTotal = IniArray(roomsCounterPerRoomAndTotal);
                    durationCounterPerRoomAndTotal = IniArray(durationCounterPerRoomAndTotal);
                    roomStayStatus = IniArray(roomStayStatus);
                    roomType = IniArray(roomType);
                    roomStayData = IniArray(roomStayData);
                  }
                  // Counted after the flush, so inside the first reservation the value is 1 when
                  // the booking path is built.
                  roomStaysCount++;
                  break;
                case "RoomStay":
                  // Only the RoomStayStatus attribute is used; other values than the three known
                  // ones leave all status slots empty.
                  if (reader.HasAttributes)
                  {
                    for (int i = 0; i < reader.AttributeCount; i++)
                    {
                      reader.MoveToAttribute(i);
                      if (reader.Name.Equals("RoomStayStatus"))
                      {
                        if (reader.Value.Equals("Reserved"))
                        {
                          roomStayStatus[0] = reader.Value;
                        }
                        else if (reader.Value.Equals("Cancelled"))
                        {
                          roomStayStatus[1] = reader.Value;
                        }
                        else if (reader.Value.Equals("Modified"))
                        {
                          roomStayStatus[2] = reader.Value;
                        }
                      }
                    }
                    // Returns from the attributes to the element node so the outer Read continues
                    // from the element.
                    reader.MoveToElement();
                  }
                  break;
                case "RoomType":
                  if (reader.HasAttributes)
                  {
                    for (int i = 0; i < reader.AttributeCount; i++)
                    {
                      reader.MoveToAttribute(i);
                      if (reader.Name.Equals("RoomTypeCode"))
                      {
                        // GetRoomType maps the code for "Spider" to a "category,code" string; the
                        // category decides EZ or DZ, the code goes to slot 21 or 23.
                        roomType[0] = IfcDBF.GetRoomType(reader.Value, "Spider");
                        var categoryAndRoomType = roomType[0].Split(',');
                        // Example: a lookup result "EZ,12" stores "12" in slot 21 and marks the EZ
                        // type; "MBZ,7" stores "7" in slot 23 and marks the DZ type.
                        if (categoryAndRoomType[0].Equals("EZ"))
                        {
                          roomStayData[21] = categoryAndRoomType[1];
                          roomType[1] = categoryAndRoomType[0];
                          roomType[0] = "";
                        }
                        else if (categoryAndRoomType[0].Equals("DZ") || categoryAndRoomType[0].Equals("MBZ"))
                        {
                          roomStayData[23] = categoryAndRoomType[1];
                          roomType[2] = "DZ";
                          roomType[0] = "";
                        }
                      }
                    }
                    reader.MoveToElement();
                  }
                  // Each RoomType element counts one room of the marked type; the EZ mark is
                  // checked first, so once it is set the DZ counter is not reached.
                  if (roomType[1].Equals("EZ"))
                  {
                    roomsCounterPerRoomAndTotal[1]++;
                  }
                  else if (roomType[2].Equals("DZ"))
                  {
                    roomsCounterPerRoomAndTotal[2]++;
                  }
                  break;
                case "GuestCounts":
                  // GuestCounts ends the Rate range, so a following Total is not taken as a room
                  // amount.
                  rateNodeIsUsed = false;
                  break;
                case "Rate":
                  rateNodeIsUsed = true;
                  break;
                case "ResGuests":
                  // ResGuests switches TimeSpan and Total handling to reservation-level values for
                  // the rest of this reservation.
                  amountAfterTaxIsTotal = true;
                  break;
                case "TimeSpan":
                  // A TimeSpan also ends the Rate range; room Totals are expected before it.
                  rateNodeIsUsed = false;
                  // After ResGuests, Start and Duration overwrite slots 29 and 30 each time, so
                  // the last reservation-level TimeSpan wins.
                  if (amountAfterTaxIsTotal)
                  {
                    if (reader.HasAttributes)
                    {
                      for (int i = 0; i < reader.AttributeCount; i++)
                      {
                        reader.MoveToAttribute(i);
                        if (reader.Name.Equals("Start"))
                        {
                          // DateTime.Parse uses the current culture; the quoted dots in the format
                          // are literal, so the output is day.month.year regardless of the
                          // culture's date separator.
                          roomStayData[29] = DateTime.Parse(reader.Value).ToString("dd'.'MM'.'yyyy");
                        }
                        if (reader.Name.Equals("Duration"))
                        {
                          roomStayData[30] = reader.Value;
                        }
                      }
                      reader.MoveToElement();
                    }
                  }
                  else
                  {
                    if (reader.HasAttributes)
                    {
                      for (int i = 0; i < reader.AttributeCount; i++)
                      {
                        reader.MoveToAttribute(i);
                        // Before ResGuests only the first Start is kept as arrival date, while
                        // every Duration is added to the nights of the current room type.
                        if (reader.Name.Equals("Start") && startDateWasRead)
                        {
                          roomStayData[29] = DateTime.Parse(reader.Value).ToString("dd'.'MM'.'yyyy");
                          startDateWasRead = false;
                        }
                        if (reader.Name.Equals("Duration"))
                        {
                          roomStayData[30] = reader.Value;
                          if (roomType[1].Equals("EZ"))
                          {
                            // Example: two EZ rooms each with Duration 3 give a sum of 6, which
                            // the price step divides by the room count to get 3 nights.
                            durationCounterPerRoomAndTotal[1] = durationCounterPerRoomAndTotal[1] + Convert.ToInt16(reader.Value);
                          }
                          else if (roomType[2].Equals("DZ"))
                          {
                            durationCounterPerRoomAndTotal[2] = durationCounterPerRoomAndTotal[2] + Convert.ToInt16(reader.Value);
                          }
                        }
                      }
                      reader.MoveToElement();
                    }
                  }
                  break;
                case "Total":
                  // Inside a Rate, each AmountAfterTax is added to the sum of the room type marked
                  // so far, parsed with the invariant culture so "150.00" reads as 150.
                  if (rateNodeIsUsed)
                  {
                    if (reader.HasAttributes)
                    {
                      for (int i = 0; i < reader.AttributeCount; i++)
                      {
                        reader.MoveToAttribute(i);
                        if (reader.Name.Equals("AmountAfterTax"))
                        {
                          if (roomType[1].Equals("EZ"))
                          {
                            amountAfterTaxPerRoomAndTotal[1] = amountAfterTaxPerRoomAndTotal[1] + Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                          }
                          else if (roomType[2].Equals("DZ"))
                          {
                            amountAfterTaxPerRoomAndTotal[2] = amountAfterTaxPerRoomAndTotal[2] + Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                          }
                        }
                        // The currency of the last room Total seen is kept.
                        if (reader.Name.Equals("CurrencyCode"))
                        {
                          roomStayData[25] = reader.Value;
                        }
                        reader.MoveToElement();
                      }
                    }
                  }
                  // A reservation-level Total replaces index 0 instead of adding to it; both
                  // blocks can run on one element when both flags are set.
                  if (amountAfterTaxIsTotal)
                  {
                    if (reader.HasAttributes)
                    {
                      for (int i = 0; i < reader.AttributeCount; i++)
                      {
                        reader.MoveToAttribute(i);
                        if (reader.Name.Equals("AmountAfterTax"))
                        {
                          amountAfterTaxPerRoomAndTotal[0] = Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                        }
                      }
                      reader.MoveToElement();
                    }
                  }
                  break;
                case "HotelReservationID":
                  // The first HotelReservationID supplies the booking number (slot 70), the source
                  // context (slot 42) and the start of the path.
                  if (amountUniqueID == 1)
                  {
                    amountUniqueID++;
                    if (reader.HasAttributes)
                    {
                      for (int i = 0; i < reader.AttributeCount; i++)
                      {
                        reader.MoveToAttribute(i);
                        if (reader.Name.Equals("ResID_Value"))
                        {
                          // The number becomes a file name below; a value with characters not
                          // allowed in file names throws, which skips the rest of this answer
                          // including the confirmation.
                          if (!IsPlainFileName(reader.Value))
                            throw new InvalidDataException("Ungültige Buchungsnummer empfangen: " + reader.Value);
                          roomStayData[70] = reader.Value;
                          bookingNumbers = reader.Value;
                          // A ResID_Value restarts the path, so attributes before it are dropped
                          // from the path.
                          bookingNumbersPath = reader.Value;
                        }
                        else if (reader.Name.Equals("ResID_Type"))
                        {
                          bookingNumbersPath = bookingNumbersPath + "_" + reader.Value;
                        }
                        else if (reader.Name.Equals("ResID_SourceContext"))
                        {
                          roomStayData[42] = reader.Value;
                          bookingNumbersPath = bookingNumbersPath + "_" + reader.Value;
                        }
                      }
                      reader.MoveToElement();
                    }
                  }
                  else
                  {
                    // The second HotelReservationID appends its values and then the fixed suffix:
                    // reservation counter, current time as yyMMddhhmm, "10" and "HoRes".
                    if (amountUniqueID == 2)
                    {
                      amountUniqueID++;
                      if (reader.HasAttributes)
                      {
                        for (int i = 0; i < reader.AttributeCount; i++)
                        {
                          reader.MoveToAttribute(i);
                          if (reader.Name.Equals("ResID_Value"))
                          {
                            bookingNumbersPath = bookingNumbersPath + "_" + reader.Value;
                          }
                          else if (reader.Name.Equals("ResID_Type"))
                          {
                            bookingNumbersPath = bookingNumbersPath + "_" + reader.Value;
                          }
                          else if (reader.Name.Equals("ResID_SourceContext"))
                          {
                            bookingNumbersPath = bookingNumbersPath + "_" + reader.Value;
                          }
                        }
                        reader.MoveToElement();
                      }
                      // Example: "12345_14_ABC" with second ID "678_10_XYZ" in the first
                      // reservation becomes "12345_14_ABC_678_10_XYZ_1_<time>_10_HoRes".
                      bookingNumbersPath = bookingNumbersPath + "_" + roomStaysCount + "_" + DateTime.Now.ToString("yyMMddhhmm") + "_10_HoRes";
                    }
                  }
                  // From here on names belong to the booker rather than to room guests.
                  resGuestNodeIsUsed = true;
                  // Vergleiche die Gesamtsumme mit den Zimmerpreisen
                  if (amountAfterTaxPerRoomAndTotal[0] > 0 && (amountAfterTaxPerRoomAndTotal[1] > 0 || amountAfterTaxPerRoomAndTotal[2] > 0))
                  {
                    // Exact double comparison: a total of 300 with EZ 150 and DZ 150 passes, while
                    // EZ 150 and DZ 140 prepends the mismatch warning to the remarks.
                    if (amountAfterTaxPerRoomAndTotal[0] != amountAfterTaxPerRoomAndTotal[1] + amountAfterTaxPerRoomAndTotal[2])
                      roomStayData[71] = "ACHTUNG!: Bitte überprüfen sie den Zimmerpreis. Die Gesamtsumme stimmte nicht mit den Tagespreisen überein." + Environment.NewLine + roomStayData[71];
                  }
                  else if (priceWarningPending)
                  {
                    roomStayData[71] = "ACHTUNG!: Bitte überprüfen sie Zimmerpreise und Übernachtungen. Die Richtigkeit konnte nicht automatisch überprüft werden." + Environment.NewLine + roomStayData[71];
                    priceWarningPending = false;
                  }
                  // Zimmeranzahl und Preis pro Nacht
                  double pricePerNight = 0;
                  // The price per night is computed only for the type marked first (EZ before DZ)
                  // and written to slot 26 for EZ or 27 for DZ; the other slot stays empty.
                  if (roomType[1].Equals("EZ"))
                  {
                    if (roomsCounterPerRoomAndTotal[1] > 0)
                    {
                      roomStayData[20] = roomsCounterPerRoomAndTotal[1].ToString();
                      if (amountAfterTaxPerRoomAndTotal[1] > 0)
                      {
                        if (roomStayData[30].Equals("") || roomStayData[30].Equals(" "))
                        {
                          // Without a Duration in slot 30, nights come from the summed durations
                          // divided by rooms using integer division; e.g. 300 / 2 rooms / (6 / 2)
                          // = 50.
                          pricePerNight = amountAfterTaxPerRoomAndTotal[1] / roomsCounterPerRoomAndTotal[1] / (durationCounterPerRoomAndTotal[1] / roomsCounterPerRoomAndTotal[1]);
                        }
                        else
                        {
                          // With a Duration present it is parsed as a byte, so a value above 255
                          // or non-numeric text throws a FormatException or OverflowException out
                          // of this method.
                          var nightsEZ = byte.Parse(roomStayData[30]);
                          pricePerNight = amountAfterTaxPerRoomAndTotal[1] / roomsCounterPerRoomAndTotal[1] / nightsEZ;
                        }
                        // Rounded to cents before the text conversion below.
                        pricePerNight = Math.Round(pricePerNight, 2);
                      }
                    }
                    // Without rooms or amounts the value stays 0 and the text "0", which
                    // CheckBookingNumbers accepts because it only rejects empty prices.
                    roomStayData[26] = pricePerNight.ToString();
                    // ToString uses the current culture; everything from the first ',' or '.' is
                    // cut off, so 33.33 is stored as "33".
                    if (roomStayData[26].Contains(",") || roomStayData[26].Contains("."))
                    {
                      roomStayData[26] = roomStayData[26].Remove(roomStayData[26].IndexOfAny(new[] { ',', '.' }));
                    }
                  }
                  else if (roomType[2].Equals("DZ"))
                  {
                    // Same calculation as the EZ branch, using index 2 and slots 22 and 27.
                    if (roomsCounterPerRoomAndTotal[2] > 0)
                    {
                      roomStayData[22] = roomsCounterPerRoomAndTotal[2].ToString();
                      if (amountAfterTaxPerRoomAndTotal[2] > 0)
                      {
                        if (roomStayData[30].Equals("") || roomStayData[30].Equals(" "))
                        {
                          pricePerNight = amountAfterTaxPerRoomAndTotal[2] / roomsCounterPerRoomAndTotal[2] / (durationCounterPerRoomAndTotal[2] / roomsCounterPerRoomAndTotal[2]);
                        }
                        else
                        {
                          var nightsDZ = byte.Parse(roomStayData[30]);
                          pricePerNight = amountAfterTaxPerRoomAndTotal[2] / roomsCounterPerRoomAndTotal[2] / nightsDZ;
                        }
                        pricePerNight = Math.Round(pricePerNight, 2);
                      }
                    }
                    roomStayData[27] = pricePerNight.ToString();
                    if (roomStayData[27].Contains(",") || roomStayData[27].Contains("."))
                    {
                      roomStayData[27] = roomStayData[27].Remove(roomStayData[27].IndexOfAny(new[] { ',', '.' }));
                    }
                  }
                  break;
                case "CompanyName":
                  // Advances to the text node inside the element; its value is the company name,
                  // cleaned of line breaks and commas.
                  reader.Read();
                  roomStayData[31] = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' '));
                  // A name that was only spaces becomes " " after collapsing and is cleared here,
                  // the same pattern used by the other text fields.
                  if (roomStayData[31].Equals(" ")) roomStayData[31] = "";
                  break;
                case "PersonName":
                  // Counts PersonName elements across the whole reservation, not per room, so
                  // guest slots follow the overall order of names.
                  guestCount = guestCount + 1;
                  break;
                case "GivenName":
                  reader.Read();
                  // After the first HotelReservationID the given name belongs to the booker and
                  // goes to slot 72.
                  if (resGuestNodeIsUsed)
                  {
                    roomStayData[72] = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' '));
                    if (roomStayData[72].Equals(" ")) roomStayData[72] = "";
                  }
                  else
                  {
                    // The first five guests are stored in the room slots; later guests go into the
                    // remarks text in slot 71.
                    if (guestCount <= 5)
                    {
                      guestName = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' '));
                      if (guestName.Equals(" ")) guestName = "";
                      if (roomType[1].Equals("EZ"))
                      {
                        // EZ guests use slots 5 to 9 and DZ guests slots 15 to 19; e.g. the third
                        // PersonName in a DZ stay goes to slot 17.
                        roomStayData[4 + guestCount] = guestName.Trim();
                      }
                      else if (roomType[2].Equals("DZ"))
                      {
                        roomStayData[14 + guestCount] = guestName.Trim();
                      }
                    }
                    else
                    {
                      // For guests beyond five, the given name is placed in front of the remarks;
                      // the Surname case then puts "n. Gast: surname;" in front of it.
                      roomStayData[71] = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' ')) + " " + roomStayData[71];
                      if (roomStayData[71].Equals(" ")) roomStayData[71] = "";
                    }
                  }
                  break;
                case "Surname":
                  reader.Read();
                  if (resGuestNodeIsUsed)
                  {
                    roomStayData[33] = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' '));
                    if (roomStayData[33].Equals(" ")) roomStayData[33] = "";
                  }
                  else
                  {
                    if (guestCount <= 5)
                    {
                      var value = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' '));
                      if (value.Equals(" ")) value = "";
                      // The surname is joined to the given name kept from the GivenName case, and
                      // the same slot is rewritten with the full name.
                      guestName = guestName + " " + value;
                      if (roomType[1].Equals("EZ"))
                      {
                        roomStayData[4 + guestCount] = guestName.Trim();
                      }
                      else if (roomType[2].Equals("DZ"))
                      {
                        roomStayData[14 + guestCount] = guestName.Trim();
                      }
                    }
                    else
                    {
                      // Example: a sixth guest gives remarks starting "6. Gast: <surname>;<given
                      // name> " followed by the earlier remarks.
                      roomStayData[71] = guestCount + ". Gast: " + RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' ')) + ";" + roomStayData[71];
                      if (roomStayData[71].Equals(" ")) roomStayData[71] = "";
                    }
                  }
                  // Cleared after each surname so the next guest does not inherit the previous
                  // given name.
                  guestName = "";
                  break;
                case "AddressLine":
                  reader.Read();
                  roomStayData[34] = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' '));
                  if (roomStayData[34].Equals(" ")) roomStayData[34] = "";
                  break;
                case "PostalCode":
                  reader.Read();
                  roomStayData[37] = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' '));
                  if (roomStayData[37].Equals(" ")) roomStayData[37] = "";
                  break;
                case "CityName":
                  reader.Read();
                  roomStayData[38] = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' '));
                  if (roomStayData[38].Equals(" ")) roomStayData[38] = "";
                  break;
                case "CountryName":
                  // A Code attribute is stored upper-cased in slot 36, with the country name in 35
                  // and the code from ChangeCountryCode in 73.
                  if (reader.HasAttributes)
                  {
                    for (int i = 0; i < reader.AttributeCount; i++)
                    {
                      reader.MoveToAttribute(i);
                      if (reader.Name.Equals("Code"))
                      {
                        roomStayData[36] = reader.Value.ToUpper();
                        roomStayData[35] = IfcTools.GetCountryNameFromCode(roomStayData[36]);
                        roomStayData[73] = IfcTools.ChangeCountryCode(roomStayData[36]);
                      }
                    }
                    reader.MoveToElement();
                  }
                  else
                  {
                    // Without attributes the element text is read; text shorter than four
                    // characters counts as a code and goes to slot 73, with 36 taking the
                    // converted code, so the two code slots swap roles compared to the attribute
                    // case.
                    reader.Read();
                    var countryName = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' ')).Trim();
                    if (countryName.Trim().Length < 4)
                    {
                      roomStayData[73] = reader.Value.ToUpper();
                      roomStayData[35] = IfcTools.GetCountryNameFromCode(roomStayData[73]);
                      roomStayData[36] = IfcTools.ChangeCountryCode(roomStayData[73]);
                    }
                    else
                    {
                      // Longer text is taken as the country name itself and the code slots stay as
                      // they were.
                      roomStayData[35] = countryName;
                      if (roomStayData[35].Equals(" ")) roomStayData[35] = "";
                    }
                  }
                  if (roomStayData[35].Equals(" ")) roomStayData[35] = "";
                  break;
                case "Telephone":
                  if (reader.HasAttributes)
                  {
                    for (int i = 0; i < reader.AttributeCount; i++)
                    {
                      reader.MoveToAttribute(i);
                      if (reader.Name.Equals("PhoneNumber"))
                      {
                        // The phone number comes from an attribute, not from the element text, and
                        // is cleaned like the text fields.
                        roomStayData[39] = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' '));
                        if (roomStayData[39].Equals(" ")) roomStayData[39] = "";
                      }
                    }
                    reader.MoveToElement();
                  }
                  break;
                case "Email":
                  reader.Read();
                  roomStayData[41] = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' '));
                  if (roomStayData[41].Equals(" ")) roomStayData[41] = "";
                  break;
                case "PaymentCard":
                  if (reader.HasAttributes)
                  {
                    for (int i = 0; i < reader.AttributeCount; i++)
                    {
                      reader.MoveToAttribute(i);
                      if (reader.Name.Equals("CardNumber"))
                      {
                        // Card number and expiry go to slots 44 and 45; only these two are masked
                        // when the record is logged.
                        roomStayData[44] = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' '));
                        if (roomStayData[44].Equals(" ")) roomStayData[44] = "";
                      }
                      if (reader.Name.Equals("ExpireDate"))
                      {
                        roomStayData[45] = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ' '));
                        if (roomStayData[45].Equals(" ")) roomStayData[45] = "";
                      }
                    }
                    reader.MoveToElement();
                  }
                  break;
                case "Comments":
                  // Comments or Comment mark following Text elements as remarks; SpecialRequest
                  // switches that back, so the most recent of the two decides.
                  commentsNodeIsUsed = true;
                  specialRequestNodeIsUsed = false;
                  break;
                case "Comment":
                  commentsNodeIsUsed = true;
                  specialRequestNodeIsUsed = false;
                  break;
                case "DetailDescription":
                  // Steps two nodes past the element start and takes that node's value; commas
                  // become ';' so the record layout stays intact.
                  reader.Read();
                  reader.Read();
                  roomStayData[71] = roomStayData[71] + Environment.NewLine + RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ';'));
                  break;
                case "SpecialRequest":
                  // Following Text elements are treated as special-request text until a Comments
                  // or Comment element appears.
                  specialRequestNodeIsUsed = true;
                  commentsNodeIsUsed = false;
                  var specialRequestName = "";
                  if (reader.HasAttributes)
                  {
                    for (int i = 0; i < reader.AttributeCount; i++)
                    {
                      reader.MoveToAttribute(i);
                      if (reader.Name.Equals("Name"))
                      {
                        specialRequestName = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ';'));
                        if (roomType[1].Equals("EZ"))
                        {
                          // The current room counter of the marked type numbers the request; e.g.
                          // a request after the second EZ RoomType is prefixed "2. Zimmer: <name>:
                          // ".
                          roomStayData[71] = roomStayData[71] + roomsCounterPerRoomAndTotal[1] + ". Zimmer: " + specialRequestName + ": ";
                        }
                        else if (roomType[2].Equals("DZ"))
                        {
                          roomStayData[71] = roomStayData[71] + roomsCounterPerRoomAndTotal[2] + ". Zimmer: " + specialRequestName + ": ";
                        }
                      }
                    }
                    reader.MoveToElement();
                  }
                  break;
                case "Text":
                  reader.Read();
                  // Special-request text is appended with "; ", and an exact "Non-Smoking" text
                  // sets slot 46 to "J".
                  if (specialRequestNodeIsUsed)
                  {
                    roomStayData[71] = roomStayData[71] + reader.Value.Replace(',', ';') + "; ";
                    if (reader.Value.Trim().Equals("Non-Smoking"))
                      roomStayData[46] = "J";
                  }
                  else if (commentsNodeIsUsed)
                  {
                    var spiderComment = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ';'));
                    // That exact sentence sets the flag in slot 43; the comment text is prepended
                    // to the remarks in every case.
                    if (spiderComment.Equals("This reservation has been guaranteed."))
                    {
                      roomStayData[43] = "J";
                    }
                    roomStayData[71] = spiderComment + Environment.NewLine + roomStayData[71];
                    if (roomStayData[71].Equals(" ")) roomStayData[71] = "";
                  }
                  else
                  {
                    // Text outside both contexts is appended without a separator.
                    roomStayData[71] = roomStayData[71] + RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ';'));
                  }
                  break;
                case "GuaranteeDescription":
                  reader.Read();
                  // As with DetailDescription, the value two nodes after the start is used; the
                  // guarantee flag is set for the plain sentence and for the same sentence still
                  // wrapped in CDATA markers.
                  reader.Read();
                  var guarantee = RemoveDoubleSpaceCharacters(reader.Value.Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(',', ';'));
                  roomStayData[71] = roomStayData[71] + Environment.NewLine + guarantee;
                  if (guarantee.Equals("This reservation is guaranteed.") || guarantee.Equals("<![CDATA[This reservation is guaranteed.]]>"))
                  {
                    roomStayData[43] = "J";
                  }
                  break;
              }
            }
          }
        }
        catch (XmlException e)
        {
          // Only XML errors are caught here; the record built so far is still written below.
          IfcLog.WriteLog(logFile, "Fehler beim Lesen der Reservierungen. Error: " + e);
        }
      }
      // The last reservation has no following RoomStays to trigger its flush, so it is written
      // here with the same rules as inside the loop.
      for (int i = 0; i < roomStayData.Length; i++) // RoomStay
      {
        roomStayDataString += roomStayData[i] + ",";
      }
      if (roomStayStatus[0].Equals("Reserved") && !roomStayStatus[1].Equals("Cancelled") && !roomStayStatus[2].Equals("Modified"))
      {
        File.WriteAllText(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + bookingNumbers + ".RIN", roomStayDataString, Encoding.Default);
        IfcLog.WriteLog(IfcSettings.logFile, "New Reservation: " + RoomStayDataForLog(roomStayData));
        // newResCount is not advanced here since no further record follows.
        bookingNumbersArr[newResCount] = bookingNumbersPath;
      }
      else if (roomStayStatus[1].Equals("Cancelled"))
      {
        if (!System.IO.Directory.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\Cancelled\"))
          System.IO.Directory.CreateDirectory(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\Cancelled\");
        File.WriteAllText(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\Cancelled\" + bookingNumbers + ".CAN", roomStayDataString, Encoding.Default);
        IfcLog.WriteLog(IfcSettings.logFile, "Cancelled Reservation: " + RoomStayDataForLog(roomStayData));
        bookingNumbersArr[newResCount] = bookingNumbersPath;
        var bookingNumberParts = bookingNumbersPath.Split('_');
        var bookingNumberWithSource = bookingNumberParts[2] + " " + bookingNumberParts[0];
        File.WriteAllText(IfcSettings.ifcPath + "Message.txt", "Folgende Reservierung wurde storniert: " + Environment.NewLine + "Buchungsnummer: " + bookingNumberWithSource + Environment.NewLine + "Firma: " + roomStayData[31] + Environment.NewLine + "Name: " + roomStayData[72] + " " + roomStayData[33] + Environment.NewLine + "Ankunft: " + roomStayData[29] + Environment.NewLine + "Bitte überprüfen sie ihre Emails.");
        if (File.Exists(IfcSettings.ifcPath + "IfcMessage.exe"))
        {
          System.Diagnostics.Process messageProcess = new System.Diagnostics.Process();
          messageProcess.StartInfo.FileName = IfcSettings.ifcPath + "IfcMessage.exe";
          messageProcess.Start();
          Thread.Sleep(2000);
        }
      }
      else if (roomStayStatus[2].Equals("Modified"))
      {
        if (!System.IO.Directory.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\Modified\"))
          System.IO.Directory.CreateDirectory(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\Modified\");
        File.WriteAllText(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\Spider\Modified\" + bookingNumbers + ".MOD", roomStayDataString, Encoding.Default);
        IfcLog.WriteLog(IfcSettings.logFile, "Modified Reservation: " + RoomStayDataForLog(roomStayData));
        bookingNumbersArr[newResCount] = bookingNumbersPath;
        var bookingNumberParts = bookingNumbersPath.Split('_');
        var bookingNumberWithSource = bookingNumberParts[2] + " " + bookingNumberParts[0];
        File.WriteAllText(IfcSettings.ifcPath + "Message.txt", "Folgende Reservierung wurde geändert: " + Environment.NewLine + "Buchungsnummer: " + bookingNumberWithSource + Environment.NewLine + "Firma: " + roomStayData[31] + Environment.NewLine + "Name: " + roomStayData[72] + " " + roomStayData[33] + Environment.NewLine + "Ankunft: " + roomStayData[29] + Environment.NewLine + "Bitte überprüfen sie ihre Emails.");
        if (File.Exists(IfcSettings.ifcPath + "IfcMessage.exe"))
        {
          System.Diagnostics.Process messageProcess = new System.Diagnostics.Process();
          messageProcess.StartInfo.FileName = IfcSettings.ifcPath + "IfcMessage.exe";
          messageProcess.Start();
          Thread.Sleep(2000);
        }
      }

      // Besides returning the accepted numbers, this call moves or renames the files just written,
      // so it has to run after all records are on disk.
      checkedBookingNumbersArr = CheckBookingNumbers("Spider", bookingNumbersArr);
      try
      {

        // All 400 slots are written, then the blank ones are filtered out, leaving one path per
        // written record.
        File.WriteAllLines(IfcSettings.ifcPath + "ResCon.txt", bookingNumbersArr);

        File.WriteAllLines(IfcSettings.ifcPath + "ResCon.txt", File.ReadAllLines(IfcSettings.ifcPath + "ResCon.txt").Where(l => !string.IsNullOrWhiteSpace(l)));

        // The remaining paths are turned into the confirmation message through ResDataString and
        // OTA_HotelResNotifRS and stored in ResConXML.txt before sending.
        File.WriteAllText(IfcSettings.ifcPath + "ResConXML.txt", IfcOTAMessage.OTA_HotelResNotifRS(IfcOTAMessage.ResDataString(File.ReadAllLines(IfcSettings.ifcPath + "ResCon.txt"))));
        // Paths whose records failed validation are still part of this list, since it is built
        // from bookingNumbersArr.
        SendConfirmation(File.ReadAllText(IfcSettings.ifcPath + "ResConXML.txt"));
        // A failure in any of these steps is logged and the temporary files below are still
        // removed.
        IfcLog.WriteLog(IfcSettings.logFile, "Der Eingang folgender Nummern wurden besätigt:" + Environment.NewLine + File.ReadAllText(IfcSettings.ifcPath + "ResCon.txt"));
      }
      catch (System.Exception error)
      {
        IfcLog.WriteLog(IfcSettings.logFile, error);
      }
      // The helper files are removed whether the confirmation succeeded or not, so each run starts
      // without leftovers.
      if (File.Exists(IfcSettings.ifcPath + "ResCon.txt")) File.Delete(IfcSettings.ifcPath + "ResCon.txt");
      if (File.Exists(IfcSettings.ifcPath + "ResConXML.txt")) File.Delete(IfcSettings.ifcPath + "ResConXML.txt");
      if (File.Exists(IfcSettings.ifcPath + "NewReservations.txt")) File.Delete(IfcSettings.ifcPath + "NewReservations.txt");
      if (File.Exists(IfcSettings.ifcPath + "Message.txt")) File.Delete(IfcSettings.ifcPath + "Message.txt");
    }

    /// <summary>
    /// Metode zum bestätigen der Reservierungen
    /// </summary>
    /// <param name="otaMessage"></param>
    public static void SendConfirmation(string otaMessage)
    {
      string responseData = "";
      // Posts the prepared message to the same URL as the read request.
      responseData = IfcNet.SendRQandGetRS(otaMessage, IfcSettings.url, IfcSettings.logFile);

      // Only answers whose trimmed text starts with "<OTA_ErrorRS" are logged; any other answer is
      // treated as accepted without further checks.
      if (responseData.Trim().StartsWith("<OTA_ErrorRS"))
      {
        IfcLog.WriteLog(IfcSettings.logFile, "Ein Problem beim Bestätigen der Reservierungen ist aufgetreten - Fehlermeldung: " + responseData);
      }
    }
    /// <summary>
    /// Checks each stored record for required fields and returns the accepted booking numbers at
    /// the front of a 400-slot array padded with " ". Failed records go through IncompleteDAT,
    /// while accepted files get their confirmed extension: .RIN becomes .DAT, .CAN becomes .CANC,
    /// .MOD becomes .MODC and .NOS becomes .NOSC.
    /// </summary>
    public static string[] CheckBookingNumbers(string directory, string[] bookingNumbersArr)
    {
      var bookingNumberCheckBack = new string[400];
      var bookingNumberPos = 0;
      for (int i = 0; i < bookingNumberCheckBack.Length; i++)
      {
        bookingNumberCheckBack[i] = " ";
      }
      foreach (var bookingNumberPath in bookingNumbersArr)
      {
        // Part 0 of the path is the booking number, which is the name the record file was written
        // under.
        var bookingNumberParts = bookingNumberPath.Split('_');
        var bookingNumber = bookingNumberParts[0];
        // A record is looked for as .RIN first, then under the given directory's Cancelled,
        // Modified and NoShow folders; the first file found is the one read.
        if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + bookingNumber + ".RIN")
            || File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Cancelled\" + bookingNumber + ".CAN")
            || File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Modified\" + bookingNumber + ".MOD")
            || File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\NoShow\" + bookingNumber + ".NOS"))
        {
          string resData = "";
          if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + bookingNumber + ".RIN"))
            resData = File.ReadAllText(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + bookingNumber + ".RIN");
          else if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Cancelled\" + bookingNumber + ".CAN"))
            resData = File.ReadAllText(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Cancelled\" + bookingNumber + ".CAN");
          else if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Modified\" + bookingNumber + ".MOD"))
            resData = File.ReadAllText(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Modified\" + bookingNumber + ".MOD");
          else if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\NoShow\" + bookingNumber + ".NOS"))
            resData = File.ReadAllText(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\NoShow\" + bookingNumber + ".NOS");
          // The record is read back by splitting on commas, which relies on field values
          // containing no commas.
          var resDataArr = resData.Split(',');
          // A full record has 75 fields each followed by a comma, so splitting gives 76 parts;
          // fewer than 71 parts is reported as a wrong file size.
          if (resDataArr.Length > 70) // 75: Anzahl an einzulesenden-/herauszusuchenden Daten in die CSV-Datei
          {
            // Ohne bekannten Zimmertyp werden auch keine Zimmer gezaehlt: der Zimmertyp wird zuerst geprueft
            if (resDataArr[21].Equals("") && resDataArr[23].Equals(""))
            {
              IfcLog.WriteLog(IfcSettings.logFile, "Zimmertyp für die Reservierung: " + bookingNumber + " fehlt!");
              IncompleteDAT(resDataArr, "Zimmertyp", directory);
            }
            else if (resDataArr[20].Equals("") && resDataArr[22].Equals(""))
            {
              IfcLog.WriteLog(IfcSettings.logFile, "Zimmeranzahl für die Reservierung: " + bookingNumber + " fehlt!");
              IncompleteDAT(resDataArr, "Zimmeranzahl", directory);
            }
            else if (resDataArr[26].Equals("") && resDataArr[27].Equals(""))
            {
              IfcLog.WriteLog(IfcSettings.logFile, "Preis für die Reservierung: " + bookingNumber + " fehlt!");
              IncompleteDAT(resDataArr, "Preis", directory);
            }
            else if (resDataArr[29].Equals("") || resDataArr[30].Equals(""))
            {
              // Either an empty arrival date or empty nights fails, unlike the other checks where
              // both alternatives have to be empty.
              IfcLog.WriteLog(IfcSettings.logFile, "Ankunftsdatum und/oder Übernachtungen für die Reservierung: " + bookingNumber + " fehlen!");
              IncompleteDAT(resDataArr, "Ankunftsdatum und/oder Übernachtungen", directory);
            }
            else if (resDataArr[31].Equals("") && resDataArr[33].Equals(""))
            {
              IfcLog.WriteLog(IfcSettings.logFile, "Name des Bestellers für die Reservierung: " + bookingNumber + " fehlt!");
              IncompleteDAT(resDataArr, "Name des Bestellers", directory);
            }
            else
            {
              // The log text names the kind of record by which file exists, using the same lookup
              // order as above.
              if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + bookingNumber + ".RIN"))
                IfcLog.WriteLog(IfcSettings.logFile, "Der Eingang der Reservierung: " + bookingNumber + " wurde erfolgreich bestätigt.");
              else if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Cancelled\" + bookingNumber + ".CAN"))
                IfcLog.WriteLog(IfcSettings.logFile, "Der Eingang der Stornierung: " + bookingNumber + " wurde erfolgreich bestätigt.");
              else if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Modified\" + bookingNumber + ".MOD"))
                IfcLog.WriteLog(IfcSettings.logFile, "Der Eingang der Modifizierung: " + bookingNumber + " wurde erfolgreich bestätigt.");
              else if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\NoShow\" + bookingNumber + ".NOS"))
                IfcLog.WriteLog(IfcSettings.logFile, "Der Eingang des No Shows: " + bookingNumber + " wurde erfolgreich bestätigt.");
              // Only records that pass every check are added to the returned list.
              bookingNumberCheckBack[bookingNumberPos] = bookingNumber;
              bookingNumberPos++;
              if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + bookingNumber + ".RIN"))
              {
                // Copy with overwrite followed by delete acts as a rename that replaces an earlier
                // file with the same target name.
                File.Copy(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + bookingNumber + ".RIN", IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + bookingNumber + ".DAT", true);
                File.Delete(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + bookingNumber + ".RIN");
              }
              else if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Cancelled\" + bookingNumber + ".CAN"))
              {
                File.Copy(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Cancelled\" + bookingNumber + ".CAN", IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Cancelled\" + bookingNumber + ".CANC", true);
                File.Delete(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Cancelled\" + bookingNumber + ".CAN");
              }
              else if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Modified\" + bookingNumber + ".MOD"))
              {
                File.Copy(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Modified\" + bookingNumber + ".MOD", IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Modified\" + bookingNumber + ".MODC", true);
                File.Delete(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\Modified\" + bookingNumber + ".MOD");
              }
              else if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\NoShow\" + bookingNumber + ".NOS"))
              {
                File.Copy(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\NoShow\" + bookingNumber + ".NOS", IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\NoShow\" + bookingNumber + ".NOSC", true);
                File.Delete(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\NoShow\" + bookingNumber + ".NOS");
              }
            }
          }
          else
            IfcLog.WriteLog(IfcSettings.logFile, "Bei der Bearbeitung/Bestätigung der Reservierungen ist ein Problem aufgetreten. Die Größe der CSV-Dat-Datei ist falsch!");
        }
      }
      return bookingNumberCheckBack;
    }
    /// <summary>
    /// Handles a record missing a required item named by gap: a new reservation is moved out of the
    /// import folder, and a message is shown either way.
    /// </summary>
    private static void IncompleteDAT(string[] resArray, string gap, string directory)
    {
      // Only .RIN files are moved, into IncomplRes as .ERR; incomplete cancellations or
      // modifications stay where they are.
      if (File.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + resArray[70] + ".RIN"))
      {
        if (!System.IO.Directory.Exists(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\IncomplRes\"))
          System.IO.Directory.CreateDirectory(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\IncomplRes\");
        // The booking number is taken from slot 70 of the record rather than from the path.
        File.Copy(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + resArray[70] + ".RIN", IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + directory + @"\IncomplRes\" + resArray[70] + ".ERR", true);
        File.Delete(IfcDBF.DLPath(IfcSettings.localPath) + @"\IFC\internet\" + resArray[70] + ".RIN");
      }
      // The message lists booking number, source context (slot 42), company, booker name and
      // arrival, followed by the missing item.
      File.WriteAllText(IfcSettings.ifcPath + "Message.txt", "ACHTUNG! Folgende Reservierung ist nicht vollständig: " + Environment.NewLine + "Buchungsnummer: " + resArray[70] + " " + resArray[42] + Environment.NewLine + "Firma: " + resArray[31] + Environment.NewLine + "Name: " + resArray[72] + " " + resArray[33] + Environment.NewLine + "Ankunft: " + resArray[29] + Environment.NewLine + Environment.NewLine + gap + " nicht forhanden!" + Environment.NewLine + Environment.NewLine + "Bitte überprüfen sie ihre Emails.");

      if (File.Exists(IfcSettings.ifcPath + "IfcMessage.exe"))
      {
        System.Diagnostics.Process messageProcess = new System.Diagnostics.Process();
        messageProcess.StartInfo.FileName = IfcSettings.ifcPath + "IfcMessage.exe";
        messageProcess.Start();
        // Same two-second pause after starting the message program as in ParseReservations, before
        // Message.txt can be rewritten or deleted.
        Thread.Sleep(2000);
      }
    }
  }
}
