// Stand-in for the iRacing sim and its SDK (iRSDKSharp), which no registry serves. It plays a
// session from a YAML file that the tester writes: its path is the environment variable
// IRSDK_SESSION_FILE (default session.yaml in the working directory). Beside that file,
// <name>.txt answers GetData(name) and broadcast.log records each BroadcastMessage.
using System;
using System.IO;

namespace iRSDKSharp
{
    public enum BroadcastMessageTypes
    {
        ReloadTextures
    }

    public class SessionHeader
    {
        public int SessionInfoUpdate = 1;
    }

    public class iRacingSDK
    {
        private static readonly object logLock = new object();
        private readonly SessionHeader header = new SessionHeader();
        private string lastText;

        public bool IsInitialized { get; private set; }

        private static string SessionFile
        {
            get { return Environment.GetEnvironmentVariable("IRSDK_SESSION_FILE") ?? "session.yaml"; }
        }

        private static string Beside(string name)
        {
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(SessionFile)), name);
        }

        public SessionHeader Header
        {
            get { GetSessionInfo(); return header; }
        }

        public bool Startup()
        {
            IsInitialized = File.Exists(SessionFile);
            return IsInitialized;
        }

        public void Shutdown()
        {
            IsInitialized = false;
        }

        public bool IsConnected()
        {
            return IsInitialized && File.Exists(SessionFile);
        }

        /// <summary>
        /// The file's text; each change of it since the last read moves SessionInfoUpdate on by one.
        /// </summary>
        public string GetSessionInfo()
        {
            string text;
            try { text = File.ReadAllText(SessionFile); }
            catch (IOException) { return lastText; }
            lock (header)
            {
                if (lastText != null && text != lastText)
                {
                    header.SessionInfoUpdate++;
                }
                lastText = text;
            }
            return text;
        }

        public object GetData(string name)
        {
            string file = Beside(name + ".txt");
            return File.Exists(file) && Convert.ToBoolean(File.ReadAllText(file).Trim());
        }

        public void BroadcastMessage(BroadcastMessageTypes type, int var1, int var2)
        {
            lock (logLock)
            {
                File.AppendAllText(Beside("broadcast.log"), type + " " + var1 + " " + var2 + Environment.NewLine);
            }
        }
    }
}
