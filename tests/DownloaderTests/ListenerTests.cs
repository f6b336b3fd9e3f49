using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;
using static DownloaderTests.Sandbox;

namespace DownloaderTests
{
    public class ListenerTests
    {
        /// <summary>
        /// Six colours fill a 3×2 bitmap row by row; the second has alpha 128, so the round trip
        /// checks alpha as well as channel order and row order.
        /// </summary>
        private static readonly Color[] Pixels = { Color.FromArgb(255, 200, 10, 20), Color.FromArgb(128, 0, 255, 0), Color.FromArgb(255, 1, 2, 3), Color.FromArgb(255, 255, 255, 255), Color.FromArgb(255, 90, 80, 70), Color.FromArgb(255, 0, 0, 0) };

        private static string DataUrl(Color[] pixels)
        {
            using (Bitmap bitmap = new Bitmap(3, 2, PixelFormat.Format32bppArgb))
            using (MemoryStream png = new MemoryStream())
            {
                for (int i = 0; i < pixels.Length; i++)
                {
                    // The index gives the column as i % 3 and the row as i / 3, so pixel 4 lands
                    // at (1, 1).
                    bitmap.SetPixel(i % 3, i / 3, pixels[i]);
                }
                bitmap.Save(png, ImageFormat.Png);
                return "data:image/png;base64," + Convert.ToBase64String(png.ToArray());
            }
        }

        /// <summary>The body as the paint builder page sends it: the paint, then its spec map.</summary>
        private static HttpContent Upload()
        {
            // Multipart body with boundary "B": part "file" carries the paint and part "spec_file"
            // the same pixels reversed, so the two output files can be told apart; "--B--" closes
            // the body.
            string body = "--B\r\nContent-Disposition: form-data; name=\"file\"\r\n\r\n" + DataUrl(Pixels) + "\r\n--B\r\nContent-Disposition: form-data; name=\"spec_file\"\r\n\r\n" + DataUrl(Pixels.Reverse().ToArray()) + "\r\n--B--\r\n";
            StringContent content = new StringContent(body, Encoding.ASCII);
            content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/form-data; boundary=B");
            return content;
        }

        private static Color[] Decode(string tga)
        {
            Pfim.IImage image = Pfim.Pfim.FromFile(tga);
            // Each decoded pixel is four bytes in B, G, R, A order starting at row × Stride +
            // column × 4; for the 3×2 image, pixel 4 starts at Stride + 4, so any padding at row
            // ends is skipped.
            return Enumerable.Range(0, image.Width * image.Height).Select(i => image.Data.Skip(i / image.Width * image.Stride + i % image.Width * 4).Take(4).ToArray())
                .Select(p => Color.FromArgb(p[3], p[2], p[1], p[0])).ToArray();
        }

        [Fact]
        public void OnlyListedOriginsAreServedAndNothingIsWrittenOutsideASession()
        {
            using (Sandbox box = new Sandbox())
            {
                box.Put("builder/42.txt", "mx5=2");
                box.Start();
                box.WaitListening();
                // A foreign Origin is refused with status 0 even though the request is the same as
                // the accepted one that follows.
                Assert.Equal("{\"status\":\"0\",\"msg\":\"Orgin: http://evil.example not allowed.\"}", Call("?cmd=updatescheme&cid=42", "http://evil.example", Upload()));
                // The default origin is accepted, and the reply echoes the query without its "?"
                // as cmd.
                Assert.Equal("{\"status\":\"1\",\"msg\":\"\",\"cmd\":\"cmd=updatescheme&cid=42\",\"iracing\":\"False\",\"ui\":\"False\"}", Call("?cmd=updatescheme&cid=42", body: Upload()));
                // An unknown command still gets status 1 and has its text echoed.
                Assert.StartsWith("{\"status\":\"1\",\"msg\":\"\",\"cmd\":\"x\"", Call("x"));
                // Neither call may write a paint, because no session file exists yet.
                Assert.Empty(Directory.GetFiles(box.Paint, "*", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void UpdateSchemeWritesTheBuildersPaintAsTgaAndReloadsTheUsersCar()
        {
            using (Sandbox box = new Sandbox())
            {
                // Builder files give the directory the service returns per builder ID: 42 is a car
                // folder and suffix that ends up as mx5/car_123_2.tga; 43 tries to climb out of
                // the paint folder, 44 puts a slash in the suffix, and 45 names helmets with no
                // suffix.
                box.Put("builder/42.txt", "mx5=2");
                box.Put("builder/43.txt", "../../x=1");
                box.Put("builder/44.txt", "mx5=a/b");
                box.Put("builder/45.txt", "helmets");
                // The session makes user 123 the driver, so uploads are named for that user.
                box.Join(123, "", Car(0, 123, "Jane Doe", "mx5"));
                box.Start();
                box.WaitGet("lblStatus.Text", "iRacing running", 60);
                box.WaitListening();
                // An older car number file for the same user and suffix, which the upload must
                // delete.
                string old = box.Put("/home/iRacing/paint/mx5/car_num_123_2.tga", "old");

                Assert.StartsWith("{\"status\":\"1\"", Call("?cmd=updatescheme&cid=42", body: Upload()));
                // The paint and its spec map must decode to exactly the uploaded pixels, alpha
                // included.
                Assert.Equal(Pixels, Decode(Path.Combine(box.Paint, "mx5", "car_123_2.tga")));
                Assert.Equal(Pixels.Reverse(), Decode(Path.Combine(box.Paint, "mx5", "car_spec_123_2.tga")));
                Assert.False(File.Exists(old));
                // The reload is read from broadcast.log in the sandbox root and may appear after
                // the reply, so it is waited for.
                WaitFor(() => box.Broadcasts().Contains("ReloadTextures 1 0"), "the reload");

                Assert.StartsWith("{\"status\":\"0\",\"msg\":\"Builder ID not specified.\"", Call("?cmd=updatescheme", body: Upload()));
                Assert.StartsWith("{\"status\":\"0\",\"msg\":\"Error getting builder scheme directory.\"", Call("?cmd=updatescheme&cid=43", body: Upload()));
                Assert.StartsWith("{\"status\":\"0\",\"msg\":\"Error getting builder scheme directory.\"", Call("?cmd=updatescheme&cid=44", body: Upload()));
                Assert.False(Directory.Exists(Path.Combine(box.Home, "x")));

                // A body that is not multipart must not stop the listener: whatever the call
                // returns or throws is ignored, and the next upload must still work.
                try { Call("?cmd=updatescheme&cid=42", body: new StringContent("x")); } catch (Exception) { }
                Call("?cmd=updatescheme&cid=45", body: Upload());
                Assert.Equal(Pixels, Decode(Path.Combine(box.Paint, "helmet_123.tga")));
            }
        }

        [Fact]
        public void SyncedPaintsFollowTheWebsiteAtStartAndOnRequestAndOutliveASession()
        {
            using (Sandbox box = new Sandbox())
            {
                // Options are written to config.xml before the program starts, turning on sync for
                // user 123.
                box.Config("Keep my paints synced from website=True", "User ID=123");
                box.Put("paints/123/mx5/car.tga", Bytes(100, 1));
                box.Put("paints/123/helmet.tga", Bytes(100, 2));
                // A .removed marker makes the service list this car with ID 0, which is how the
                // service reports a paint removed on the website.
                box.Put("paints/123/other/car.removed", "");
                // The local car has the same 100-byte size as the service's copy but different
                // bytes, while the local helmet has only 10 bytes.
                string car = box.Put("/home/iRacing/paint/mx5/car_123.tga", Bytes(100, 9));
                string helmet = box.Put("/home/iRacing/paint/helmet_123.tga", Bytes(10, 9));
                string removed = box.Put("/home/iRacing/paint/other/car_123.tga", "x");
                string removedSpec = box.Put("/home/iRacing/paint/other/car_spec_123.mip", "x");
                box.Start();
                WaitFor(() => File.Exists(helmet) && File.ReadAllBytes(helmet).SequenceEqual(Bytes(100, 2)), "the synced helmet");
                // The same-size car keeps its local bytes, while the helmet of a different size
                // was replaced.
                Assert.Equal(Bytes(100, 9), File.ReadAllBytes(car));
                // Both the paint and the spec map of the removed car are deleted.
                Assert.False(File.Exists(removed));
                Assert.False(File.Exists(removedSpec));

                // Added after start, so the suit can only arrive through the updateuserfiles
                // request.
                box.Put("paints/123/suit.tga", Bytes(100, 3));
                box.WaitListening();
                Call("?cmd=updateuserfiles");
                string suit = Path.Combine(box.Paint, "suit_123.tga");
                WaitFor(() => File.Exists(suit) && File.ReadAllBytes(suit).SequenceEqual(Bytes(100, 3)), "the synced suit");

                box.Join(123, "", Car(1, 456, "Bob Roe", "mx5"));
                box.WaitGet("lblStatus.Text", "iRacing running", 60);
                // Deleting the session file is how the tests end a session.
                File.Delete(box.Session);
                box.WaitOutput("Left session.");
                // Synced paints stay after leaving a session, unlike session paints.
                Assert.True(File.Exists(suit) && File.Exists(helmet) && File.Exists(car));
            }
        }
    }
}
