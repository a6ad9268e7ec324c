using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using dalneRel;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// A repository folder served by the repository stand-in on 127.0.0.1, its manifest signed
    /// with a key pair of the test's own, which the vendor's key refuses.
    /// </summary>
    sealed class TestRepository : IDisposable
    {
        public static readonly RSA TestKey = RSA.Create(2048);
        /// <summary>
        /// A five-second timeout makes a stuck request fail the test quickly.
        /// </summary>
        static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        readonly RepositoryServer.RepositoryServer _server;

        public string Folder { get; } = TempFolder();
        public string Url { get; }

        public TestRepository(params Component[] manifest)
        {
            var text = JsonSerializer.Serialize(manifest.ToList());
            File.WriteAllText(Path.Combine(Folder, "componentmanifest.json"), text);
            // The signature covers the hash of the same text string written to the manifest, so
            // the two always agree.
            File.WriteAllText(Path.Combine(Folder, "componentmanifest.sig"), Sign(Hash(Encoding.ASCII.GetBytes(text))));
            // Binding port 0 lets the OS pick a free loopback port; the listener is stopped so the
            // repository server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();
            // The server is given the URL with a trailing slash, while clients get it without one.
            _server = new RepositoryServer.RepositoryServer(Folder, Url + "/");
        }

        /// <summary>A client made from a config file that points at this repository.</summary>
        public DalneRel Client(string name)
        {
            var config = Path.Combine(TempFolder(), name + ".json");
            File.WriteAllText(config, JsonSerializer.Serialize(new DownloadConfig { Name = name, ApiHost = Url, ManifestName = "componentmanifest.json" }));
            return DalneRel.GetRepoClient(config, _http);
        }

        /// <summary>Adds a file to the repository and gives the manifest entry for it.</summary>
        public ComponentEntry AddFile(string name, string version, string revision = "_", TypeOfBuild type = TypeOfBuild.release, bool isPublic = true)
        {
            // The content differs per name, version, revision and build type, so distinct entries
            // get distinct hashes.
            var content = Encoding.UTF8.GetBytes($"{name} {version} {revision} {type}");
            File.WriteAllBytes(Path.Combine(Folder, name), content);
            // The entry's Signature holds the SHA-256 of the file's bytes.
            return Entry(name, version, revision, type, isPublic, Hash(content));
        }

        public static ComponentEntry Entry(string file, string version, string revision = "_", TypeOfBuild type = TypeOfBuild.release, bool isPublic = true, string signature = "")
        {
            // The release date is fixed so entries built in different tests are identical.
            return new ComponentEntry { Filename = file, ComponentVersion = version, Revision = revision, VersionType = type, IsPublic = isPublic, Signature = signature, ReleaseDate = new DateTime(2026, 1, 1) };
        }

        public static Component Component(string name, string artNr, params ComponentEntry[] versions)
        {
            return new Component { Name = name, ArtNr = artNr, Versions = versions.ToList() };
        }

        /// <summary>
        /// Uppercase hex, always 64 characters.
        /// </summary>
        public static string Hash(byte[] content) => Convert.ToHexString(SHA256.HashData(content));

        public static string Sign(string hash) => Convert.ToBase64String(TestKey.SignData(Encoding.UTF8.GetBytes(hash), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

        public static string TempFolder()
        {
            return Directory.CreateTempSubdirectory("security-tests").FullName;
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }

    /// <summary>Progress that records every value as it is reported.</summary>
    sealed class Reports : IProgress<uint>
    {
        public readonly List<uint> Values = new List<uint>();
        public void Report(uint value) => Values.Add(value);
    }
}
