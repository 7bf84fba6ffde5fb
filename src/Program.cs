/*
 * Starts the Windows Forms interface only after a series of startup checks pass. It checks for the
 * settings file, the icon file and CONFIG.FPW in turn, then loads the settings. It then compares
 * the license name returned by IfcDBF with the fixed license string. Any failed check shows a
 * German error box and ends the process before the form opens.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Ifc;

namespace IfcWin
{
    class Program
    {
        public static string ifcName = "Hotel-Spider - Interface";
        public static string dataRequest = "Reservierungen";
        public static string license = "Musterpension Beispiel";

        [STAThread]
        static void Main()
        {
            if (File.Exists(IfcSettings.settingsFile) == false)
            {
                MessageBox.Show("Die " + ifcName + " - Konfigurationsdatei fehlt. Bitte wenden sie sich an den Support.", "Fehlermeldung!");
                CloseApplication();
            }
            else if (File.Exists(IfcSettings.iconFile) == false)
            {
                MessageBox.Show("Die " + ifcName + " - Icon-Datei fehlt. Bitte wenden sie sich an den Support.", "Fehlermeldung!");
                CloseApplication();
            }
            else if (File.Exists(IfcSettings.localPath + @"CONFIG.FPW") == false)
            {
                MessageBox.Show(IfcSettings.localPath + @"CONFIG.FPW" + " fehlt. Bitte wenden sie sich an den Support.", "Fehlermeldung!");
                CloseApplication();
            }
            else
            {
                IfcSettings.setConfiguration(IfcSettings.settingsFile);
                // Calling Equals on the non-null constant means a null result from CheckLicense
                // counts as unlicensed rather than throwing.
                if (license.Equals(IfcDBF.CheckLicense(IfcDBF.DBFPath(IfcSettings.localPath), IfcSettings.logFile)))
                {
                    StartApplication();
                }
                else
                {
                    MessageBox.Show("Diese Version von " + ifcName + " ist nicht lizensiert! Bitte melden Sie sich beim Support.", "Fehlermeldung!");
                    CloseApplication();
                }
            }

            // This line is reached only when every check passed, because each failure path ends
            // the process first.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new IfcForm());
        }

        public static void CloseApplication()
        {
            // Inside Main no message loop runs yet, so Environment.Exit(1) ends the process at
            // once with exit code 1. Once the form is running, Application.Exit lets the loop
            // close instead.
            if (Application.MessageLoop == true)
            {
                Application.Exit();
            }
            else
            {
                System.Environment.Exit(1);
            }
        }

        private static void StartApplication()
        {
            IfcLog.WriteLog(IfcSettings.logFile, ifcName + " wurde gestartet.");
            IfcLog.CheckLogFile(IfcSettings.logFileName);
        }

        public static void IntervalAction() {
            LocalLibrary.RequestData();
        }

    }
}
