/*
 * Keeps a single shared model for a launcher. It reads which desktop products are installed from
 * fixed Program Files folders, merges in version data from a repository helper, checks licenses
 * over the WyBus connection, and starts, downloads or installs those products. Init must run
 * first: it sets up the bus, creates the firmware and application folders under common application
 * data, builds the RepositoryHelper, sets the domain flags, reads installed versions and prunes
 * old downloads. GuiLoaded and GetVersionsInBackground then refresh on a background worker,
 * raising the static busy and version-updated events around each stage. The static events are
 * raised with a null sender, so handlers read state through Model.Instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using Serilog;
using Calsaria.WyBus;
using dalneRel;


namespace belsaLin
{
	/// <summary>
	/// The constructor is private, so the only instance is the lazy Instance near the end of the
	/// class.
	/// </summary>
	class Model
	{
		/// <summary>
		/// Downloaded installers older than this many months become candidates for deletion in
		/// cleanupApplicationDownloads.
		/// </summary>
		private const int cleanupPreserverMonth = 2;
		/// <summary>
		/// The newest this many downloaded installers are always kept, whatever their age.
		/// </summary>
		private const int cleanupPreserverMinCount = 5;

		/// <summary>
		/// Returns the current dictionary object; getInstalledVersions replaces the field, so a
		/// reference taken earlier keeps pointing at the older dictionary.
		/// </summary>
		public Dictionary<SoftwareProduct, ComponentInfo> ApplicationVersions => _applicationVersions;

		private Dictionary<SoftwareProduct, ComponentInfo> _applicationVersions = new Dictionary<SoftwareProduct, ComponentInfo>();
		public RepositoryHelper RepoHelper => _repo;

		/// <summary>
		/// Assigned in initWyBus; it stays unassigned if that method catches an exception before
		/// construction.
		/// </summary>
		WyBus _wyBus;
		RepositoryHelper _repo;
		string _firmwarefolder;
		string _applicationFolder;
		/// <summary>
		/// When true, Init skips the domain check, so both domain flags stay false.
		/// </summary>
		public bool forcedUserMode;
		public static bool GermanCulture { get; set; } = false;
		/// <summary>
		/// Set only in Init from the Windows user domain name: true only on an exact match with one
		/// fixed domain name.
		/// </summary>
		public bool RunningOnCalsariaDomain;
		/// <summary>
		/// Set only in Init: true for the same exact match, or for a domain name that contains a
		/// second fixed name.
		/// </summary>
		public bool RunningOnCalsariaOrBrametraDomain;



		public static event EventHandler OnIsPublicChanged;

		private bool _showPublicOnly = true;
		private bool _showReleaseOnly = true;
		private bool _isBusy = false;
		private bool _downloadInProgress = false;


		public bool ShowPublicOnly
		{
			get { return _showPublicOnly; }
			set
			{
				// Assigning the current value does nothing; a real change starts a background
				// refresh that applies the new filter both to the choice of installed build and to
				// the repository query.
				if (_showPublicOnly != value)
				{
					_showPublicOnly = value;
					GetVersionsInBackground();
					OnIsPublicChanged?.Invoke(null, EventArgs.Empty);
				}
			}
		}

		public bool ShowReleaseOnly
		{
			get { return _showReleaseOnly; }
			set
			{
				// Same guard as ShowPublicOnly; this flag also decides whether the
				// getInstalledVersion methods may pick a non-release build.
				if (_showReleaseOnly != value)
				{
					_showReleaseOnly = value;
					GetVersionsInBackground();
					OnIsPublicChanged?.Invoke(null, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Static event with a null sender; handlers read IsBusy through Model.Instance.
		/// </summary>
		public static event EventHandler OnIsBusyChanged;

		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}
			set
			{
				// Raises the event only on a real change, so setting true twice notifies once.
				if (_isBusy != value)
				{
					_isBusy = value;
					OnIsBusyChanged?.Invoke(null, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Set around the install download only; DownloadAndSaveProduct does not touch it.
		/// </summary>
		public static event EventHandler OnDownloadInProgressChanged;

		public bool DownloadInProgress
		{
			get
			{
				return _downloadInProgress;
			}
			set
			{
				if (_downloadInProgress != value)
				{
					_downloadInProgress = value;
					OnDownloadInProgressChanged?.Invoke(null, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Raised twice per refresh: once after local versions and licenses are known, and again
		/// after the repository data is merged.
		/// </summary>
		public static event EventHandler OnApplicationVersionUpdated;


		private Model()
		{
		}

		#region initialization

		/// <summary>
		/// The order matters: the repository helper needs the firmware folder, cleanup needs the
		/// application folder, and getInstalledVersions must fill the dictionary before any license
		/// check indexes into it.
		/// </summary>
		public void Init(bool forcedUserMode)
		{
			this.forcedUserMode = forcedUserMode;

			initWyBus();

			// CreateDirectory also creates the missing intermediate folders of the path.
			_firmwarefolder = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Calsaria", "belsaLin", "firmware");
			if (!Directory.Exists(_firmwarefolder))
			{
				Directory.CreateDirectory(_firmwarefolder);
			}

			_applicationFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Calsaria", "belsaLin", "application");
			if (!Directory.Exists(_applicationFolder))
			{
				Directory.CreateDirectory(_applicationFolder);
			}

			_repo = new RepositoryHelper(_firmwarefolder);
			_repo.Init();

			try
			{
				// Both flags are reset first, so an exception in the domain lookup leaves them
				// false.
				RunningOnCalsariaOrBrametraDomain = false;
				RunningOnCalsariaDomain = false;

				if (!forcedUserMode)
				{
					string userDomainName = Environment.UserDomainName;
					if (!string.IsNullOrWhiteSpace(userDomainName))
					{
						// The comparison works on the lower-cased domain name, so case does not
						// matter; an empty or whitespace name leaves both flags false.
						RunningOnCalsariaOrBrametraDomain = userDomainName.ToLower() == "calsaria" || userDomainName.ToLower().Contains("brametra");
						RunningOnCalsariaDomain = userDomainName.ToLower() == "calsaria";
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("prepare non public settings failed: " + ex.Message);
				Log.Debug("prepare non public settings failed: " + ex.ToString());
			}

			// Reads local versions synchronously during Init; license and repository data arrive
			// later, from GuiLoaded.
			getInstalledVersions();
			cleanupApplicationDownloads();
		}

		/// <summary>
		/// Unlike GetVersionsInBackground, this does not reread installed versions, because Init
		/// has just done so. The DoWork lambda is async, so the worker treats the work as done at
		/// the first await, and the rest runs as a continuation.
		/// </summary>
		public void GuiLoaded()
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += async (sender, e) =>
			{
				IsBusy = true;
				checkCalsariaConnectLicense(true);
				OnApplicationVersionUpdated?.Invoke(null, EventArgs.Empty);
				await getVersionsFromRepositories();
				IsBusy = false;
				OnApplicationVersionUpdated?.Invoke(null, EventArgs.Empty);
			};
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Rereads installed versions first, so a changed ShowReleaseOnly also changes which local
		/// build is selected. IsBusy is cleared after the final event here, but before it in
		/// GuiLoaded.
		/// </summary>
		public void GetVersionsInBackground()
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += async (sender, e) =>
			{
				IsBusy = true;
				getInstalledVersions();
				checkCalsariaConnectLicense(true);
				OnApplicationVersionUpdated?.Invoke(null, EventArgs.Empty);
				await getVersionsFromRepositories();
				OnApplicationVersionUpdated?.Invoke(null, EventArgs.Empty);
				IsBusy = false;
			};
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Builds one entry per product. Products that share an executable reuse one reading: two
		/// editions are Clone calls on the SPEC3 reading, and CHART3 is a clone of the DYNAM3
		/// reading. The launcher's own entry comes from the executing assembly and is always marked
		/// as a release. Two products get entries with no path and no version.
		/// </summary>
		private void getInstalledVersions()
		{
			Log.Information("Start reading versions of installed applications");
			// Filled aside and published when complete, so a reader or another refresh never sees it half built.
			var applicationVersions = new Dictionary<SoftwareProduct, ComponentInfo>();
			ComponentInfo appVersion = new ComponentInfo(ApplicationType.belsaLin, SoftwareProduct.belsaLin, null, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
			appVersion.InstalledVersion.TypeOfBuild = TypeOfBuild.release;
			ComponentInfo specVersion = getInstalledVersionSpec();
			ComponentInfo dynamVersion = getInstalledVersionDynam();
			ComponentInfo plotVersion = getInstalledVersionPlot();
			ComponentInfo insertVersion = getInstalledVersionInsert();
			ComponentInfo sdkVersion = getInstalledVersionSdk();

			applicationVersions.Add(SoftwareProduct.belsaLin, appVersion);
			applicationVersions.Add(SoftwareProduct.calsariaELEMENTS3, specVersion.Clone(SoftwareProduct.calsariaELEMENTS3));
			applicationVersions.Add(SoftwareProduct.calsariaPROFESSIONAL3, specVersion.Clone(SoftwareProduct.calsariaPROFESSIONAL3));
			applicationVersions.Add(SoftwareProduct.calsariaSPEC3, specVersion);
			applicationVersions.Add(SoftwareProduct.calsariaCHART3, dynamVersion.Clone(SoftwareProduct.calsariaCHART3));
			applicationVersions.Add(SoftwareProduct.calsariaDYNAM3, dynamVersion);
			applicationVersions.Add(SoftwareProduct.calsariaPLOT, plotVersion);
			applicationVersions.Add(SoftwareProduct.calsariaINSERT3, insertVersion);
			applicationVersions.Add(SoftwareProduct.calsariaSDK3, sdkVersion);
			applicationVersions.Add(SoftwareProduct.LEDCrossConfig, new ComponentInfo(ApplicationType.LEDCrossConfig, SoftwareProduct.LEDCrossConfig, null, null));
			applicationVersions.Add(SoftwareProduct.calsariaUNIVERSAL, new ComponentInfo(ApplicationType.calsariaUNIVERSAL, SoftwareProduct.calsariaUNIVERSAL, null, null));

			this._applicationVersions = applicationVersions;
			Log.Information("Read versions finished");
		}

		/// <summary>
		/// HasFailed is reset at the start and set when the repository update returns false; in
		/// that case every entry keeps only its local data. Each later call writes into the shared
		/// dictionary that getInstalledVersions built, and the calls are awaited one after another.
		/// </summary>
		private async System.Threading.Tasks.Task getVersionsFromRepositories()
		{
			Log.Information("Start reading versions from repositories");
			HasFailed = false;
			var updateResult = await _repo.update(_showPublicOnly, _showReleaseOnly, null);
			if (updateResult is false)
			{
				HasFailed = true;
				return;
			}

			await _repo.UpdateApplicationComponentFromRepository(_applicationVersions, new List<SoftwareProduct> { SoftwareProduct.belsaLin });
			await _repo.UpdateApplicationComponentFromRepository(_applicationVersions, new List<SoftwareProduct> { SoftwareProduct.calsariaSPEC3, SoftwareProduct.calsariaPROFESSIONAL3, SoftwareProduct.calsariaELEMENTS3 });
			await _repo.UpdateApplicationComponentFromRepository(_applicationVersions, new List<SoftwareProduct> { SoftwareProduct.calsariaDYNAM3, SoftwareProduct.calsariaCHART3 });
			await _repo.UpdateApplicationComponentFromRepository(_applicationVersions, new List<SoftwareProduct> { SoftwareProduct.calsariaPLOT });
			await _repo.UpdateApplicationComponentFromRepository(_applicationVersions, new List<SoftwareProduct> { SoftwareProduct.calsariaINSERT3 });
			await _repo.UpdateApplicationComponentFromRepository(_applicationVersions, new List<SoftwareProduct> { SoftwareProduct.calsariaSDK3 });
			await _repo.UpdateApplicationComponentFromRepository(_applicationVersions, new List<SoftwareProduct> { SoftwareProduct.calsariaUNIVERSAL });

			Log.Information("Retrieving data from repositories is done");
		}
		#endregion

		#region semverHelper
		/// <summary>
		/// Probes one path for each TypeOfBuild value. The release build sits in the plain folder;
		/// every other build sits in a folder whose name carries the build name as a suffix. The
		/// version is parsed from the executable's file version resource.
		/// </summary>
		private ComponentInfo getInstalledVersionDynam()
		{
			List<ComponentInfo> installedversions = new List<ComponentInfo>();
			string fileName = "";
			foreach (TypeOfBuild tb in Enum.GetValues(typeof(TypeOfBuild)))
			{
				if (tb == TypeOfBuild.release)
				{
					fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Calsaria", "calsariaDYNAM3", "calsariaDYNAM.exe");
				}
				else
				{
					fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Calsaria", $"calsariaDYNAM3 {tb}", "calsariaDYNAM.exe");
				}
				if (File.Exists(fileName))
				{
					installedversions.Add(new ComponentInfo(ApplicationType.calsariaDYNAM3, SoftwareProduct.calsariaDYNAM3, fileName, Version.Parse(FileVersionInfo.GetVersionInfo(fileName).FileVersion))
					{
						InstalledVersion = { TypeOfBuild = tb }
					});
				}
			}

			// With nothing found, the entry has a null path and a null version, which StartProduct
			// treats as not installed.
			if (installedversions.Count == 0)
			{
				return new ComponentInfo(ApplicationType.calsariaDYNAM3, SoftwareProduct.calsariaDYNAM3, null, null);
			}

			// Picks the highest-version release build. For example, with release 3.2 and another
			// build 3.4 installed, this gives 3.2; with ShowReleaseOnly false, the next step gives
			// 3.4.
			ComponentInfo installedVersion = installedversions.OrderByDescending(c => c.InstalledVersion.Version).FirstOrDefault(c => c.InstalledVersion.TypeOfBuild == TypeOfBuild.release);
			if (_showReleaseOnly == false)
			{
				installedVersion = installedversions.OrderByDescending(c => c.InstalledVersion.Version).FirstOrDefault();
			}

			// Reached with null when only non-release builds are installed and ShowReleaseOnly is
			// true; the result is then reported as not installed.
			if (installedVersion == null || string.IsNullOrWhiteSpace(installedVersion.InstalledVersion.FilePath))
			{
				return new ComponentInfo(ApplicationType.calsariaDYNAM3, SoftwareProduct.calsariaDYNAM3, null, null);
			}

			return installedVersion;
		}
		/// <summary>
		/// Same probing and selection as getInstalledVersionDynam, with another folder and
		/// executable.
		/// </summary>
		private ComponentInfo getInstalledVersionInsert()
		{
			var installedversions = new List<ComponentInfo>();
			string fileName = "";
			foreach (TypeOfBuild tb in Enum.GetValues(typeof(TypeOfBuild)))
			{
				if (tb == TypeOfBuild.release)
				{
					fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Calsaria", "calsariaInsert3", "Wynsert.exe");
				}
				else
				{
					fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Calsaria", $"calsariaInsert3 {tb}", "Wynsert.exe");
				}

				if (File.Exists(fileName))
				{
					installedversions.Add(new ComponentInfo(ApplicationType.calsariaINSERT3, SoftwareProduct.calsariaINSERT3, fileName, Version.Parse(FileVersionInfo.GetVersionInfo(fileName).FileVersion))
					{
						InstalledVersion = { TypeOfBuild = tb }
					});
				}
			}

			if (installedversions.Count == 0)
			{
				return new ComponentInfo(ApplicationType.calsariaINSERT3, SoftwareProduct.calsariaINSERT3, null, null);
			}

			ComponentInfo installedVersion = installedversions.OrderByDescending(c => c.InstalledVersion.Version).FirstOrDefault(c => c.InstalledVersion.TypeOfBuild == TypeOfBuild.release);
			if (_showReleaseOnly == false)
			{
				installedVersion = installedversions.OrderByDescending(c => c.InstalledVersion.Version).FirstOrDefault();
			}

			if (installedVersion == null || string.IsNullOrWhiteSpace(installedVersion.InstalledVersion.FilePath))
			{
				return new ComponentInfo(ApplicationType.calsariaINSERT3, SoftwareProduct.calsariaINSERT3, null, null);
			}

			return installedVersion;
		}
		/// <summary>
		/// Same selection rules as the other probes, but the version comes from a JSON file instead
		/// of a file version resource.
		/// </summary>
		private ComponentInfo getInstalledVersionSdk()
		{
			var installedversions = new List<ComponentInfo>();
			string fileName = "";
			foreach (TypeOfBuild tb in Enum.GetValues(typeof(TypeOfBuild)))
			{
				if (tb == TypeOfBuild.release)
				{
					fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Calsaria", "calsariaSDK3", "calsariaSDK3_version.json");
				}
				else
				{
					fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Calsaria", $"calsariaSDK3 {tb}", "calsariaSDK3_version.json");
				}
				if (File.Exists(fileName))
				{
					var version_string = "";
					try
					{
						// Reads the sdk_version property as the version, and the doc property as a
						// path relative to the folder holding the JSON file. That combined path
						// becomes FilePath, so StartProduct opens it.
						using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(fileName)))
						{
							var root = doc.RootElement;
							version_string = root.GetProperty("sdk_version").GetString();
							var vers = Version.Parse(version_string);
							installedversions.Add(new ComponentInfo(ApplicationType.calsariaSDK3, SoftwareProduct.calsariaSDK3, Path.Combine(Path.GetDirectoryName(fileName), root.GetProperty("doc").GetString()), vers)
							{
								InstalledVersion = { TypeOfBuild = tb }
							});
						}
					}
					catch (FormatException)
					{
						Log.Error("Can not parse calsariaSDK version string " + version_string);
					}
					catch (Exception)
					{
						Log.Error("can not read calsariaSDK version file");
					}
				}
			}
			if (installedversions.Count == 0)
			{
				return new ComponentInfo(ApplicationType.calsariaSDK3, SoftwareProduct.calsariaSDK3, null, null);
			}
			ComponentInfo installedVersion = installedversions.OrderByDescending(c => c.InstalledVersion.Version).FirstOrDefault(c => c.InstalledVersion.TypeOfBuild == TypeOfBuild.release);
			if (_showReleaseOnly == false)
			{
				installedVersion = installedversions.OrderByDescending(c => c.InstalledVersion.Version).FirstOrDefault();
			}

			if (installedVersion == null || string.IsNullOrWhiteSpace(installedVersion.InstalledVersion.FilePath))
			{
				return new ComponentInfo(ApplicationType.calsariaSDK3, SoftwareProduct.calsariaSDK3, null, null);
			}
			return installedVersion;
		}
		/// <summary>
		/// Same probing and selection as getInstalledVersionDynam, with another folder and
		/// executable.
		/// </summary>
		private ComponentInfo getInstalledVersionPlot()
		{
			var installedversions = new List<ComponentInfo>();
			string fileName = "";
			foreach (TypeOfBuild tb in Enum.GetValues(typeof(TypeOfBuild)))
			{
				if (tb == TypeOfBuild.release)
				{
					fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Calsaria", "calsariaPLOT3", "calsariaWEBVIEW.exe");
				}
				else
				{
					fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Calsaria", $"calsariaPLOT3 {tb}", "calsariaWEBVIEW.exe");
				}
				if (File.Exists(fileName))
				{
					installedversions.Add(new ComponentInfo(ApplicationType.calsariaPLOT, SoftwareProduct.calsariaPLOT, fileName, Version.Parse(FileVersionInfo.GetVersionInfo(fileName).FileVersion))
					{
						InstalledVersion = { TypeOfBuild = tb }
					});
				}
			}

			if (installedversions.Count == 0)
			{
				return new ComponentInfo(ApplicationType.calsariaPLOT, SoftwareProduct.calsariaPLOT, null, null);
			}

			ComponentInfo installedVersion = installedversions.OrderByDescending(c => c.InstalledVersion.Version).FirstOrDefault(c => c.InstalledVersion.TypeOfBuild == TypeOfBuild.release);
			if (_showReleaseOnly == false)
			{
				installedVersion = installedversions.OrderByDescending(c => c.InstalledVersion.Version).FirstOrDefault();
			}

			if (installedVersion == null || string.IsNullOrWhiteSpace(installedVersion.InstalledVersion.FilePath))
			{
				return new ComponentInfo(ApplicationType.calsariaPLOT, SoftwareProduct.calsariaPLOT, null, null);
			}

			return installedVersion;
		}
		/// <summary>
		/// Same probing and selection as getInstalledVersionDynam.
		/// </summary>
		private ComponentInfo getInstalledVersionSpec()
		{
			var installedversions = new List<ComponentInfo>();

			foreach (TypeOfBuild tb in Enum.GetValues(typeof(TypeOfBuild)))
			{
				var fileName = "";
				if (tb == TypeOfBuild.release)
				{
					fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Calsaria", "calsariaSPEC3", "Calsaria.Mts.App.exe");
				}
				else
				{
					fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Calsaria", $"calsariaSPEC3 {tb}", "Calsaria.Mts.App.exe");
				}

				if (File.Exists(fileName))
				{
					installedversions.Add(new ComponentInfo(ApplicationType.calsariaSPEC3, SoftwareProduct.calsariaSPEC3, fileName, Version.Parse(FileVersionInfo.GetVersionInfo(fileName).FileVersion))
					{
						InstalledVersion = { TypeOfBuild = tb }
					});
				}
			}

			if (installedversions.Count == 0)
			{
				return new ComponentInfo(ApplicationType.calsariaSPEC3, SoftwareProduct.calsariaSPEC3, null, null);
			}

			ComponentInfo installedVersion = installedversions.OrderByDescending(c => c.InstalledVersion.Version).FirstOrDefault(c => c.InstalledVersion.TypeOfBuild == TypeOfBuild.release);
			if (_showReleaseOnly == false)
			{
				installedVersion = installedversions.OrderByDescending(c => c.InstalledVersion.Version).FirstOrDefault();
			}

			if (installedVersion == null || string.IsNullOrWhiteSpace(installedVersion.InstalledVersion.FilePath))
			{
				return new ComponentInfo(ApplicationType.calsariaSPEC3, SoftwareProduct.calsariaSPEC3, null, null);
			}

			return installedVersion;
		}
		#endregion

		#region License handling
		/// <summary>
		/// When the bus is reported unavailable, the license list stays empty, so each checked
		/// product ends up NotValid with no expiry date.
		/// </summary>
		private void checkCalsariaConnectLicense(bool calsariaConnectAvailable)
		{
			var licenses = new List<CalsariaLicense>();

			if (calsariaConnectAvailable)
			{
				// Passes a wildcard to the bus and keeps whatever list it returns.
				licenses = _wyBus.GetLicense("*");
			}
			checkLicense(new List<string> { Model.calsariaCONNECTLicenses.ProductCode_calsariaSPEC }, SoftwareProduct.calsariaSPEC3, licenses);
			// Editions accept licenses of higher tiers: PROFESSIONAL3 accepts its own code or the
			// SPEC code, and ELEMENTS3 accepts any of three codes.
			checkLicense(new List<string> { Model.calsariaCONNECTLicenses.ProductCode_calsariaPROFESSIONAL, Model.calsariaCONNECTLicenses.ProductCode_calsariaSPEC }, SoftwareProduct.calsariaPROFESSIONAL3, licenses);
			checkLicense(new List<string> { Model.calsariaCONNECTLicenses.ProductCode_calsariaELEMENTS, Model.calsariaCONNECTLicenses.ProductCode_calsariaPROFESSIONAL, Model.calsariaCONNECTLicenses.ProductCode_calsariaSPEC }, SoftwareProduct.calsariaELEMENTS3, licenses);
			checkLicense(new List<string> { Model.calsariaCONNECTLicenses.ProductCode_calsariaPLOT }, SoftwareProduct.calsariaPLOT, licenses);
			checkLicense(new List<string> { Model.calsariaCONNECTLicenses.ProductCode_calsariaDYNAM }, SoftwareProduct.calsariaDYNAM3, licenses);
			checkLicense(new List<string> { Model.calsariaCONNECTLicenses.ProductCode_calsariaCHART }, SoftwareProduct.calsariaCHART3, licenses);
			checkLicense(new List<string> { Model.calsariaCONNECTLicenses.ProductCode_calsariaINSERT }, SoftwareProduct.calsariaINSERT3, licenses);
		}

		/// <summary>
		/// Resets the entry to NotValid with no date, then copies state and expiry from the first
		/// license in the list whose Application matches any listed code. The match follows the
		/// order of the license list, not the order of the codes.
		/// </summary>
		void checkLicense(List<string> licenseTypes, SoftwareProduct softwareProduct, List<CalsariaLicense> licenses)
		{
			var component = _applicationVersions[softwareProduct];
			try
			{
				component.LicenseState = WyBusLicenseState.NotValid;
				component.LicenseExpiryDate = default;
				CalsariaLicense license = licenses.Find(p => licenseTypes.Contains(p.Application));

				if (license != null)
				{
					component.Product = softwareProduct;
					component.LicenseState = license.State;

					// An EndTime at DateTime.MinValue, or more than 200 years ahead, is treated as
					// no expiry date. For example, DateTime.MaxValue leaves the date at default
					// and logs the license as OK if it is valid.
					if (license.EndTime > DateTime.MinValue && license.EndTime < DateTime.Now.AddYears(200))
					{
						component.LicenseExpiryDate = license.EndTime;
						if (component.LicenseState == WyBusLicenseState.Valid)
						{
							Log.Information($"License of product {softwareProduct} is OK and ends at {component.LicenseExpiryDate}");
						}
						else
						{
							Log.Information($"License of product {softwareProduct} is Expired at {component.LicenseExpiryDate}");
						}
					}
					else
					{
						component.LicenseExpiryDate = default;
						if (component.LicenseState == WyBusLicenseState.Valid)
						{
							Log.Information($"License of product {softwareProduct} is OK");
						}
					}
				}
				else
				{
					Log.Information($"License of product {softwareProduct} is not valid");
				}
			}
			catch (Exception ex)
			{
				Utilities.ExceptionReport($"getting license {softwareProduct} failed", ex);
			}
		}
		#endregion

		#region command handling


		/// <summary>
		/// Downloads the installer into the application folder, which cleanupApplicationDownloads
		/// later prunes. The installer is started and then the launcher shuts down. Shutdown goes
		/// through the UI thread because this code runs on the worker.
		/// </summary>
		public void DownloadAndInstallProduct(ApplicationType application, IProgress<uint> progress)
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += async (sender, e) =>
			{
				Log.Information("Start download and install application " + application.ToString());
				DownloadInProgress = true;
				var fileName = await _repo.DownloadApplicationFile(application.ToString(), progress, _showPublicOnly, _showReleaseOnly, _applicationFolder);
				DownloadInProgress = false;
				// Resets the progress to 0 whether or not the download returned a file.
				progress.Report(0);
				// A null file name means nothing is launched and the launcher stays open.
				if (fileName != null)
				{
					Process.Start(
					  new ProcessStartInfo()
					  {
						  FileName = fileName,
						  UseShellExecute = false,
						  CreateNoWindow = false,
						  RedirectStandardOutput = true,
						  WindowStyle = ProcessWindowStyle.Normal
					  }
					);

					Utilities.RunOnUIThread(() => { Application.Current.Shutdown(); });
				}
			};
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Asks for a target folder first. On cancel it reports 100 so the caller's progress
		/// display completes; on OK it downloads into the chosen folder without installing.
		/// </summary>
		public void DownloadAndSaveProduct(Window owner, ApplicationType application, IProgress<uint> progress)
		{
			var dialog = new CommonOpenFileDialog()
			{
				IsFolderPicker = true,
				InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
				Title = belsaLin.Resources.Strings.lbTargetFolder
			};
			if (dialog.ShowDialog(owner) == CommonFileDialogResult.Ok)
			{
				BackgroundWorker worker = new BackgroundWorker();
				worker.DoWork += async (sender, e) =>
				{
					Log.Information("Start download and save application " + application.ToString() + " to " + dialog.FileName);
					await _repo.DownloadApplicationFile(application.ToString(), progress, _showPublicOnly, _showReleaseOnly, dialog.FileName);
				};
				worker.RunWorkerAsync();
			}
			else
			{
				progress.Report(100);
			}
		}

		/// <summary>
		/// FilePath is null for entries that were built as not installed. Shell execute is used,
		/// with the working directory set to the folder of the file, so a non-executable path such
		/// as the SDK document opens with its associated program.
		/// </summary>
		public void StartProduct(SoftwareProduct product, bool closeMainApp = true)
		{
			try
			{
				Log.Information($"Start product {product}");
				var component = _applicationVersions[product];
				if (component.InstalledVersion.FilePath == null)
				{
					Log.Information($"can not start product {product} because it is not installed");
					return;
				}

				Process myProcess = new Process();
				myProcess.StartInfo.FileName = component.InstalledVersion.FilePath;
				myProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(component.InstalledVersion.FilePath);
				myProcess.StartInfo.UseShellExecute = true;
				myProcess.StartInfo.Arguments = component.StartArguments;
				myProcess.Start();
				// Pass false to keep the launcher running after the product starts.
				if (closeMainApp)
				{
					Application.Current.Shutdown();
				}
			}
			catch (Exception ex)
			{
				Utilities.ExceptionReport($"start product {product}  has failed", ex);
			}
		}

		/// <summary>
		/// Fills the settings with the firmware folder and the advanced flag, loads the stored
		/// values, and then shows the explorer modally with the shared bus.
		/// </summary>
		public void openCalsariaExplorer(bool advanced)
		{
			try
			{
				var settings = new calsariaExplorerAppSettings();
				settings.FirmwareFilesFolder = _firmwarefolder;
				settings.AdvancedEnabled = advanced;
				settings.Load();

				var calsariaExplorer = new calsariaEXPLORER3.calsariaExplorerWindow();
				calsariaExplorer.Initialize(settings, _wyBus);
				calsariaExplorer.ShowDialog();
			}
			catch (Exception ex)
			{
				Utilities.ExceptionReport("start of calsariaEXPLORER has failed", ex);
			}
		}

		public void openCalsariaLicense()
		{
			try
			{
				// The license view gets two sources: one backed by the shared bus and one for a
				// dongle.
				var licenseForm = new ixvaDor.CalsariaLicenseView();

				var repositories = new List<ixvaDor.Repository.ICalsariaLicenseRepository>()
				{
					new ixvaDor.Repository.CalsariaConnectLicenseRepository(_wyBus),
					new ixvaDor.Repository.CalsariaDinkeyDongleRepository()
				};

				licenseForm.Initialize(repositories);
				licenseForm.ShowDialog();
			}
			catch (Exception ex)
			{
				Utilities.ExceptionReport("start of calsariaLICENSE has failed", ex);
			}
		}


		/// <summary>
		/// Reset at the start of each repository read and set when the repository update fails.
		/// </summary>
		public bool HasFailed { get; set; }


		#endregion


		/// <summary>
		/// Lists the .exe files in the application folder, newest first, and skips the newest five.
		/// Of the rest, it deletes only those last written before the cutoff. For example, with
		/// eight files, only the three oldest are candidates, and each is deleted only if it is
		/// older than two months.
		/// </summary>
		protected void cleanupApplicationDownloads()
		{
			var cutoffDate = DateTime.Now.AddMonths(-cleanupPreserverMonth);

			if (!Directory.Exists(_applicationFolder))
				return;

			FileInfo[] files;
			try
			{
				files = new DirectoryInfo(_applicationFolder).GetFiles("*.exe")
					.OrderByDescending(f => f.LastWriteTime)
					.ToArray();
			}
			catch
			{
				return;
			}

			foreach (var file in files.Skip(cleanupPreserverMinCount).Where(f => f.LastWriteTime < cutoffDate))
			{
				// A file that cannot be deleted is left in place, and the loop goes on.
				try { file.Delete(); }
				catch (IOException) { }
				catch (UnauthorizedAccessException) { }
			}
		}


		#region wybus

		/// <summary>
		/// Makes sure an empty ini file exists before the bus reads it. The bus instance is named
		/// after the entry assembly, and its log messages are forwarded to Serilog.
		/// </summary>
		public void initWyBus()
		{
			try
			{
				string filePath = System.IO.Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				"Calsaria", "belsaLin", "config", "wybus.ini"
				);

				if (!File.Exists(filePath))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(filePath));
					File.Create(filePath).Dispose();
				}


				WyBusConfig config = new WyBusConfig();
				config.iniFile = filePath;
				config.instanceName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
				config.maxSizeKb = 512;
				config.syncLogging = true;
				config.onLogMessage = delegate (ELogLevel lv, string message)
				{
					// Any level not listed below is logged as Information.
					var plv = Serilog.Events.LogEventLevel.Information;
					switch (lv)
					{
						case ELogLevel.eLog_Verbose: plv = Serilog.Events.LogEventLevel.Verbose; break;
						case ELogLevel.eLog_Debug: plv = Serilog.Events.LogEventLevel.Debug; break;
						case ELogLevel.eLog_Info: plv = Serilog.Events.LogEventLevel.Information; break;
						case ELogLevel.eLog_Warning: plv = Serilog.Events.LogEventLevel.Warning; break;
						case ELogLevel.eLog_Error: plv = Serilog.Events.LogEventLevel.Error; break;
					}

					Log.Logger.Write(plv, message);
				}; _wyBus = new WyBus(config);

				// Only devices of the two Dragon types, in the Connected, Disconnected or Error
				// states, trigger a new license check on the UI thread. Any state other than
				// Connected passes false, which marks every checked product NotValid.
				_wyBus.OnDeviceConnectionState += delegate (CalsariaDevice device, EDeviceConnectionState status, EDeviceConnectionState prevStatus)
				{
					if (device.DeviceType == EDeviceType.Dragon || device.DeviceType == EDeviceType.DragonDetection)
					{
						if (status == EDeviceConnectionState.Connected ||
							status == EDeviceConnectionState.Disconnected ||
							status == EDeviceConnectionState.Error)
						{
							Utilities.RunOnUIThread(() =>
							{
								checkCalsariaConnectLicense(status == EDeviceConnectionState.Connected);
								OnDownloadInProgressChanged?.Invoke(null, EventArgs.Empty);
								OnApplicationVersionUpdated?.Invoke(null, EventArgs.Empty);
							});
						}
					}
				};
			}
			catch (Exception ex)
			{
				Utilities.ExceptionReport("initialize wyBus failed", ex);
			}
		}



		/// <summary>
		/// Lazy&lt;T&gt; defaults to thread-safe creation, so concurrent first calls to Instance
		/// still build a single Model.
		/// </summary>
		private static readonly Lazy<Model> _instance =
		   new Lazy<Model>(() => new Model());

		public static Model Instance => _instance.Value;


		/// <summary>
		/// Product codes that checkLicense compares with the Application field of each bus license.
		/// </summary>
		public class calsariaCONNECTLicenses
		{
			public const string ProductCode_calsariaDYNAM = "029-DYNAM";
			public const string ProductCode_calsariaCHART = "029-CHART";
			public const string ProductCode_calsariaINSERT = "029-INSERT";

			public const string ProductCode_calsariaELEMENTS = "029-ELEMENTS";
			public const string ProductCode_calsariaPROFESSIONAL = "029-PROF";
			public const string ProductCode_calsariaSPEC = "029-SPEC";

			public const string ProductCode_calsariaPLOT = "calsariaPLOT";
		}


		/// <summary>
		/// Stores the explorer settings in the application Settings. Load casts each stored value,
		/// so a missing setting or one of another type throws, and openCalsariaExplorer then
		/// reports the error.
		/// </summary>
		class calsariaExplorerAppSettings : calsariaEXPLORER3.calsariaExplorerSettings
		{
			public override void Load()
			{
				SelectedProtocols = (int)Properties.Settings.Default["selectedProtocols"];
				StdAddressStart = (int)Properties.Settings.Default["StdAddressStart"];
				StdAddressEnd = (int)Properties.Settings.Default["StdAddressEnd"];
				ExtAddressStart = (int)Properties.Settings.Default["ExtAddressStart"];
				ExtAddressEnd = (int)Properties.Settings.Default["ExtAddressEnd"];
				TunneledWyDcpEnabled = (bool)Properties.Settings.Default["TunneledWyDcpEnabled"];
			}

			public override void Save()
			{
				// The values are written to the settings first; the Save call below persists them.
				Properties.Settings.Default["selectedProtocols"] = SelectedProtocols;
				Properties.Settings.Default["StdAddressStart"] = StdAddressStart;
				Properties.Settings.Default["StdAddressEnd"] = StdAddressEnd;
				Properties.Settings.Default["ExtAddressStart"] = ExtAddressStart;
				Properties.Settings.Default["ExtAddressEnd"] = ExtAddressEnd;
				Properties.Settings.Default["TunneledWyDcpEnabled"] = TunneledWyDcpEnabled;
				Properties.Settings.Default.Save();
			}
		}
		#endregion
	}
}
