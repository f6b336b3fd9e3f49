/*
 * Checks start-up when the connection check cannot be reached: the window keeps the loading panel
 * up until a PaintService is started late on the checked port, then shows the options and settles
 * on searching, with nothing downloaded.
 */
using System.IO;
using Xunit;

namespace DownloaderTests
{
    public class StartTests
    {
        [Fact]
        public void WaitsForTheConnectionThenShowsTheOptionsAndSearchesForCars()
        {
            using (Sandbox box = new Sandbox())
            {
                box.Flag("connectionUrl", "http://localhost:8035/connectionCheck.php");
                box.Start();
                box.WaitGet("panelLoading.Visible", "True");
                Assert.Equal("Waiting for internet connection...", box.Get("label1.Text"));
                Assert.Equal("False", box.Get("panelOptions.Visible"));
                box.WaitOutput("User IP: 127.0.0.1");

                // Built over the sandbox's data and started only after the waiting state has been
                // checked.
                WebService.PaintService late = new WebService.PaintService(box.Data);
                late.Start(8035);
                try
                {
                    box.WaitGet("panelOptions.Visible", "True", 15);
                    Assert.Equal("False", box.Get("panelLoading.Visible"));
                }
                finally
                {
                    // Stopped in finally so the port is freed even if the wait fails.
                    late.Stop();
                }
                // The pause gives the search time to run before the test checks that nothing was
                // placed.
                System.Threading.Thread.Sleep(6000);
                Assert.Equal("Searching for cars on track", box.Get("lblStatus.Text"));
                Assert.Empty(Directory.GetFiles(box.Paint, "*", SearchOption.AllDirectories));
            }
        }
    }
}
