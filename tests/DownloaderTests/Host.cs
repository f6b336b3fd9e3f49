// Test helper: a child process that runs the program's own Main and answers the tests' questions
// about its window, one line in and one line out on standard input and output.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace DownloaderTests
{
    public static class Host
    {
        /// <summary>
        /// Public and non-public instance members, so commands can reach the form's private control
        /// fields and protected methods such as OnClick; static members are not covered, so a path
        /// naming one fails.
        /// </summary>
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// The program's own Main runs on this thread and so owns its message loop, while commands
        /// are read on a background thread that ends with the process.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            new Thread(Commands) { IsBackground = true }.Start();
            // Program.Main takes no parameters, so a null argument array is enough; the call
            // returns only when the program's window loop ends.
            typeof(BrideNix.Downloader).Assembly.EntryPoint.Invoke(null, null);
        }

        private static void Commands()
        {
            string line;
            // The loop ends when the test closes standard input, and each line read gets exactly
            // one answer line, which lets Sandbox.Do pair one write with one read.
            while ((line = Console.ReadLine()) != null)
            {
                string answer;
                try
                {
                    // The command is the first word and the argument is everything after the first
                    // space; with no space, IndexOf gives -1, so "dismiss" alone gets "dismiss" as
                    // its argument as well.
                    answer = Run(line.Split(' ')[0], line.Substring(line.IndexOf(' ') + 1));
                }
                catch (Exception e)
                {
                    // MethodInfo.Invoke and PropertyInfo.SetValue wrap what the called member
                    // throws in a TargetInvocationException, so one level is unwrapped to report
                    // the real message.
                    answer = "error " + (e.InnerException ?? e).Message;
                }
                // Line breaks are escaped so a multi-line value such as tbOutput.Text still fits
                // the one-line reply.
                Console.WriteLine(answer.Replace("\r", "").Replace("\n", "\\n"));
            }
        }

        private static string Run(string command, string arg)
        {
            Form main = null;
            // Polls every 100 ms with no time limit, so a command sent before the window exists
            // waits for it instead of failing.
            while ((main = Application.OpenForms.OfType<BrideNix.Downloader>().FirstOrDefault()) == null)
            {
                Thread.Sleep(100);
            }
            // Controls may only be touched on the thread that created them; Invoke runs the lookup
            // there and blocks until it returns, so the answer reflects the state after the
            // action.
            return (string)main.Invoke(new Func<string>(() =>
            {
                // The first word of the argument is a dotted path from the form, e.g.
                // "lblStatus.Text": every part but the last is resolved through Member, and the
                // last names what the command acts on.
                string[] path = arg.Split(' ')[0].Split('.');
                object target = main;
                for (int i = 0; i < path.Length - 1; i++)
                {
                    target = Member(target, path[i]);
                }
                string last = path[path.Length - 1];
                switch (command)
                {
                    case "get":
                        return Convert.ToString(Member(target, last));
                    case "set":
                        // Unlike Member, this sees public properties only; the text after the path
                        // is converted to the property's type, so "set x.Checked True" stores the
                        // bool true.
                        PropertyInfo property = target.GetType().GetProperty(last);
                        property.SetValue(target, Convert.ChangeType(arg.Substring(arg.IndexOf(' ') + 1), property.PropertyType));
                        return "ok";
                    case "click":
                        Member(target, last).GetType().GetMethod("OnClick", All).Invoke(Member(target, last), new object[] { EventArgs.Empty });
                        return "ok";
                    case "call":
                        MethodInfo method = target.GetType().GetMethod(last, All);
                        // Handlers are called as the UI would call them: a MouseEventArgs
                        // parameter gets one left click at 0,0, an EventArgs parameter gets Empty,
                        // and any other parameter gets null.
                        method.Invoke(target, method.GetParameters().Select(p => p.ParameterType == typeof(MouseEventArgs) ? new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) : p.ParameterType == typeof(EventArgs) ? EventArgs.Empty : null).ToArray());
                        return "ok";
                    case "dialogs":
                        // Reports every other open form as its title plus the values of its string
                        // fields, so a test can read the text of dialogs the program shows.
                        return string.Join(" | ", Application.OpenForms.Cast<Form>().Where(f => f != main).Select(f => f.Text + ": " + string.Join(" ", f.GetType().GetFields(All).Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(f)))));
                    case "throw":
                        // Thrown on a fresh thread, so it escapes this try/catch and reaches the
                        // process's handling of unhandled exceptions; the argument becomes the
                        // exception's parameter name.
                        new Thread(() => { throw new ArgumentOutOfRangeException(arg); }).Start();
                        return "ok";
                    case "dismiss":
                        // Copied to a list first, because closing a form removes it from OpenForms
                        // while it is being enumerated.
                        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != main).ToList())
                        {
                            f.Close();
                        }
                        return "ok";
                }
                return "unknown " + command;
            }));
        }

        private static object Member(object target, string name)
        {
            // A field is tried before a property; if neither exists, GetProperty gives null, the
            // call throws, and Commands answers "error" with that message.
            FieldInfo field = target.GetType().GetField(name, All);
            return field != null ? field.GetValue(target) : target.GetType().GetProperty(name, All).GetValue(target);
        }
    }
}
