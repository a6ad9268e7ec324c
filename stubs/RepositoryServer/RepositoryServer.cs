// Stand-in for the vendor's repository server, which can't be had here. It serves one folder's
// files as they are (manifest, its .sig, component files, release notes) on a loopback URL and
// answers GET <ApiHost>/newest from that folder's manifest, as DalneRel.GetNewest asks it.
using System.Net;
using System.Text.Json;
using dalneRel;

namespace RepositoryServer
{
    public sealed class RepositoryServer : IDisposable
    {
        readonly string _folder;
        readonly string _manifestName;
        readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Starts serving <paramref name="folder"/> under <paramref name="url"/> (e.g.
        /// http://127.0.0.1:5080/); the manifest is the folder's file named manifestName.
        /// </summary>
        public RepositoryServer(string folder, string url, string manifestName = "componentmanifest.json")
        {
            _folder = Path.GetFullPath(folder);
            _manifestName = manifestName;
            _listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            _listener.Start();
            Task.Run(serve);
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: RepositoryServer <folder> <loopback url, e.g. http://127.0.0.1:5080/>");
                Environment.Exit(2);
            }
            using var server = new RepositoryServer(args[0], args[1]);
            Console.WriteLine($"serving {args[0]} on {args[1]}, Ctrl+C stops");
            Thread.Sleep(Timeout.Infinite);
        }

        async Task serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                try
                {
                    answer(context);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                    write(context.Response, System.Text.Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        void answer(HttpListenerContext context)
        {
            var name = Uri.UnescapeDataString(context.Request.Url!.Segments.Last());
            if (name == "newest")
            {
                var query = context.Request.QueryString;
                var newest = Newest(query["isPublic"] != bool.FalseString,
                    new VersionTypeFilter((TypeOfBuild)int.Parse(query["typeofbuild"] ?? ((int)TypeOfBuild.release).ToString())),
                    query["revision"]);
                write(context.Response, JsonSerializer.SerializeToUtf8Bytes(newest));
                return;
            }
            var file = Path.Combine(_folder, name);
            if (name.Contains('/') || name.Contains('\\') || !File.Exists(file))
            {
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                context.Response.Close();
                return;
            }
            write(context.Response, File.ReadAllBytes(file));
        }

        /// <summary>
        /// The newest entry of each component that passes the filters, in the manifest's shape.
        /// </summary>
        public List<Component> Newest(bool publicOnly, VersionTypeFilter filter, string? revision)
        {
            var manifest = JsonSerializer.Deserialize<List<Component>>(File.ReadAllText(Path.Combine(_folder, _manifestName)))!;
            var result = new List<Component>();
            foreach (var component in manifest)
            {
                var newest = (component.Versions ?? new List<ComponentEntry>())
                    .Where(v => (v.IsPublic || !publicOnly) && filter.Accepts(v.VersionType))
                    .Where(v => revision == null || string.Equals(v.Revision, revision, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(v => Version.TryParse(v.ComponentVersion, out var version) ? version : new Version())
                    .FirstOrDefault();
                if (newest != null)
                {
                    var copy = component.Clone();
                    copy.Versions = new List<ComponentEntry> { newest };
                    result.Add(copy);
                }
            }
            return result;
        }

        static void write(HttpListenerResponse response, byte[] content)
        {
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content);
            response.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
