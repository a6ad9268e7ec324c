/*
 * Wraps two repository clients, one for firmware and one for applications, which share one static
 * HttpClient with a 5-second timeout. Init creates the clients and has to run before the other
 * methods. update syncs firmware into the firmware folder and caches the newest application
 * components in _applicationComponents; UpdateApplicationComponentFromRepository reads that cache
 * to fill ComponentInfo entries, and DownloadApplicationFile refills it when it is empty. In
 * update, DownloadApplicationFile and the two lookup methods, errors are logged through
 * ErrorReport and turned into false, null or unchanged data instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using dalneRel;

namespace belsaLin
{
    public class RepositoryHelper
    {
        private string _firmwareFolder;
        /// <summary>
        /// Static, so every instance reuses the first client created, including its 5-second
        /// timeout.
        /// </summary>
        private static HttpClient _client;
        /// <summary>
        /// Newest application components; null until update or DownloadApplicationFile fills it.
        /// </summary>
        private List<Component> _applicationComponents;

        public RepositoryHelper(string firmwareFolder)
        {
            _firmwareFolder = firmwareFolder;
        }

        public DalneRel ApplicationRepo { get; set; }
        public DalneRel FirmwareRepo { get; set; }

        public string FirmwareFolder { get => _firmwareFolder; }

        public void Init()
        {
            if (_client == null)
            {
                _client = new HttpClient
                {
                    Timeout = TimeSpan.FromSeconds(5),
                };
            }

            // Both clients are recreated on each Init call but keep sharing the same HttpClient.
            FirmwareRepo = DalneRel.GetRepoClient("firmware", _client);
            ApplicationRepo = DalneRel.GetRepoClient("application", _client);
        }

        /// <summary>
        /// Returns false when the firmware sync or the fetch of the newest application components
        /// fails.
        /// </summary>
        public async Task<bool> update(bool showPublicOnly, bool showReleaseOnly, IProgress<uint> syncFirmwareProgress)
        {
            // Without showReleaseOnly the filter is alpha, which accepts every build type.
            VersionTypeFilter versionFilter = (showReleaseOnly == true) ? new VersionTypeFilter(TypeOfBuild.release) : new VersionTypeFilter(TypeOfBuild.alpha);

            // The firmware sync runs first; if it throws, the application list is not fetched and
            // the earlier cache stays as it was.
            try
            {
                //-- get firmware-component contents ---------------------------------------------------
                await FirmwareRepo.SyncComponents(FirmwareFolder, !showPublicOnly, versionFilter, true, syncFirmwareProgress);
                //-- get firmware-component contents ---------------------------------------------------
                _applicationComponents = await ApplicationRepo.GetNewest(showPublicOnly, versionFilter);
            }
            catch (Exception ex)
            {
                // Only the message and the exception type name are logged, not the stack trace.
                ErrorReport("error while sync: " + ex.Message + " (" + ex.GetType().ToString(), false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Downloads the first listed file of the named component into targetPath and returns its
        /// full path, or null on failure. Progress is reported as 1 at the start and 100 after the
        /// download. The component is found by exact name, but old files are matched more loosely.
        /// </summary>
        public async Task<string> DownloadApplicationFile(string component, IProgress<uint> progress, bool showPublicOnly, bool showReleaseOnly, string targetPath)
        {
            progress.Report(1);
            if (System.IO.Directory.Exists(targetPath) == false)
            {
                // create directory if not existing
                System.IO.Directory.CreateDirectory(targetPath);
            }
            else
            {
                // delete previous installation file of component in working directory
                foreach (string deleteFile in System.IO.Directory.GetFiles(targetPath, "*.*", System.IO.SearchOption.AllDirectories).ToList().Where(c => (Path.GetFileName(c).ToLower().Contains(component.ToLower()))).ToList())
                {
                    try
                    {
                        System.IO.File.Delete(deleteFile);
                    }
                    catch (Exception ex)
                    {
                        ErrorReport("deleting previous downloads has failed: " + ex.Message, false);
                        return null;
                    }
                }
            }

            //-- get application component contents ---------------------------------------------------
            if (_applicationComponents == null || _applicationComponents.Count == 0)
            {
                VersionTypeFilter versionFilter = (showReleaseOnly == true) ? new VersionTypeFilter(TypeOfBuild.release) : new VersionTypeFilter(TypeOfBuild.alpha);
                try
                {
                    _applicationComponents = await ApplicationRepo.GetNewest(showPublicOnly, versionFilter);
                }
                catch (Exception ex)
                {
                    ErrorReport("component download has failed! " + ex.Message, false);
                    return null;
                }
            }

            if (_applicationComponents != null && _applicationComponents.Any(c => c.Name == component))
            {
                Component com = _applicationComponents.First(c => c.Name == component);
                // A component with an empty Versions list falls through to the final return null
                // without any log entry.
                if (com.Versions.Any())
                {
                    string filePath = Path.Combine(targetPath, com.Versions[0].Filename);
                    try
                    {
                        await ApplicationRepo.DownloadFile(targetPath, com.Versions[0].Filename, progress);
                    }
                    catch (Exception ex)
                    {
                        ErrorReport("component download has failed! " + ex.Message, false);
                        return null;
                    }
                    // 100 is reported before the file is checked, so progress can read complete on
                    // a call that returns null.
                    progress.Report(100);

                    // Checking the disk after the download makes a download that completed without
                    // writing the file yield null as well.
                    if (File.Exists(filePath))
                    {
                        return filePath;
                    }
                    else
                    {
                        ErrorReport("component download has failed! Installer of " + component + " not exists. Path " + filePath, false);
                        return null;
                    }
                }
            }
            else
            {
                ErrorReport("component download has failed! Component " + component + " not found in calsariaREPOSITORY!", false);
                return null;
            }

            //-- get application component contents ---------------------------------------------------

            return null;
        }

        /// <summary>
        /// Copies data for the main product, productVariants[0], into the ComponentInfo of every
        /// variant: installed-version metadata looked up by the installed version number, then
        /// latest-version data from the cache that update fills. It returns an empty string in
        /// every case. An empty productVariants list makes the index throw, which the catch logs.
        /// </summary>
        public async Task<string> UpdateApplicationComponentFromRepository(Dictionary<SoftwareProduct, ComponentInfo> applications, List<SoftwareProduct> productVariants)
        {
            try
            {
                //-- get application component contents ---------------------------------------------------
                ComponentInfo mainApplication = applications[productVariants[0]];

                if (mainApplication.InstalledVersion.Version != null)
                {
                    SoftwareProduct product = mainApplication.Product;
                    // The version goes in as Version.ToString, e.g. a Version of 1.2.3 is looked
                    // up as "1.2.3".
                    Component installedComponentVersion = await GetVersionForApplicationComponent(product.ToString(), mainApplication.InstalledVersion.Version.ToString());
                    // A null result, from a failed lookup or from GetComponentInfo, skips the
                    // installed-version update for all variants.
                    if (installedComponentVersion != null)
                    {
                        foreach (SoftwareProduct p in productVariants)
                        {
                            ComponentInfo application = applications[p];
                            // Every variant receives the main product's values, so all variants
                            // end up with the same ArtNr, dates and URLs.
                            application.ArtNr = installedComponentVersion.ArtNr;
                            application.InstalledVersion.ReleaseDate = installedComponentVersion.Versions[0].ReleaseDate;
                            if (string.IsNullOrEmpty(installedComponentVersion.Versions[0].ReleaseNotesFilename))
                                application.InstalledVersion.ReleaseNotesUrl = null;
                            else
                                application.InstalledVersion.ReleaseNotesUrl = $"{ApplicationRepo.Config.ApiHost}/{installedComponentVersion.Versions[0].ReleaseNotesFilename}";
                        }
                    }
                }

                // If update has never filled the cache, _applicationComponents is null here and
                // the lookup throws into the catch, leaving the latest versions unchanged.
                Component newestApplication = _applicationComponents.FirstOrDefault(c => c.Name == mainApplication.Product.ToString());
                if (newestApplication != null && newestApplication.Versions != null && newestApplication.Versions.Count != 0)
                {
                    ComponentEntry entry = newestApplication.Versions.FirstOrDefault();
                    if (entry != null)
                    {
                        foreach (SoftwareProduct p in productVariants)
                        {
                            ComponentInfo application = applications[p];
                            application.LatestAvailableVersion.TypeOfBuild = entry.VersionType;
                            // Version.Parse throws on a string it cannot read; the catch logs
                            // that, and the variants after the first keep their old data.
                            application.LatestAvailableVersion.Version = Version.Parse(entry.ComponentVersion);
                            application.LatestAvailableVersion.ReleaseDate = entry.ReleaseDate;
                            if (string.IsNullOrEmpty(entry.ReleaseNotesFilename))
                                application.LatestAvailableVersion.ReleaseNotesUrl = null;
                            else
                                application.LatestAvailableVersion.ReleaseNotesUrl = $"{ApplicationRepo.Config.ApiHost}/{entry.ReleaseNotesFilename}";
                        }
                    }
                }
                //-- get application component contents ---------------------------------------------------
            }
            catch (Exception ex)
            {
                ErrorReport("error getting newest application version: " + ex.Message, false);
            }

            return string.Empty;
        }

        public async Task<Component> GetVersionForApplicationComponent(string component, string version)
        {
            //-- get application component contents ---------------------------------------------------

            //get component
            Component application;

            try
            {
                application = await ApplicationRepo.GetComponentInfo(component, version, "_");
            }
            catch (Exception ex)
            {
                // The error is swallowed and null returned, so callers see failure and a missing
                // component the same way.
                ErrorReport("error getting application version: " + ex.Message, false);
                application = null;
            }

            return application;
            //-- get application component contents ----------------------------------------
        }

        /// <summary>
        /// Gets all components from repository (excluding boot loader), but just includes the highest installed component version.
        /// </summary>
        /// <returns></returns>
        public async Task<List<FullComponentInfo>> GetFirmwareReport()
        {
            // There is no report until a firmware sync has succeeded.
            if (!File.Exists(Path.Combine(_firmwareFolder, "report.json")))
                return new List<FullComponentInfo>();
            List<FullComponentInfo> infos = await FirmwareRepo.ReadReport(_firmwareFolder);

            // Groups by ArtNr and Revision and keeps the entry with the highest parsed
            // ComponentVersion; for "1.9.0" and "1.10.0" numeric comparison keeps "1.10.0", where
            // a plain string sort would keep "1.9.0". A version string Version.Parse cannot read
            // makes this throw to the caller.
            return infos.GroupBy(x => new { x.ArtNr, x.Revision }).Select(g => g.OrderBy(x => Version.Parse(x.ComponentVersion)).Last()).ToList();
        }

        /// <summary>
        /// Writes the message at both Error and Debug level; it throws a plain Exception with the
        /// same message only when throwException is true, and every call in this class passes
        /// false.
        /// </summary>
        public static void ErrorReport(string msg, bool throwException = false)
        {
            Serilog.Log.Error(msg);
            Serilog.Log.Debug(msg);

            if (throwException)
            {
                throw new Exception(msg);
            }
        }
    }
}
