/*
 * Starts the program by running the Downloader form's message loop on a single-threaded apartment
 * thread.
 */
using System;
using System.Windows.Forms;

namespace BrideNix
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Downloader());
        }
    }
}
