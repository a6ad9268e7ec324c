using System.Text.Json;
using belsaLin;
using Calsaria.WyBus;
using dalneRel;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The portal's Model as App.OnStartup joins it: Init, then the work it starts in the
    /// background, with the install folders laid out under a temporary current directory, the
    /// WyBus stand-in's simulated bus and the repository stand-in.
    /// </summary>
    public class ModelTests : IDisposable
    {
        readonly string _previousDirectory = Environment.CurrentDirectory;
        readonly WyBus _bus = new WyBus(new WyBusConfig());
        readonly TestRepository _repository = new TestRepository();

        public ModelTests()
        {
            Environment.CurrentDirectory = TestRepository.TempFolder();
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _previousDirectory;
            _bus.Devices.Clear();
            _bus.Licenses.Clear();
            _repository.Dispose();
        }

        Model init()
        {
            Model.Instance.Init(true);
            Model.Instance.RepoHelper.FirmwareRepo = _repository.Client("firmware");
            Model.Instance.RepoHelper.ApplicationRepo = _repository.Client("application");
            return Model.Instance;
        }

        /// <summary>
        /// Starts the model's background work and waits until it is idle again; gives what read
        /// saw at the first OnApplicationVersionUpdated.
        /// </summary>
        static async Task<T> inBackground<T>(Action start, Func<T> read)
        {
            var first = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var idle = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler updated = (s, e) => first.TrySetResult(read());
            EventHandler busy = (s, e) => { if (!Model.Instance.IsBusy) idle.TrySetResult(); };
            Model.OnApplicationVersionUpdated += updated;
            Model.OnIsBusyChanged += busy;
            try
            {
                start();
                await idle.Task.WaitAsync(TimeSpan.FromSeconds(30));
                return await first.Task;
            }
            finally
            {
                Model.OnApplicationVersionUpdated -= updated;
                Model.OnIsBusyChanged -= busy;
            }
        }

        static void install(string folder, string file, string content = null)
        {
            var path = Path.Combine("Calsaria", folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (content == null)
                File.Copy(typeof(Model).Assembly.Location, path);
            else
                File.WriteAllText(path, content);
        }

        static string sdk(string version) => JsonSerializer.Serialize(new { sdk_version = version, doc = "doc/index.html" });

        static string installed(SoftwareProduct product)
        {
            var version = Model.Instance.ApplicationVersions[product].InstalledVersion;
            return version.Version == null ? "-" : $"{version.Version} {version.TypeOfBuild} {version.FilePath}";
        }

        [Fact]
        public async Task Init_FindsInstalledVersions_ReleaseOnlyOrAllBuilds()
        {
            install("calsariaSDK3", "calsariaSDK3_version.json", sdk("3.1.0"));
            install("calsariaSDK3 beta", "calsariaSDK3_version.json", sdk("3.2.0"));
            install("calsariaDYNAM3 rc", "calsariaDYNAM.exe");
            install("calsariaPLOT3 alpha", "calsariaWEBVIEW.exe");
            var model = init();
            var fileVersion = typeof(Model).Assembly.GetName().Version;

            Assert.Equal($"3.1.0 release {Path.Combine("Calsaria", "calsariaSDK3", "doc/index.html")}", installed(SoftwareProduct.calsariaSDK3));
            Assert.Equal("-", installed(SoftwareProduct.calsariaDYNAM3));
            Assert.Equal("-", installed(SoftwareProduct.calsariaPLOT));
            Assert.False(model.ApplicationVersions[SoftwareProduct.calsariaSPEC3].VersionInstalled);
            Assert.Equal(fileVersion, model.ApplicationVersions[SoftwareProduct.belsaLin].InstalledVersion.Version);

            // another thread reads the products all through the refreshes, as a device event does
            using var refreshed = new CancellationTokenSource();
            var reading = new TaskCompletionSource();
            var reader = Task.Run(() => { while (!refreshed.IsCancellationRequested) { _ = model.ApplicationVersions[SoftwareProduct.calsariaUNIVERSAL]; reading.TrySetResult(); } });
            await reading.Task;
            var allBuilds = await inBackground(() => model.ShowReleaseOnly = false,
                () => new[] { installed(SoftwareProduct.calsariaSDK3), installed(SoftwareProduct.calsariaDYNAM3), installed(SoftwareProduct.calsariaCHART3), installed(SoftwareProduct.calsariaPLOT) });
            await inBackground(() => model.ShowReleaseOnly = true, () => 0);
            refreshed.Cancel();
            await reader;

            var dynam = $"{fileVersion} rc {Path.Combine("Calsaria", "calsariaDYNAM3 rc", "calsariaDYNAM.exe")}";
            var plot = $"{fileVersion} alpha {Path.Combine("Calsaria", "calsariaPLOT3 alpha", "calsariaWEBVIEW.exe")}";
            Assert.Equal(new[] { $"3.2.0 beta {Path.Combine("Calsaria", "calsariaSDK3 beta", "doc/index.html")}", dynam, dynam, plot }, allBuilds);
            Assert.True(model.HasFailed);
        }

        [Fact]
        public async Task GuiLoaded_MapsTheDevicesLicencesOntoTheProducts()
        {
            var device = new CalsariaDevice { SerialNumber = "4711", URLphysical = "usb://4711", DeviceType = EDeviceType.Connect };
            _bus.Devices.Add(device);
            _bus.Licenses.AddRange(new[]
            {
                new CalsariaLicense { Application = "029-SPEC", Device = device, State = WyBusLicenseState.Valid, EndTime = new DateTime(2030, 6, 30) },
                new CalsariaLicense { Application = "029-DYNAM", Device = device, State = WyBusLicenseState.Expired, EndTime = new DateTime(2020, 1, 1) },
                new CalsariaLicense { Application = "calsariaPLOT", Device = device, State = WyBusLicenseState.Valid, EndTime = DateTime.MaxValue },
            });
            // as on a new machine, where the bus's config folder does not exist yet
            var config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Calsaria", "belsaLin", "config");
            if (Directory.Exists(config))
                Directory.Delete(config, true);
            var model = init();

            var states = await inBackground(model.GuiLoaded, () => model.ApplicationVersions.ToDictionary(
                p => p.Key, p => $"{p.Value.LicenseState} {p.Value.LicenseExpiryDate:yyyy-MM-dd}"));

            Assert.Equal("Valid 2030-06-30", states[SoftwareProduct.calsariaSPEC3]);
            Assert.Equal("Valid 2030-06-30", states[SoftwareProduct.calsariaPROFESSIONAL3]);
            Assert.Equal("Valid 2030-06-30", states[SoftwareProduct.calsariaELEMENTS3]);
            Assert.Equal("Expired 2020-01-01", states[SoftwareProduct.calsariaDYNAM3]);
            Assert.Equal("NotValid 0001-01-01", states[SoftwareProduct.calsariaCHART3]);
            Assert.Equal("Valid 0001-01-01", states[SoftwareProduct.calsariaPLOT]);
            Assert.Equal("NotValid 0001-01-01", states[SoftwareProduct.calsariaINSERT3]);
        }

        [Fact]
        public void Init_CleansUpOldInstallerDownloadsButKeepsTheNewest()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Calsaria", "belsaLin", "application");
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(folder, "*.exe"))
                File.Delete(file);
            var names = new List<string>();
            for (int i = 0; i < 8; i++)
            {
                names.Add(Path.Combine(folder, $"installer{i}.exe"));
                File.WriteAllText(names[i], "");
                File.SetLastWriteTime(names[i], i == 0 ? DateTime.Now : DateTime.Now.AddMonths(-3).AddDays(-i));
            }
            var notes = Path.Combine(folder, "notes.pdf");
            File.WriteAllText(notes, "");
            File.SetLastWriteTime(notes, DateTime.Now.AddYears(-1));

            init();

            Assert.Equal(names.Take(5).Append(notes).Order(), Directory.GetFiles(folder).Order());
            foreach (var file in Directory.GetFiles(folder))
                File.Delete(file);
        }

        [Fact]
        public async Task NewVersionAvailable_ComparesVersionsAndHonoursReleaseOnly()
        {
            var model = init();
            ComponentInfo info(Version installed, Version latest, TypeOfBuild type) =>
                new ComponentInfo(ApplicationType.calsariaSPEC3, SoftwareProduct.calsariaSPEC3, null, installed)
                {
                    LatestAvailableVersion = new ComponentVersion { Version = latest, TypeOfBuild = type }
                };
            var beta = info(new Version(3, 1, 0), new Version(3, 2, 0), TypeOfBuild.beta);

            Assert.True(info(new Version(3, 9), new Version(3, 10), TypeOfBuild.release).newVersionAvailable);
            Assert.False(info(new Version(3, 1, 0), new Version(3, 1, 0), TypeOfBuild.release).newVersionAvailable);
            Assert.False(info(new Version(3, 1, 0), null, TypeOfBuild.release).newVersionAvailable);
            Assert.True(info(null, new Version(3, 2, 0), TypeOfBuild.alpha).newVersionAvailable);
            Assert.False(beta.newVersionAvailable);
            var allBuilds = await inBackground(() => model.ShowReleaseOnly = false, () => beta.newVersionAvailable);
            await inBackground(() => model.ShowReleaseOnly = true, () => 0);
            Assert.True(allBuilds);

            Assert.Equal("3.2.0  (Beta)", ComponentInfo.getVersionWithBuildType(beta.LatestAvailableVersion));
            Assert.Equal("3.1.0  (RC)", ComponentInfo.getVersionWithBuildType(new ComponentVersion { Version = new Version(3, 1, 0), TypeOfBuild = TypeOfBuild.rc }));
            Assert.Equal("3.1.0 ", ComponentInfo.getVersionWithBuildType(new ComponentVersion { Version = new Version(3, 1, 0), TypeOfBuild = TypeOfBuild.release }));
        }

        [Fact]
        public void GeneralInfo_KnowsWhichProductsHaveHelpAndVideos()
        {
            Assert.True(GeneralInfo.HasHelp("install", SoftwareProduct.calsariaINSERT3));
            Assert.False(GeneralInfo.HasHelp(null, SoftwareProduct.calsariaSPEC3));
            Assert.False(GeneralInfo.HasHelp("install", SoftwareProduct.calsariaPLOT));
            Assert.False(GeneralInfo.HasHelp("install", SoftwareProduct.calsariaSDK3));
            Assert.True(GeneralInfo.HasVideo(SoftwareProduct.calsariaDYNAM3));
            Assert.False(GeneralInfo.HasVideo(SoftwareProduct.calsariaCHART3));
            Assert.False(GeneralInfo.HasVideo(SoftwareProduct.calsariaUNIVERSAL));
        }
    }
}
