/*
 * Runs the downloader end to end inside a Sandbox. Each test serves paint files with Put, writes a
 * session with Join, starts the program, then waits on window properties, output lines and files
 * in the paint folder before asserting. Downloads and texture reloads run asynchronously, so each
 * check comes only after a wait such as the status reading "All files up to date"; asserting
 * earlier could race. Several tests then delete the session file to make the program leave, and
 * check what is cleaned up or kept. Every test disposes its own Sandbox, so tests share no state.
 */
using System.IO;
using System.Linq;
using Xunit;
using static DownloaderTests.Sandbox;

namespace DownloaderTests
{
    public class SessionTests
    {
        [Fact]
        public void JoiningPlacesEachCarsPaintsReloadsItAndLeavingCleansUp()
        {
            using (Sandbox box = new Sandbox())
            {
                // Each served file gets its own size and second argument, so the byte comparisons
                // below show which served file reached which destination.
                box.Put("paints/123/mx5/car.tga", Bytes(3000, 1));
                box.Put("paints/123/mx5/car_num.tga", Bytes(100, 2));
                box.Put("paints/123/mx5/car_decal.tga", Bytes(200, 3));
                box.Put("paints/123/mx5/car_spec.mip", Bytes(300, 4));
                // Helmet and suit are served from the user's folder rather than the car folder,
                // and they land in the paint root rather than in mx5.
                box.Put("paints/123/helmet.tga", Bytes(400, 5));
                box.Put("paints/123/suit.tga", Bytes(500, 6));
                // User 789 is not in the first session; this file is used only after the rejoin
                // below.
                box.Put("paints/456/mx5/car.tga", Bytes(600, 7));
                box.Put("paints/789/mx5/car.tga", Bytes(700, 8));
                // The first argument is the user's own ID, so car 0 is the user's own car and car
                // 1 belongs to another driver.
                box.Join(123, "", Car(0, 123, "Jane Doe", "mx5"), Car(1, 456, "Bob Roe", "mx5"));
                box.Start();
                // The last argument allows a longer wait, because the whole download pass must
                // finish first.
                box.WaitGet("lblStatus.Text", "All files up to date", 60);
                Assert.Equal("True", box.Get("btnRefresh.Visible"));
                // The list line is matched as exact text, so any change to its format breaks this
                // check.
                box.WaitOutput("list=123=mx5=0=7=,456=mx5=0=8=,");
                string mx5 = Path.Combine(box.Paint, "mx5");
                // Placed names insert the user ID before the extension, for example car.tga
                // becomes car_123.tga and car_spec.mip becomes car_spec_123.mip.
                Assert.Equal(Bytes(3000, 1), File.ReadAllBytes(Path.Combine(mx5, "car_123.tga")));
                Assert.Equal(Bytes(200, 3), File.ReadAllBytes(Path.Combine(mx5, "car_decal_123.tga")));
                Assert.Equal(Bytes(300, 4), File.ReadAllBytes(Path.Combine(mx5, "car_spec_123.mip")));
                Assert.Equal(Bytes(400, 5), File.ReadAllBytes(Path.Combine(box.Paint, "helmet_123.tga")));
                Assert.Equal(Bytes(500, 6), File.ReadAllBytes(Path.Combine(box.Paint, "suit_123.tga")));
                Assert.Equal(Bytes(600, 7), File.ReadAllBytes(Path.Combine(mx5, "car_456.tga")));
                // The number texture is served but is not placed with default settings;
                // ChangingLoadNumTexturesFetchesAgainWithNumbers covers the case where it is.
                Assert.False(File.Exists(Path.Combine(mx5, "car_num_123.tga")));
                // The joined session's user ID is written into config.xml.
                Assert.Contains("<configvalue>123</configvalue>", File.ReadAllText(Path.Combine(box.AppData, "config.xml")));
                // Each car gets its own reload broadcast, and the last number matches the Car
                // indices 0 and 1.
                WaitFor(() => box.Broadcasts().Contains("ReloadTextures 1 0") && box.Broadcasts().Contains("ReloadTextures 1 1"), "reloads");

                // 456's file is deleted before the rejoin; the assertion below shows that a driver
                // already handled is not fetched again.
                File.Delete(Path.Combine(mx5, "car_456.tga"));
                box.Join(123, "", Car(0, 123, "Jane Doe", "mx5"), Car(1, 456, "Bob Roe", "mx5"), Car(2, 789, "Al Poe", "mx5"));
                WaitFor(() => box.Broadcasts().Contains("ReloadTextures 1 2"), "reload of the new car");
                Assert.Equal(Bytes(700, 8), File.ReadAllBytes(Path.Combine(mx5, "car_789.tga")));
                Assert.False(File.Exists(Path.Combine(mx5, "car_456.tga")));
                // Five files placed for 123 (car, decal, spec, helmet, suit) plus one each for 456
                // and 789 make 7; the number texture is not counted.
                Assert.Equal("7", box.Get("schemes.Count"));

                // Deleting the session file is how the test makes the program leave the session.
                File.Delete(box.Session);
                box.WaitGet("lblStatus.Text", "Searching for cars on track");
                box.WaitOutput("Left session.");
                // With default settings, leaving removes every placed paint file, including those
                // in subfolders.
                Assert.Empty(Directory.GetFiles(box.Paint, "*", SearchOption.AllDirectories));
                Assert.Equal("0", box.Get("drivers.Count"));
                Assert.Equal("0", box.Get("schemes.Count"));
                // The log on disk still holds the join after the window's lists were cleared.
                Assert.Contains("Joined session", File.ReadAllText(Path.Combine(box.AppData, "output.txt")));
            }
        }

        [Fact]
        public void TeamRacingAndACustomPaintExtensionNameTheFiles()
        {
            using (Sandbox box = new Sandbox())
            {
                box.Put("paints/123/mx5/car_2.tga", Bytes(100, 1));
                box.Put("paints/123/mx5/car_spec_2.mip", Bytes(100, 2));
                box.Put("paints/123/suit.tga", Bytes(100, 3));
                box.Put("paints/123/helmet.tga", Bytes(100, 4));
                // "TeamRacing: 1" in the session text turns on team naming for the car with team
                // 55 and extension "2".
                box.Join(123, " TeamRacing: 1\n", Car(0, 123, "Jane Doe", "mx5", team: 55, ext: "2"));
                box.Start();
                box.WaitGet("lblStatus.Text", "All files up to date", 60);
                // Car files take the team ID in place of the user ID, with the extension suffix
                // added: car_team_55_2.tga.
                Assert.Equal(Bytes(100, 1), File.ReadAllBytes(Path.Combine(box.Paint, "mx5", "car_team_55_2.tga")));
                Assert.Equal(Bytes(100, 2), File.ReadAllBytes(Path.Combine(box.Paint, "mx5", "car_spec_team_55_2.mip")));
                // The suit follows the team, while the helmet below keeps the user ID and takes no
                // extension suffix.
                Assert.Equal(Bytes(100, 3), File.ReadAllBytes(Path.Combine(box.Paint, "suit_team_55.tga")));
                Assert.Equal(Bytes(100, 4), File.ReadAllBytes(Path.Combine(box.Paint, "helmet_123.tga")));
            }
        }

        [Fact]
        public void WithoutOwnPaintsTheUserIsNotListedAndPreDeleteClearsOthersFiles()
        {
            using (Sandbox box = new Sandbox())
            {
                // Own downloads and website sync are both off, so the user's own car should be
                // neither fetched nor listed.
                box.Config("Download my schemes=False", "User ID=123", "Keep my paints synced from website=False");
                box.Put("paints/123/mx5/car.tga", Bytes(100, 1));
                box.Put("paints/456/mx5/car_decal.tga", Bytes(100, 2));
                // An older copy of 456's car already sits in the paint folder; deleting before
                // downloading must remove it even though no car.tga is served for 456.
                string old = box.Put("/home/iRacing/paint/mx5/car_456.tga", Bytes(10, 3));
                box.Join(123, "", Car(0, 123, "Jane Doe", "mx5"), Car(1, 456, "Bob Roe", "mx5"));
                box.Start();
                box.WaitGet("lblStatus.Text", "All files up to date", 60);
                // Only 456 appears in the list line, which ends in "&" with no entry for user 123.
                box.WaitOutput("list=456=mx5=0=8=,&");
                Assert.False(File.Exists(old));
                Assert.False(File.Exists(Path.Combine(box.Paint, "mx5", "car_123.tga")));
                Assert.True(File.Exists(Path.Combine(box.Paint, "mx5", "car_decal_456.tga")));
            }
        }

        [Fact]
        public void WithCleanUpOffExistingAndDownloadedFilesStay()
        {
            using (Sandbox box = new Sandbox())
            {
                // Both delete options are off, so neither downloading nor leaving should remove
                // files.
                box.Config("Delete schemes once session ends=False", "Delete schemes before downloading=False", "User ID=0", "Keep my paints synced from website=False");
                box.Put("paints/456/mx5/car.tga", Bytes(100, 1));
                string old = box.Put("/home/iRacing/paint/mx5/car_decal_456.tga", Bytes(10, 3));
                box.Join(123, "", Car(1, 456, "Bob Roe", "mx5"));
                box.Start();
                box.WaitGet("lblStatus.Text", "All files up to date", 60);
                File.Delete(box.Session);
                box.WaitOutput("Left session.");
                // The file already present survives both the download pass and leaving the
                // session.
                Assert.True(File.Exists(old));
                Assert.True(File.Exists(Path.Combine(box.Paint, "mx5", "car_456.tga")));
            }
        }

        [Fact]
        public void ChangingLoadNumTexturesFetchesAgainWithNumbers()
        {
            using (Sandbox box = new Sandbox())
            {
                // Number textures are off for the first pass.
                box.Put("/LoadNumTextures.txt", "false");
                box.Put("paints/123/mx5/car.tga", Bytes(100, 1));
                box.Put("paints/123/mx5/car_num.tga", Bytes(100, 2));
                box.Join(123, "", Car(0, 123, "Jane Doe", "mx5"));
                box.Start();
                box.WaitGet("lblStatus.Text", "All files up to date", 60);
                Assert.False(File.Exists(Path.Combine(box.Paint, "mx5", "car_num_123.tga")));
                // After switching the setting on, the rejoin below makes the program fetch again,
                // and the number texture appears only then.
                box.Put("/LoadNumTextures.txt", "true");
                box.Join(123, " TeamRacing: 0\n", Car(0, 123, "Jane Doe", "mx5"));
                WaitFor(() => File.Exists(Path.Combine(box.Paint, "mx5", "car_num_123.tga")), "the number texture");
                box.WaitOutput("numbers=True");
            }
        }

        [Fact]
        public void ReDownloadPaintsFetchesEverythingAgain()
        {
            using (Sandbox box = new Sandbox())
            {
                box.Put("paints/123/mx5/car.tga", Bytes(100, 1));
                box.Join(123, "", Car(0, 123, "Jane Doe", "mx5"));
                box.Start();
                string car = Path.Combine(box.Paint, "mx5", "car_123.tga");
                // The test waits for the file itself rather than the status, then removes it so
                // that only the refresh can bring it back.
                WaitFor(() => File.Exists(car), "the paint");
                File.Delete(car);
                box.Do("click btnRefresh");
                WaitFor(() => File.Exists(car), "the paint again");
            }
        }

        [Fact]
        public void StartUpSweepKeepsOnlyTheSyncedUsersFiles()
        {
            using (Sandbox box = new Sandbox())
            {
                // The sweep keeps any path holding the user ID, the temporary folder's name included,
                // so the ID is one that this name is most unlikely to hold.
                box.Config("Keep my paints synced from website=True", "User ID=7654321");
                // A car for another user must be swept away at start-up, while the synced user's
                // own car stays.
                string other = box.Put("/home/iRacing/paint/mx5/car_999.tga", "x");
                string own = box.Put("/home/iRacing/paint/mx5/car_7654321.tga", "x");
                box.Start();
                WaitFor(() => !File.Exists(other), "the sweep");
                Assert.True(File.Exists(own));
            }
        }

        [Fact]
        public void BadElementsAreSkippedAndAFailedDownloadDoesNotStopTheOthers()
        {
            using (Sandbox box = new Sandbox())
            {
                box.Put("paints/456/mx5/car_decal.tga", Bytes(100, 1));
                // Template for one reply element; the slots are type, user ID, car ID, directory
                // and the file path on the local file server.
                string element = "<Car><type>{0}</type><userid>{1}</userid><teamid>0</teamid><ext></ext><carid>{2}</carid><directory>{3}</directory><filesize>100</filesize><file>http://localhost:8034/file/{4}</file></Car>";
                // The four elements are a directory that climbs out of the paint folder, a user ID
                // containing a slash, a file the server lacks, and one valid decal.
                string reply = "<Response>" + string.Format(element, "car", "456", "1", "..\\..\\outside", "paints/456/mx5/car_decal.tga")
                    + string.Format(element, "car", "4/5", "2", "mx5", "paints/456/mx5/car_decal.tga")
                    + string.Format(element, "car", "456", "3", "mx5", "missing.tga")
                    + string.Format(element, "car_decal", "456", "4", "mx5", "paints/456/mx5/car_decal.tga") + "</Response>";
                // The fixed reply is served on 8036, and the fetchUrl flag below points the
                // program at it.
                using (Answer(8036, reply))
                {
                    box.Flag("fetchUrl", "http://localhost:8036/fetch.php");
                    box.Join(123, "", Car(1, 456, "Bob Roe", "mx5"));
                    box.Start();
                    box.WaitGet("lblStatus.Text", "All files up to date", 60);
                    box.WaitOutput("Skipping paint with invalid location.");
                    box.WaitOutput("FAILED: http://localhost:8034/file/missing.tga");
                    Assert.Equal(Bytes(100, 1), File.ReadAllBytes(Path.Combine(box.Paint, "mx5", "car_decal_456.tga")));
                    // A single .tga under home shows that the bad directory and the bad user ID
                    // wrote nothing, and that the failed download left no partial file.
                    Assert.Single(Directory.GetFiles(box.Home, "*.tga", SearchOption.AllDirectories));
                }
            }
        }

        [Fact]
        public void AFailedFetchRemovesThatPassesDriversAndAFailedSyncHoldsUpNoSession()
        {
            using (Sandbox box = new Sandbox())
            {
                // Both URLs point at a port used here as having no listener, so the user sync and
                // the paint fetch both fail.
                box.Flag("fetchUrl", "http://localhost:8037/fetch.php");
                box.Flag("fetchUserUrl", "http://localhost:8037/fetch_user.php");
                box.Start();
                box.WaitListening();
                // The user sync is started first; the join after it must still be handled, which
                // shows a failed sync does not hold the session up.
                Call("?cmd=updateuserfiles");
                box.Join(123, "", Car(1, 456, "Bob Roe", "mx5"));
                // When the fetch fails, the drivers it covered are removed, leaving the list
                // empty.
                box.WaitOutput("Removing driver Bob Roe", 60);
                Assert.Contains("Server timeout...", box.Get("tbOutput.Text"));
                Assert.Equal("0", box.Get("drivers.Count"));
            }
        }

        [Fact]
        public void LeavingWhileAPaintDownloadsLetsTheNextSessionStart()
        {
            // The car file's answer takes long (the 30000 argument), so the session is left while
            // that download is still running.
            using (Sandbox box = new Sandbox())
            using (Answer(8036, "<Response><Car><type>car</type><userid>456</userid><teamid>0</teamid><ext></ext><carid>1</carid><directory>mx5</directory><filesize>100</filesize><file>http://localhost:8038/car.tga</file></Car></Response>"))
            using (Answer(8038, "x", 30000))
            {
                box.Flag("fetchUrl", "http://localhost:8036/fetch.php");
                box.Join(123, "", Car(1, 456, "Bob Roe", "mx5"));
                box.Start();
                box.WaitOutput("list=456=mx5", 60);
                File.Delete(box.Session);
                box.WaitOutput("Left session.");
                // The next join must be taken up within the limit even though the earlier download
                // never finished.
                box.Join(123, "", Car(1, 456, "Bob Roe", "mx5"));
                box.WaitGet("drivers.Count", "1", 20);
            }
        }
    }
}
