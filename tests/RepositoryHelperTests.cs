using System.Text.Json;
using belsaLin;
using dalneRel;
using Xunit;
using static Security.Tests.TestRepository;

namespace Security.Tests
{
    /// <summary>
    /// The portal's RepositoryHelper with its repositories pointed at the repository stand-in.
    /// </summary>
    public class RepositoryHelperTests : IDisposable
    {
        readonly TestRepository _repository = new TestRepository();
        readonly RepositoryHelper _helper = new RepositoryHelper(TempFolder());

        public RepositoryHelperTests()
        {
            var spec = _repository.AddFile("calsariaSPEC3_3.0.0.exe", "3.0.0");
            spec.ReleaseNotesFilename = "spec_3.0.0.pdf";
            var manifest = new[]
            {
                Component("calsariaDYNAM3", "SW-300",
                    _repository.AddFile("calsariaDYNAM3_3.1.0.exe", "3.1.0"),
                    _repository.AddFile("calsariaDYNAM3_3.2.0.exe", "3.2.0", type: TypeOfBuild.beta)),
                Component("calsariaSPEC3", "SW-100", spec),
            };
            File.WriteAllText(Path.Combine(_repository.Folder, "componentmanifest.json"), JsonSerializer.Serialize(manifest));
            _helper.FirmwareRepo = _repository.Client("firmware");
            _helper.ApplicationRepo = _repository.Client("application");
        }

        public void Dispose()
        {
            _repository.Dispose();
        }

        [Fact]
        public async Task Update_AnswersFalseAtTheSignatureRefusal()
        {
            Assert.False(await _helper.update(true, true, null));
        }

        [Fact]
        public async Task DownloadApplicationFile_ReadsTheNewestListAndGivesNullAtTheRefusal()
        {
            var target = TempFolder();
            File.WriteAllText(Path.Combine(target, "calsariaDYNAM3_3.0.0.exe"), "previous download");
            File.WriteAllText(Path.Combine(target, "calsariaSPEC3_2.0.0.exe"), "other product");
            var progress = new Reports();
            // a newest list the server fails to answer
            var manifest = Path.Combine(_repository.Folder, "componentmanifest.json");
            File.Move(manifest, manifest + ".off");
            Assert.Null(await _helper.DownloadApplicationFile("calsariaDYNAM3", new Reports(), true, true, TempFolder()));
            File.Move(manifest + ".off", manifest);

            Assert.Null(await _helper.DownloadApplicationFile("calsariaSDK3", progress, true, true, target));
            Assert.Null(await _helper.DownloadApplicationFile("calsariaDYNAM3", progress, true, true, target));

            Assert.Equal(new[] { "calsariaSPEC3_2.0.0.exe" }, Directory.GetFiles(target).Select(Path.GetFileName));
            Assert.Equal(new uint[] { 1, 1 }, progress.Values);
        }

        [Fact]
        public async Task UpdateApplicationComponent_GivesTheNewestVersionToEveryVariant()
        {
            var applications = new Dictionary<SoftwareProduct, ComponentInfo>();
            foreach (var product in new[] { SoftwareProduct.calsariaSPEC3, SoftwareProduct.calsariaELEMENTS3, SoftwareProduct.calsariaDYNAM3 })
                applications[product] = new ComponentInfo(ApplicationType.calsariaSPEC3, product, null, null);
            // the newest list, read while looking for a component the repository lacks
            await _helper.DownloadApplicationFile("none", new Reports(), true, false, TempFolder());

            await _helper.UpdateApplicationComponentFromRepository(applications, new List<SoftwareProduct> { SoftwareProduct.calsariaSPEC3, SoftwareProduct.calsariaELEMENTS3 });

            foreach (var product in new[] { SoftwareProduct.calsariaSPEC3, SoftwareProduct.calsariaELEMENTS3 })
            {
                var latest = applications[product].LatestAvailableVersion;
                Assert.Equal((new Version(3, 0, 0), TypeOfBuild.release, _repository.Url + "/spec_3.0.0.pdf"), (latest.Version, latest.TypeOfBuild, latest.ReleaseNotesUrl));
            }
            Assert.Null(applications[SoftwareProduct.calsariaDYNAM3].LatestAvailableVersion.Version);
        }

        [Fact]
        public async Task GetFirmwareReport_IsEmptyWithoutReportAndKeepsTheHighestVersionOfEachArticleAndRevision()
        {
            Assert.Empty(await _helper.GetFirmwareReport());
            FullComponentInfo info(string artNr, string version, string revision) =>
                new FullComponentInfo { Name = artNr, ArtNr = artNr, ComponentVersion = version, Revision = revision };
            File.WriteAllText(Path.Combine(_helper.FirmwareFolder, "report.json"), JsonSerializer.Serialize(new[]
            {
                info("FW-100", "1.9.0", "A"), info("FW-100", "1.10.0", "A"), info("FW-100", "1.0.0", "B"), info("FW-200", "2.0.0", "A"),
            }));

            var report = await _helper.GetFirmwareReport();

            Assert.Equal(new[] { "FW-100 1.10.0 A", "FW-100 1.0.0 B", "FW-200 2.0.0 A" }, report.Select(i => $"{i.ArtNr} {i.ComponentVersion} {i.Revision}"));
        }
    }
}
