// Replacement for the ConfigCat.Client package, which no registry here serves. Flag values come
// from a local file of "key=value" lines: its path is the environment variable
// CONFIGCAT_FLAGS_FILE (default flags.txt in the working directory). stubs/flags.txt points
// every service URL at the web service's stand-in on this machine.
using System;
using System.Collections.Generic;
using System.IO;

namespace ConfigCat.Client
{
    public enum LogLevel
    {
        Off,
        Error,
        Warning,
        Info,
        Debug
    }

    public class User
    {
        public User(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; private set; }
    }

    public interface IConfigCatClient
    {
        LogLevel LogLevel { get; set; }

        void SetDefaultUser(User user);

        T GetValue<T>(string key, T defaultValue);
    }

    public class ConfigCatClient : IConfigCatClient
    {
        private readonly Dictionary<string, string> flags = new Dictionary<string, string>();
        private User defaultUser;

        private ConfigCatClient(string path)
        {
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        flags[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
        }

        public LogLevel LogLevel { get; set; }

        public static IConfigCatClient Get(string sdkKey)
        {
            return new ConfigCatClient(Environment.GetEnvironmentVariable("CONFIGCAT_FLAGS_FILE") ?? "flags.txt");
        }

        public void SetDefaultUser(User user)
        {
            defaultUser = user;
        }

        public T GetValue<T>(string key, T defaultValue)
        {
            string value;
            return flags.TryGetValue(key, out value) ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;
        }
    }
}
