// Stand-in for the BrideNix web service: answers every URL of stubs/flags.txt from a data folder
// that the tester fills (layout in README.md). Start: mono WebService.exe <data folder> [port].
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace WebService
{
    public class PaintService
    {
        private static readonly string[] Types = { "car_num", "car_decal", "car_spec", "car", "helmet", "suit" };
        private readonly HttpListener listener = new HttpListener();
        private readonly string data;
        private string address;

        public PaintService(string dataFolder)
        {
            data = Path.GetFullPath(dataFolder);
        }

        public static void Main(string[] args)
        {
            PaintService service = new PaintService(args[0]);
            service.Start(args.Length > 1 ? int.Parse(args[1]) : 8034);
            Console.WriteLine("Serving " + service.data);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            address = "http://localhost:" + port;
            listener.Prefixes.Add(address + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Answer(HttpListenerContext ctx)
        {
            byte[] body;
            try
            {
                body = Reply(ctx.Request);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                body = null;
            }
            ctx.Response.StatusCode = body == null ? 404 : 200;
            body = body ?? new byte[0];
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        private byte[] Reply(HttpListenerRequest req)
        {
            string page = req.Url.AbsolutePath.TrimStart('/');
            string id = req.QueryString["id"];
            if (page.StartsWith("file/"))
            {
                string file = Path.Combine(data, Uri.UnescapeDataString(page.Substring(5)));
                return file.EndsWith(".tga") ? Compress(file) : File.ReadAllBytes(file);
            }
            switch (page)
            {
                case "connectionCheck.php":
                    return Encoding.ASCII.GetBytes("OK");
                case "ip.php":
                    return Encoding.ASCII.GetBytes(req.RemoteEndPoint.Address.ToString());
                case "version.xml":
                    return File.ReadAllBytes(Path.Combine(data, "version.xml"));
                case "builderGetDir.php":
                    return Encoding.ASCII.GetBytes(File.ReadAllText(Path.Combine(data, "builder", id + ".txt")).Trim());
                case "collection.php":
                    return File.ReadAllBytes(Path.Combine(data, "collections", id, "roster.json"));
                case "collections.php":
                    return Xml(Folders("collections").Select(c => new XElement("Collection",
                        new XElement("ID", Path.GetFileName(c)),
                        new XElement("Name", File.ReadAllText(Path.Combine(c, "name.txt")).Trim()),
                        new XElement("RosterFile", "http://" + req.Url.Authority + "/collection.php?id=" + Path.GetFileName(c)))));
                case "fetch_user.php":
                    string user = req.QueryString["user"];
                    return Xml(Paints(Path.Combine("paints", user), true).Select(p => Car(p, user, "0", p.Directory)));
                case "fetch.php":
                    return Xml(Fetch(new StreamReader(req.InputStream).ReadToEnd()));
                case "fetch_collection.php":
                    return Xml(FetchCollection(id, Convert.ToInt32(req.QueryString["maxcars"])));
            }
            return null;
        }

        /// <summary>
        /// The form is "list=userid=cardir=teamid=number=ext,...&amp;numbers=True|False&amp;...".
        /// </summary>
        private IEnumerable<XElement> Fetch(string form)
        {
            Dictionary<string, string> fields = form.Split('&').Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => f.Length > 1 ? f[1] : "");
            foreach (string entry in fields["list"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] e = entry.Split('=');
                string user = e[0], dir = e[1], team = e[2], ext = e[4];
                foreach (Paint p in Paints(Path.Combine("paints", user), false))
                {
                    bool own = p.Directory == "" && (p.Type == "helmet" || p.Type == "suit");
                    bool car = p.Directory == dir && p.Ext == ext && p.Type != "helmet" && p.Type != "suit" && (p.Type != "car_num" || fields["numbers"] == "True");
                    if (own || car)
                    {
                        yield return Car(p, user, team, own ? "" : dir);
                    }
                }
            }
        }

        private IEnumerable<XElement> FetchCollection(string id, int maxCars)
        {
            IEnumerable<string> cars = Folders(Path.Combine("collections", id, "cars"));
            foreach (string car in maxCars > 0 ? cars.Take(maxCars) : cars)
            {
                string user = Path.GetFileName(car);
                List<Paint> paints = Paints(Path.Combine("collections", id, "cars", user), false).ToList();
                foreach (Paint p in paints.Where(p => p.Ext == ""))
                {
                    XElement element = Car(p, user, "0", p.Directory);
                    element.Add(new XElement("name", File.ReadAllText(Path.Combine(car, "name.txt")).Trim()),
                        new XElement("filesize2", p.Path.EndsWith(".tga") ? Compress(p.Path).Length : p.Size));
                    foreach (Paint v in paints.Where(v => v.Ext != "" && v.Directory == p.Directory))
                    {
                        if (v.Type == p.Type)
                        {
                            element.Add(new XElement(v.Ext + "_carid", v.Id), new XElement(v.Ext + "_file", v.Url));
                        }
                        else if (v.Type == "car_spec" && p.Type == "car")
                        {
                            element.Add(new XElement(v.Ext + "_spec_file", v.Url));
                        }
                    }
                    yield return element;
                }
            }
        }

        private static XElement Car(Paint p, string user, string team, string dir)
        {
            return new XElement("Car", new XElement("type", p.Type), new XElement("userid", user), new XElement("teamid", team),
                new XElement("ext", p.Ext), new XElement("carid", p.Id), new XElement("directory", dir),
                new XElement("filesize", p.Size), new XElement("file", p.Url));
        }

        private static byte[] Xml(IEnumerable<XElement> elements)
        {
            return Encoding.UTF8.GetBytes(new XElement("Response", elements).ToString());
        }

        private IEnumerable<string> Folders(string folder)
        {
            string path = Path.Combine(data, folder);
            return Directory.Exists(path) ? Directory.GetDirectories(path).OrderBy(d => d, StringComparer.Ordinal) : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Paint files under folder, named &lt;type&gt;[_&lt;ext&gt;].tga|.mip, in the folder itself (helmet,
        /// suit) or in a car folder. A &lt;type&gt;[_&lt;ext&gt;].removed file stands for a paint removed on
        /// the website (carid 0), listed only when removed is asked for.
        /// </summary>
        private IEnumerable<Paint> Paints(string folder, bool removed)
        {
            string root = Path.Combine(data, folder);
            if (!Directory.Exists(root))
            {
                yield break;
            }
            List<string> all = Directory.GetFiles(data, "*", SearchOption.AllDirectories).Select(f => f.Substring(data.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToList();
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string name = Path.GetFileNameWithoutExtension(file), kind = Path.GetExtension(file);
                string type = Types.FirstOrDefault(t => name == t || name.StartsWith(t + "_"));
                if (type == null || (kind == ".removed" && !removed) || (kind != ".removed" && kind != ".tga" && kind != ".mip"))
                {
                    continue;
                }
                string relative = file.Substring(data.Length + 1);
                yield return new Paint
                {
                    Path = file,
                    Type = type,
                    Ext = name.Length > type.Length ? name.Substring(type.Length + 1) : "",
                    Directory = Path.GetDirectoryName(file).Substring(root.Length).TrimStart('/', '\\').Replace('\\', '/'),
                    Id = kind == ".removed" ? 0 : all.IndexOf(relative) + 1,
                    Size = new FileInfo(file).Length,
                    Url = address + "/file/" + Uri.EscapeDataString(relative.Replace('\\', '/')).Replace("%2F", "/"),
                };
            }
        }

        private static byte[] Compress(string file)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (Ionic.BZip2.BZip2OutputStream bz = new Ionic.BZip2.BZip2OutputStream(output))
                using (FileStream input = File.OpenRead(file))
                {
                    input.CopyTo(bz);
                }
                return output.ToArray();
            }
        }

        private class Paint
        {
            public string Path, Type, Ext, Directory, Url;
            public int Id;
            public long Size;
        }
    }
}
