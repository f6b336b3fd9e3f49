/*
 * Tests AI roster collections: every collection the service lists is mirrored into an airosters
 * folder named after it and marked with a bridenix.txt holding its ID, while marked folders the
 * service no longer lists are removed and unmarked ones are kept. The second test joins a session
 * hosted on a collection and checks that its roster is fetched again and that the AI cars' paints
 * are placed in both the paint folder and the roster folder, then removed when the session ends.
 */
using System.IO;
using System.Linq;
using Xunit;
using static DownloaderTests.Sandbox;

namespace DownloaderTests
{
    public class RosterTests
    {
        [Fact]
        public void CollectionsFollowTheServiceAtStartOnRequestAndOnIniChanges()
        {
            using (Sandbox box = new Sandbox())
            {
                box.Put("collections/77/name.txt", "Coll A");
                box.Put("collections/77/roster.json", "{\"a\":1}");
                box.Put("collections/78/name.txt", "Coll B");
                box.Put("collections/78/roster.json", "{}");
                // A collection name that climbs out of airosters must be skipped, with a message,
                // rather than create a folder elsewhere.
                box.Put("collections/79/name.txt", "../evil");
                box.Put("collections/79/roster.json", "{}");
                // Old carries the marker but the service has no collection 5, so it must go; Mine
                // has no marker, so it must stay.
                string old = Path.GetDirectoryName(box.Put("/home/iRacing/airosters/Old/bridenix.txt", "5"));
                string mine = Path.GetDirectoryName(box.Put("/home/iRacing/airosters/Mine/roster.json", "{}"));
                string a = Path.Combine(box.Rosters, "Coll A"), b = Path.Combine(box.Rosters, "Coll B");
                box.Start();
                // Coll B appearing and Old vanishing together show that one full pass has run.
                WaitFor(() => File.Exists(Path.Combine(b, "bridenix.txt")) && !Directory.Exists(old), "the collections");
                Assert.Equal("{\"a\":1}", File.ReadAllText(Path.Combine(a, "roster.json")));
                Assert.Equal("77", File.ReadAllText(Path.Combine(a, "bridenix.txt")));
                Assert.True(Directory.Exists(mine));
                Assert.False(Directory.Exists(Path.Combine(box.Home, "iRacing", "evil")));
                box.WaitOutput("Skipping collection with invalid name ../evil");

                box.WaitListening();
                // The assertions follow the Call at once, so the sync must be finished before the
                // listener replies.
                Directory.Delete(Path.Combine(box.Data, "collections", "78"), true);
                Call("?cmd=updatecollections");
                Assert.False(Directory.Exists(b));
                Assert.True(Directory.Exists(a));

                // With no collections folder the service answers an empty list, and Coll A must
                // survive it.
                Directory.Delete(Path.Combine(box.Data, "collections"), true);
                Call("?cmd=updatecollections");
                Assert.True(Directory.Exists(a));

                box.Put("collections/80/name.txt", "Coll C");
                box.Put("collections/80/roster.json", "{}");
                // Only an .ini change under iRacing happens here, so Coll C appearing shows that
                // such a change starts a sync.
                File.WriteAllText(Path.Combine(box.Home, "iRacing", "app.ini"), "[Graphics]");
                WaitFor(() => Directory.Exists(Path.Combine(box.Rosters, "Coll C")), "the sync after an .ini change");
            }
        }

        [Fact]
        public void ASessionsHostedCollectionAndItsAiPaintsArePlacedAndCleanedUp()
        {
            using (Sandbox box = new Sandbox())
            {
                box.Put("collections/77/name.txt", "Club Roster - 77");
                box.Put("collections/77/roster.json", "old");
                box.Put("collections/77/cars/900/name.txt", "AI Bob");
                // AI car 900 has a base paint and spec map; car 901 has a base paint plus an X
                // variant with its own spec map.
                box.Put("collections/77/cars/900/mx5/car.tga", Bytes(100, 1));
                box.Put("collections/77/cars/900/mx5/car_spec.mip", Bytes(50, 2));
                box.Put("collections/77/cars/901/name.txt", "AI Sue");
                box.Put("collections/77/cars/901/mx5/car.tga", Bytes(100, 3));
                box.Put("collections/77/cars/901/mx5/car_X.tga", Bytes(100, 4));
                box.Put("collections/77/cars/901/mx5/car_spec_X.mip", Bytes(50, 5));
                string roster = Path.Combine(box.Rosters, "Club Roster - 77");
                box.Start();
                WaitFor(() => File.Exists(Path.Combine(roster, "roster.json")), "the collections");
                // Changed after the first sync, so the "hosted" text proves that joining the
                // session fetched the roster again.
                box.Put("collections/77/roster.json", "hosted");
                // AIRosterName in WeekendInfo names the roster folder; cars 1 and 2 are AI, and
                // car 2 asks for paint ext X, so 901's X variant is used instead of its base.
                box.Join(123, " AIRosterName: \"Club Roster - 77\"\n", Car(0, 123, "Jane Doe", "mx5"), Car(1, 900, "AI Bob", "mx5", ai: 1), Car(2, 901, "AI Sue", "mx5", ai: 1, ext: "X"));
                box.WaitGet("lblStatus.Text", "All files up to date", 60);
                Assert.Equal("hosted", File.ReadAllText(Path.Combine(roster, "roster.json")));
                string mx5 = Path.Combine(box.Paint, "mx5");
                Assert.Equal(Bytes(100, 1), File.ReadAllBytes(Path.Combine(mx5, "car_900.tga")));
                // The spec map file name keeps the form the program gives it: car_spec_, the user
                // ID, then _spec.mip.
                Assert.Equal(Bytes(50, 2), File.ReadAllBytes(Path.Combine(mx5, "car_spec_900_spec.mip")));
                Assert.Equal(Bytes(100, 4), File.ReadAllBytes(Path.Combine(mx5, "car_901_X.tga")));
                Assert.Equal(Bytes(50, 5), File.ReadAllBytes(Path.Combine(mx5, "car_901_X_spec.mip")));
                // The roster folder also gets one paint and one spec map for each AI car.
                Assert.Equal(2, Directory.GetFiles(roster, "car_*.tga").Length);
                Assert.Equal(2, Directory.GetFiles(roster, "*.mip").Length);
                // Each AI car index gets two reload broadcasts, one after each of its two files.
                WaitFor(() => box.Broadcasts().Count(l => l == "ReloadTextures 1 1") == 2 && box.Broadcasts().Count(l => l == "ReloadTextures 1 2") == 2, "a reload after each AI file");

                File.Delete(box.Session);
                box.WaitOutput("Left session.");
                // Leaving removes the AI paints from the paint folder and from the roster folder,
                // keeping only the marker and the roster.
                Assert.Empty(Directory.GetFiles(box.Paint, "*", SearchOption.AllDirectories));
                Assert.Equal(new[] { "bridenix.txt", "roster.json" }, Directory.GetFiles(roster).Select(Path.GetFileName).OrderBy(f => f));
            }
        }
    }
}
