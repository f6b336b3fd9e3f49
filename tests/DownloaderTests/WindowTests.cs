/*
 * Checks the window and its start-up paths: version, maintenance and update checks,
 * single-instance handling, data folder and config.xml handling, option saving, the debug and min
 * arguments, tray actions and crash logging. Each test starts the program in its own Sandbox and
 * drives the window through Do, Get and WaitGet, reading control properties as strings.
 * ExpectDialog is shared by the dialog tests: it starts the program, waits until a dialog with the
 * given caption is listed, checks its text and that the options stayed hidden, then dismisses it.
 * Tests that expect the program to end then call WaitExit.
 */
using System.IO;
using System.Linq;
using Xunit;
using static DownloaderTests.Sandbox;

namespace DownloaderTests
{
    public class WindowTests
    {
        private static void ExpectDialog(Sandbox box, string caption, string text)
        {
            box.Start();
            // The caption is matched with its colon, so a caption word that appears only in the
            // text does not count.
            WaitFor(() => box.Do("dialogs").Contains(caption + ":"), "the dialog " + caption);
            Assert.Contains(text, box.Do("dialogs"));
            Assert.Equal("False", box.Get("panelOptions.Visible"));
            box.Do("dismiss");
        }

        [Fact]
        public void ANewerManualVersionAsksForTheUpdateAndEnds()
        {
            using (Sandbox box = new Sandbox())
            {
                // The version reply requires an update, so after the dialog is dismissed the
                // program must exit.
                box.Version(2151, "yes", "");
                ExpectDialog(box, "Update Required", "There is a new version");
                box.WaitExit();
            }
        }

        [Fact]
        public void AnUnreachableVersionCheckEnds()
        {
            using (Sandbox box = new Sandbox())
            {
                // Nothing answers on this port, so the version check fails.
                box.Flag("versionUrl", "http://localhost:8037/version.xml");
                ExpectDialog(box, "Unable to verify version!", "There was an error trying to verify the version of this software.");
            }
        }

        [Fact]
        public void MaintenanceStopsTheProgram()
        {
            using (Sandbox box = new Sandbox())
            {
                box.Flag("downloaderDisabled", "true");
                ExpectDialog(box, "Maintenance", "BrideNix Downloader is down for maintenance");
                box.WaitExit();
            }
        }

        [Fact]
        public void AFileOfAnotherVersionStartsTheUpdaterAndEnds()
        {
            using (Sandbox box = new Sandbox())
            {
                // Bin holds the built program; the updater's log appearing shows the updater was
                // launched.
                string log = Path.Combine(Bin, "TP Updater.log");
                // A log left from an earlier run is removed so it cannot satisfy the wait.
                File.Delete(log);
                // The listed file's version differs from the program's own file, which starts the
                // updater without a dialog.
                box.Version(2150, "no", "<File><dest>BrideNix.exe</dest><version>0.0.0.1</version></File>");
                box.Start();
                box.WaitExit();
                WaitFor(() => File.Exists(log), "the updater");
            }
        }

        [Fact]
        public void StartingAgainEndsTheCopyAlreadyRunning()
        {
            using (Sandbox box = new Sandbox())
            {
                // Windows names the process after BrideNix.exe; here a copy of the runtime carries the name.
                string runtime = Path.Combine(box.Root, "BrideNix");
                // The copy of the runtime gives the first process the program's name, so the
                // second start can find it.
                File.Copy("/usr/bin/mono-sgen", runtime);
                System.Diagnostics.Process first = box.Launch(runtime, Path.Combine(Bin, "BrideNix.exe"));
                try
                {
                    // The first copy must be up before the second one starts, or there would be
                    // nothing to end.
                    box.WaitListening();
                    box.Start();
                    // The second start has to end the first within 30 seconds.
                    Assert.True(first.WaitForExit(30000));
                }
                finally
                {
                    // Killed in finally so the first copy never outlives the test.
                    if (!first.HasExited)
                    {
                        first.Kill();
                    }
                }
            }
        }

        [Fact]
        public void DatadirTxtMovesThePaintAndRosterFolders()
        {
            using (Sandbox box = new Sandbox())
            {
                // datadir.txt names the folder under home that the paint and roster folders move
                // into.
                box.Put("/datadir.txt", "Sim2\n");
                Directory.CreateDirectory(Path.Combine(box.Home, "Sim2"));
                box.Start();
                WaitFor(() => Directory.Exists(Path.Combine(box.Home, "Sim2", "paint")) && Directory.Exists(Path.Combine(box.Home, "Sim2", "airosters")), "the folders");
                // The default folder is never created once datadir.txt redirects it.
                Assert.False(Directory.Exists(Path.Combine(box.Home, "iRacing")));
            }
        }

        [Fact]
        public void ConfigXmlIsCreatedReadAndCompleted()
        {
            using (Sandbox box = new Sandbox())
            {
                string config = Path.Combine(box.AppData, "config.xml");
                box.Start();
                // The test waits for the closing tag so that a partly written file is not read.
                WaitFor(() => File.Exists(config) && File.ReadAllText(config).Contains("</Settings>"), "config.xml");
                // Carriage returns are stripped so the check does not depend on line endings; a
                // new config has sync off.
                Assert.Contains("<configname>Keep my paints synced from website</configname>\n    <configvalue>false</configvalue>", File.ReadAllText(config).Replace("\r", ""));
                // The program is stopped before its config is edited, then started again to read
                // it.
                box.Stop();

                box.Config("Auto refresh textures=False", "Delete schemes before downloading=False", "Show Activity=False");
                box.Start();
                box.WaitGet("panelOptions.Visible", "True");
                Assert.Equal("False", box.Get("cbAutoRefresh.Checked"));
                Assert.Equal("False", box.Get("cbPreDelete.Checked"));
                // Auto delete was not in the edited entries and reads as checked.
                Assert.Equal("True", box.Get("cbAutoDelete.Checked"));
                string text = File.ReadAllText(config);
                // Entries missing from the edited file are added back on start.
                Assert.Contains("<configname>User ID</configname>", text);
                Assert.Contains("<configname>Keep my paints synced from website</configname>", text);
            }
        }

        [Fact]
        public void OptionsAreSavedAndTheWindowFollowsThem()
        {
            using (Sandbox box = new Sandbox())
            {
                Directory.CreateDirectory(Path.Combine(box.Home, "Desktop"));
                box.Start();
                box.WaitGet("panelOptions.Visible", "True");
                int height = int.Parse(box.Get("Height"));
                box.Do("set cbAutoStart.Checked True");
                box.Do("set cbAutoRefresh.Checked False");
                Assert.Equal("True", box.Get("btnSave.Visible"));
                // Unsaved changes show the save button and make the window 40 taller; saving
                // reverses both.
                Assert.Equal(height + 40, int.Parse(box.Get("Height")));
                box.Do("click btnSave");
                Assert.Equal("False", box.Get("btnSave.Visible"));
                Assert.Equal(height, int.Parse(box.Get("Height")));
                Assert.Contains("<configname>Auto refresh textures</configname>\n    <configvalue>False</configvalue>", File.ReadAllText(Path.Combine(box.AppData, "config.xml")).Replace("\r", ""));
                string run = Path.Combine(box.RunKey, "values.xml");
                // Saving with auto start on writes a Run value whose path ends with the running
                // executable and the min argument.
                WaitFor(() => File.Exists(run) && File.ReadAllText(run).Contains("DownloaderTests.exe min</value>"), "the Run key value");
                box.Do("set cbAutoStart.Checked False");
                box.Do("click btnSave");
                WaitFor(() => !File.ReadAllText(run).Contains("BrideNix"), "the Run key value removed");

                box.Do("click lblAdvanced");
                Assert.Equal("True", box.Get("gbAdvanced.Visible"));
                // Opening the advanced group makes the window 95 taller, and lblDown closes it
                // again.
                Assert.Equal(height + 95, int.Parse(box.Get("Height")));
                box.Do("click lblDown");
                Assert.Equal("False", box.Get("gbAdvanced.Visible"));
                Assert.Equal(height, int.Parse(box.Get("Height")));

                int width = int.Parse(box.Get("Width"));
                box.Do("set cbOutput.Checked True");
                Assert.Equal("True", box.Get("tbOutput.Visible"));
                // Showing the output box widens the window, and hiding it restores the earlier
                // width.
                Assert.True(int.Parse(box.Get("Width")) > width);
                box.Do("click btn_save_output");
                string saved = Path.Combine(box.Home, "Desktop", "TP Output.txt");
                Assert.Contains("Checking for new version", File.ReadAllText(saved));
                // explorer.log appears once the saved output is revealed in the folder.
                WaitFor(() => File.Exists(Path.Combine(box.Root, "explorer.log")), "explorer");
                // Mono's shell parsing drops the "\\" from the argument before the stand-in sees it.
                Assert.Matches("^/select," + box.Home + "/Desktop.?TP Output.txt$", File.ReadAllText(Path.Combine(box.Root, "explorer.log")).Trim());
                box.Do("set cbOutput.Checked False");
                Assert.Equal("False", box.Get("tbOutput.Visible"));
                Assert.Equal(width, int.Parse(box.Get("Width")));
            }
        }

        [Fact]
        public void DebugShowsTheLiveListsAndMinHidesTheWindow()
        {
            using (Sandbox box = new Sandbox())
            {
                box.Join(123, "", Car(0, 123, "Jane Doe", "mx5"), Car(1, 456, "Bob Roe", "mx5"));
                // The debug argument shows the driver and scheme grids alongside the window.
                box.Start("debug");
                box.WaitGet("lblStatus.Text", "iRacing running", 60);
                WaitFor(() => int.Parse(box.Get("drivers.Count")) >= 2, "the drivers");
                Assert.Equal("True", box.Get("driversGrid.Visible"));
                Assert.Equal("True", box.Get("schemesGrid.Visible"));
                // Each grid is bound to the live list, so the counts match.
                Assert.Equal(box.Get("drivers.Count"), box.Get("driversGrid.DataSource.Count"));
                Assert.Equal(box.Get("schemes.Count"), box.Get("schemesGrid.DataSource.Count"));
                box.Stop();

                // The test waits for the user IP output before checking that min left the window
                // hidden.
                box.Start("min");
                box.WaitOutput("User IP");
                box.WaitGet("Visible", "False");
            }
        }

        [Fact]
        public void TheTrayHidesShowsAndExits()
        {
            using (Sandbox box = new Sandbox())
            {
                box.Start();
                box.WaitGet("panelOptions.Visible", "True");
                box.WaitListening();
                // Close hides the window to the tray rather than ending the program; each tray
                // action below shows it again.
                box.Do("call Close");
                Assert.Equal("False", box.Get("Visible"));
                box.Do("call notifyIcon1_BalloonTipClicked");
                Assert.Equal("True", box.Get("Visible"));
                box.Do("call Close");
                box.Do("call notifyIcon1_MouseClick");
                Assert.Equal("True", box.Get("Visible"));
                box.Do("call Close");
                box.Do("click preferencesToolStripMenuItem");
                Assert.Equal("True", box.Get("Visible"));

                // A leftover paint is placed just before exiting to show that the tray exit cleans
                // the paint folder.
                string leftover = box.Put("/home/iRacing/paint/mx5/car_5.tga", "x");
                box.Do("click exitToolStripMenuItem");
                box.WaitExit();
                Assert.False(File.Exists(leftover));
            }
        }

        [Fact]
        public void AnUnhandledExceptionIsWrittenToErrorTxt()
        {
            using (Sandbox box = new Sandbox())
            {
                box.Start();
                box.WaitListening();
                // The forced exception must end the program and be written to error.txt.
                box.Do("throw x");
                box.WaitExit();
                Assert.Contains("ArgumentOutOfRangeException", File.ReadAllText(Path.Combine(box.AppData, "error.txt")));
            }
        }
    }
}
