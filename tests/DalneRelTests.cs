using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using dalneRel;
using Xunit;
using static Security.Tests.TestRepository;

namespace Security.Tests
{
    public class DalneRelTests
    {
        static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        static TestRepository sensorRepository()
        {
            return new TestRepository(
                Component("sensor", "FW-100",
                    Entry("sensor_1.0.0.wyf", "1.0.0", "A"),
                    Entry("sensor_1.2.0.wyf", "1.2.0", "A", TypeOfBuild.beta),
                    Entry("sensor_1.3.0.wyf", "1.3.0", "A", TypeOfBuild.alpha, isPublic: false),
                    Entry("sensor_1.1.0.wyf", "1.1.0", "B")),
                Component("display", "FW-200",
                    Entry("display_3.0.0.wyf", "3.0.0", "A", TypeOfBuild.rc)));
        }

        static string newest(List<Component> components)
        {
            return string.Join(", ", components.Select(c => $"{c.Name} {c.Versions.Single().ComponentVersion}"));
        }

        [Fact]
        public async Task GetNewest_AppliesPublicBuildTypeAndRevisionFilters()
        {
            using var repository = sensorRepository();
            var application = repository.Client("application");
            var firmware = repository.Client("firmware");

            Assert.Equal("sensor 1.1.0", newest(await application.GetNewest(true, null)));
            Assert.Equal("sensor 1.2.0, display 3.0.0", newest(await application.GetNewest(true, new VersionTypeFilter(TypeOfBuild.beta))));
            Assert.Equal("sensor 1.3.0, display 3.0.0", newest(await application.GetNewest(false, new VersionTypeFilter(TypeOfBuild.alpha))));
            // a firmware repository asks for one revision, sent uppercased
            Assert.Equal("sensor 1.2.0, display 3.0.0", newest(await firmware.GetNewest(true, new VersionTypeFilter(TypeOfBuild.alpha), "a")));
            Assert.Equal("sensor 1.1.0", newest(await firmware.GetNewest(true, null, "B")));
            // without a revision the firmware query is not sent, and that and a failed request are
            // errors, not an empty answer
            await Assert.ThrowsAsync<DalneRelException>(() => firmware.GetNewest(true, null));
            File.Delete(Path.Combine(repository.Folder, "componentmanifest.json"));
            await Assert.ThrowsAsync<HttpRequestException>(() => application.GetNewest(true, null));
        }

        [Fact]
        public void GetRepoClient_FindsEmbeddedConfigsAndConfigFiles()
        {
            var firmware = DalneRel.GetRepoClient("firmware", _http);
            Assert.Equal("firmware", firmware.Config.Name);
            Assert.Contains("vendor.example", firmware.Config.ApiHost);
            Assert.Equal("application", DalneRel.GetRepoClient(" Application ", _http).Config.Name);

            var file = Path.Combine(TempFolder(), "local.json");
            File.WriteAllText(file, "{\"Name\":\"local\",\"ApiHost\":\"http://127.0.0.1:1\",\"ManifestName\":\"m.json\"}");
            var local = DalneRel.GetRepoClient(file, _http);
            Assert.Equal("http://127.0.0.1:1/m.json", local.Config.ManifestUrl);
            Assert.Equal("http://127.0.0.1:1/m.sig", local.Config.ManifestSignatureUrl);

            Assert.Contains("No repository configuration", Assert.Throws<DalneRelException>(() => DalneRel.GetRepoClient(null, _http)).Message);
            Assert.Contains("does not exist", Assert.Throws<DalneRelException>(() => DalneRel.GetRepoClient("missing/repo.json", _http)).Message);
            Assert.Contains("not found", Assert.Throws<DalneRelException>(() => DalneRel.GetRepoClient("unknown", _http)).Message);
        }

        [Fact]
        public async Task ManifestJobs_EndAtTheSignatureRefusal()
        {
            using var repository = new TestRepository();
            var entry = repository.AddFile("sensor_1.0.0.wyf", "1.0.0");
            File.WriteAllText(Path.Combine(repository.Folder, "componentmanifest.json"), JsonSerializer.Serialize(new[] { Component("sensor", "FW-100", entry) }));
            var client = repository.Client("firmware");
            var local = TempFolder();
            File.WriteAllText(Path.Combine(local, "orphan.wyf"), "orphan");

            var sync = await Assert.ThrowsAsync<DalneRelException>(() => client.SyncComponents(local, false, null, true, null));
            var download = await Assert.ThrowsAsync<DalneRelException>(() => client.DownloadFile(local, "sensor_1.0.0.wyf", null));

            Assert.Contains("file was manipulated", sync.Message);
            Assert.Contains("file was manipulated", download.Message);
            Assert.Equal(new[] { "orphan.wyf" }, Directory.GetFiles(local).Select(Path.GetFileName));
        }

        [Fact]
        public async Task ManifestDownload_FailsAfterItsRetries()
        {
            using var repository = new TestRepository();
            File.Delete(Path.Combine(repository.Folder, "componentmanifest.json"));

            var error = await Assert.ThrowsAsync<DalneRelException>(() => repository.Client("application").GetAllNewest());

            Assert.Contains("download manifest", error.Message);
            Assert.Contains("404", error.Message);
        }

        [Fact]
        public async Task ReadReport_ReadsTheReportSyncWrites()
        {
            var folder = TempFolder();
            File.WriteAllText(Path.Combine(folder, "report.json"),
                "[{\"Name\":\"sensor\",\"ArtNr\":\"FW-100\",\"ReleaseDate\":\"2026-01-01T00:00:00\",\"ComponentVersion\":\"1.2.0\",\"Revision\":\"A\"," +
                "\"Filename\":\"sensor_1.2.0.wyf\",\"ReleaseNotesFilename\":null,\"Signature\":\"AB\",\"IsPublic\":true,\"VersionType\":1}]");

            var report = await DalneRel.GetRepoClient("firmware", _http).ReadReport(folder);

            var info = Assert.Single(report);
            Assert.Equal(("sensor", "FW-100", "A", TypeOfBuild.beta), (info.Name, info.ArtNr, info.Revision, info.VersionType));
            Assert.Equal("1.2.0 (beta)", info.ToString());
        }

        [Fact]
        public void GetLocalFileList_ListsFirmwareAndNotesAndChecksTheConfig()
        {
            var folder = TempFolder();
            foreach (var name in new[] { "a.wyf", "b.pdf", "c.WYF", "d.exe", "report.json" })
                File.WriteAllText(Path.Combine(folder, name), name);
            var client = DalneRel.GetRepoClient("firmware", _http);

            Assert.Equal(new[] { "a.wyf", "b.pdf" }, client.GetLocalFileList(folder).OrderBy(f => f));
            Assert.Contains("invalid local folder", Assert.Throws<DalneRelException>(() => client.GetLocalFileList(Path.Combine(folder, "missing"))).Message);
            var unconfigured = new DalneRel(new DownloadConfig { ManifestName = "m.json" }, _http);
            Assert.Contains("ApiHost is missing", Assert.Throws<DalneRelException>(() => unconfigured.GetLocalFileList(folder)).Message);
        }

        [Fact]
        public void VersionTypeFilter_AcceptsItsTypeAndEveryMoreStableOne()
        {
            var types = Enum.GetValues<TypeOfBuild>();
            string accepted(VersionTypeFilter filter) => string.Join(",", types.Where(filter.Accepts));

            Assert.Equal("alpha,beta,rc,release", accepted(new VersionTypeFilter(TypeOfBuild.alpha)));
            Assert.Equal("beta,rc,release", accepted(new VersionTypeFilter(" Beta ")));
            Assert.Equal("rc,release", accepted(new VersionTypeFilter(TypeOfBuild.rc)));
            Assert.Equal("release", accepted(new VersionTypeFilter("release")));
            Assert.Throws<DalneRelException>(() => new VersionTypeFilter("nightly"));
        }

        [Fact]
        public void VersionTypeConverter_ReadsNamesAndDefinedNumbersAndWritesNumbers()
        {
            TypeOfBuild read(string value) => JsonSerializer.Deserialize<ComponentEntry>("{\"VersionType\":" + value + "}").VersionType;

            Assert.Equal(TypeOfBuild.beta, read("\"BETA\""));
            Assert.Equal(TypeOfBuild.rc, read("2"));
            Assert.Equal(TypeOfBuild.release, read("\"3\""));
            Assert.Throws<DalneRelException>(() => read("\"nightly\""));
            Assert.Throws<DalneRelException>(() => read("7"));
            Assert.Throws<DalneRelException>(() => read("true"));
            Assert.Contains("\"VersionType\":0", JsonSerializer.Serialize(new ComponentEntry { VersionType = TypeOfBuild.alpha }));
        }

        [Fact]
        public void MultiProgress_MapsPhasesOntoOneTotal()
        {
            var reports = new Reports();
            var progress = new MultiProgress(4, reports);

            progress.OnProgress(100);
            progress.PhaseDone();
            progress.OnProgress(50);
            progress.PhaseDone();
            progress.PhaseDone();
            progress.OnProgress(0);
            progress.Done();
            new MultiProgress(2, null).OnProgress(50);

            Assert.Equal(new uint[] { 25, 38, 75, 100 }, reports.Values);
        }

        [Fact]
        public void VerifySignature_AcceptsOnlyTheSignersKeyAndHash()
        {
            var hash = Hash(Encoding.ASCII.GetBytes("[]"));
            var signature = Sign(hash);
            var testKey = Convert.ToBase64String(TestKey.ExportSubjectPublicKeyInfo());

            Assert.True(DalneRel.VerifySignature(hash, signature, testKey));
            Assert.False(DalneRel.VerifySignature(hash.ToLower(), signature, testKey));
            Assert.False(DalneRel.VerifySignature(hash, signature, DownloadConfig.PubKey));
            Assert.False(DalneRel.VerifySignature(hash, Convert.ToBase64String(new byte[16]), testKey));
        }
    }
}
