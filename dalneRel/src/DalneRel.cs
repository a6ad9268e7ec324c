/*
 * Keeps a local folder in step with a remote component repository described by a signed JSON
 * manifest. Manifest-based operations first call GetManifestFromRemote, which checks an RSA
 * signature over the SHA-256 hex of the manifest text before parsing it into a Component list.
 * SyncComponents filters the manifest entries by build type and visibility. It downloads missing
 * or mismatching files through the private DownloadFile, which verifies each file's SHA-256 before
 * writing it, optionally deletes leftover files, and then writes report.json. ReadReport reads
 * that file back under the same static semaphore, and GetRepoClient builds an instance from a
 * config file or from a JSON resource embedded in the assembly.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Serilog;
using System.Collections.Specialized;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;

namespace dalneRel
{
	/// <summary>
	/// Build maturity levels; GetNewest sends the numeric value (alpha 0, beta 1, rc 2) as the
	/// typeofbuild query parameter and never sends release itself.
	/// </summary>
	public enum TypeOfBuild
	{
		alpha,
		beta,
		rc,
		release
	}

	/// <summary>
	/// Client for one repository, holding its DownloadConfig and the caller-supplied HttpClient
	/// used for every manifest, query and file request.
	/// </summary>
	public class DalneRel
	{
		public DalneRel(DownloadConfig config, HttpClient httpClient)
		{
			_config = config;
			_httpClient = httpClient;
		}

        public HttpClient HttpClient => _httpClient;
        public DownloadConfig Config => _config;

        /// <summary>
        /// Logs every top-level file whose extension is .wyf, .exe or .pdf, compared in lower case,
        /// together with its uppercase SHA-256 hex; each file is read fully into memory to hash it.
        /// </summary>
        public void DumpLocalFile(string localFolder)
		{
            List<string> extList = new List<string>() { ".wyf", ".exe", ".pdf" };
            Log.Information("local file list:");
            foreach (var f in Directory.GetFiles(localFolder))
            {
                if (extList.Contains(Path.GetExtension(f).ToLower()))
                {
                    Log.Information("   - " + f + ", " + CreateFileCheckSum(f));
                }
            }
        }

        /// <summary>
        /// Returns the manifest it just logged, so a caller can reuse it without downloading and
        /// verifying it a second time.
        /// </summary>
        public async Task<List<Component>> DumpManifest(bool extendedInfo)
        {
			var remoteManifest = await GetManifestFromRemote();

            DumpManifest(remoteManifest, extendedInfo);

            return remoteManifest;
		}

        /// <summary>
        /// get latest of each component
        /// </summary>
        public async Task<List<Component>> GetNewest(bool publicOnly, VersionTypeFilter? versionTypeFilter, string? revisionOption = null)
        {
            try
            {
                var urlBuilder = new UriBuilder(_config.ApiHost + "/newest");
                // The collection returned by ParseQueryString renders itself as an encoded
                // key=value&... string, so it serves as the query builder assigned back at the
                // end.
                NameValueCollection paramsList = System.Web.HttpUtility.ParseQueryString(urlBuilder.Query);

                // Repositories whose name contains "firmware" in any case must send a revision,
                // and it is upper-cased first, so "b2" is sent as "B2".
                if (_config.Name.ToLower().Contains("firmware"))
                {
                    if ((String.IsNullOrWhiteSpace(revisionOption)))
                    {
                        throw new DalneRelException("invalid firmware revision option");
                    }
                    paramsList["revision"] = revisionOption.ToUpper();
                }

                // With publicOnly true no isPublic parameter is sent at all; only false adds
                // isPublic=False.
                if (!publicOnly)
                {
                    paramsList["isPublic"] = bool.FalseString;
                }

                // A null filter or a release filter sends no typeofbuild; a beta filter sends
                // typeofbuild=1.
                if (versionTypeFilter != null && versionTypeFilter.BuildType != TypeOfBuild.release)
                {
                    paramsList["typeofbuild"] = ((int)versionTypeFilter.BuildType).ToString();
                }

                urlBuilder.Query = paramsList.ToString();

                var result = await HttpClient.GetStringAsync(urlBuilder.Uri);

                // A blank response falls through to the empty list at the end; JSON property names
                // are matched case-insensitively here.
                if (!String.IsNullOrWhiteSpace(result)) 
                {
                    return JsonSerializer.Deserialize<List<Component>>(result, new JsonSerializerOptions() { PropertyNameCaseInsensitive = true });
                }
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown unchanged, so callers still see the
                // original exception type and stack.
                Log.Logger.Error(e.ToString());
                throw;
            }
            return new List<Component>();
        }
        
        /// <summary>
        /// get all New component - e.g. when it is a firmware component needs online information about its revisions
        /// </summary>
        public async Task<List<Component>> GetAllNewest()
        {
            // Builds at most one entry per manifest component for normal repositories, and one per
            // distinct revision of each component for firmware repositories.
            List<Component> result = new List<Component>();
            var manifest = await GetManifestFromRemote();
            foreach (var item in manifest)
            {
                if (_config.Name.ToLower().Contains("firmware"))
                {
                    // Revisions are tracked per component, so two components that share revision B
                    // each query the server for B.
                    List<string> checkedRevision = new List<string>();
                    foreach (var x in item.Versions) {
                        if (!checkedRevision.Contains(x.Revision))
                        {
                            checkedRevision.Add(x.Revision);
                            // query server only one firmware of a specific revision
                            var neededFirmwares = await GetNewest(true, new VersionTypeFilter(TypeOfBuild.alpha), x.Revision);
                            // The server returns the newest entries across components; only the
                            // first one whose name equals the current manifest item is kept.
                            foreach (var fwItem in neededFirmwares)
                            {
                                if (fwItem.Name == item.Name)
                                {
                                    result.Add(fwItem);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // normal components
                    var neededFirmwares = await GetNewest(true, null, null);
                    // The same public, unfiltered query runs for each manifest item, and only the
                    // matching component is taken from its result.
                    foreach (var fwItem in neededFirmwares)
                    {
                        if (fwItem.Name == item.Name)
                        {
                            result.Add(fwItem);
                            break;
                        }
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// get component entry from manifest by name and version
        /// </summary>
        public async Task<Component> GetComponentInfo(string component, string version, string revision)
        {
			// Fetches and verifies the manifest on every call, then matches the component by name
			// or article number.
			var remoteManifest = await GetManifestFromRemote();

            return GetComponentInfoFromManifestByNameOrArtNr(remoteManifest, component, version, revision);
		}

		public List<string> GetLocalFileList(string localFolder)
		{
			// Returns bare file names, so they can be compared directly with the manifest's
			// Filename values.
			Log.Debug("getting local file list ...");
			_config.Check();

            try { 
				string[] files = Directory.GetFiles(localFolder);
				List<string> result = new List<string>();
                foreach (string path in files)
                {
					// The extension test is case-sensitive, unlike DumpLocalFile, so "X.WYF" is
					// not listed.
					if ((Path.GetExtension(path) == ".wyf") || (Path.GetExtension(path) == ".pdf"))
					{
                        result.Add(Path.GetFileName(path));
                    }
				}
				return result;
			}

			catch (DirectoryNotFoundException)
			{
				// Only a missing folder is translated; other IO errors from GetFiles propagate
				// unchanged.
				throw new DalneRelException("invalid local folder : " + localFolder);
			}
		}

        public static string JoinUrl(string url, string path)
        {
            // Trailing slashes are trimmed from both parts and the path is fully escaped, so
            // "base/" and "a b.wyf" give "base/a%20b.wyf", and a "/" inside the path becomes
            // "%2F".
            return url.TrimEnd('/') + "/" + Uri.EscapeDataString(path.TrimEnd('/'));
		}

        public async Task DownloadFile(string localFolder, string filename, IProgress<uint>? progress)
        {
            var remoteManifest = await GetManifestFromRemote();

            string expectedSignature = "";

            // The inner break only leaves the version loop; the outer check stops the search at
            // the first component that yielded a non-empty signature.
            foreach (var item in remoteManifest)
            {
                foreach (var v in item.Versions)
                {
                    if (v.Filename == filename)
                    {
                        expectedSignature = v.Signature;
                        break;
                    }
                }
                if (!String.IsNullOrEmpty(expectedSignature))
				{
					break;
				}
            }

			var mprg = new MultiProgress(2, progress);

            // An empty signature becomes null, so the private download skips its own checksum
            // test.
            string? downloadChecksum = String.IsNullOrEmpty(expectedSignature) ? null : expectedSignature;

            // With a known signature, the private overload throws DalneRelException on a mismatch
            // before writing anything, so the file is checked again here against the same value.
            await DownloadFile(localFolder, JoinUrl(_config.ApiHost, filename), downloadChecksum, new Progress<uint>(mprg.OnProgress));

            string file = Path.Combine(localFolder, filename);
            // CreateFileCheckSum yields uppercase hex and the comparison is ordinal, so manifest
            // signatures must be uppercase hex to match.
            if (CreateFileCheckSum(file) != expectedSignature)
            {
                Log.Error("Incorrect signature for file " + filename + " -> download again!");
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    // A failed delete is wrapped so the caller gets the file name in a
                    // DalneRelException.
                    throw new DalneRelException("Remove file " + filename + " failed with error: " + e.Message);
                }
                await DownloadFile(localFolder, JoinUrl(_config.ApiHost, filename), downloadChecksum, new Progress<uint>(mprg.OnProgress));
                Log.Information("component " + filename + " new download because of bad checksum");
            }
            else
            {
                Log.Information("component " + filename + " already exists and checksum is OK");
            }
        }

        public async Task SyncComponents(string localFolder, bool nonPublic, VersionTypeFilter? versionTypeFilter, bool removeOrphans, IProgress<uint>? progress)
        {
            // Order matters: the local list is taken before any download, so it names only files
            // present at the start; entries removed from it as they are handled leave the orphans
            // behind.
            Log.Information("sync components with: " + _config.ManifestUrl);
            _config.Check();

            var localFileList = GetLocalFileList(localFolder);
            if (versionTypeFilter == null)
            {
                // Without a filter the sync uses the release filter.
                versionTypeFilter = new VersionTypeFilter(TypeOfBuild.release);
            }
            Log.Debug("read manifest file: " + _config.ManifestUrl);

            var remoteManifest = await GetManifestFromRemote();

            var items = GetComponentInfoFromManifestByVersionType(remoteManifest, versionTypeFilter);
            // Sized at two phases per accepted entry, one for the file and one for its release
            // notes, matching the two PhaseDone calls in the loop.
            var mprg = new MultiProgress(items.Count * 2, progress);
            foreach (var remoteFile in items)
            {
                if (!remoteFile.IsPublic && !nonPublic)
                {
					Log.Information($"Ignore entry {remoteFile} because it is not public");
                    continue;
                }

                // Only .wyf and .pdf names are in the local list, so a manifest file with any
                // other extension takes this branch on every run.
                if (!localFileList.Contains(remoteFile.Filename))
                {
                    // download new file
                    await DownloadFile(localFolder, JoinUrl(_config.ApiHost, remoteFile.Filename), remoteFile.Signature, new Progress<uint>(mprg.OnProgress));
                    Log.Information("component " + remoteFile.Filename + " downloaded");
                }
                else
                {
                    Log.Debug("file " + remoteFile.Filename + " already exists");

                    // check checksum
                    string file = Path.Combine(localFolder, remoteFile.Filename);
                    // The existing file is rehashed and compared with the manifest signature; on
                    // mismatch it is deleted and fetched again, and that fetch verifies the bytes
                    // before writing.
                    if (CreateFileCheckSum(file) != remoteFile.Signature)
                    {
                        Log.Error("Incorrect signature for file " + remoteFile.Filename + " -> download again!");
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception e)
                        {
                            throw new DalneRelException("Remove file " + remoteFile.Filename + " failed with error: " + e.Message);
                        }
                        await DownloadFile(localFolder, JoinUrl(_config.ApiHost, remoteFile.Filename), remoteFile.Signature, new Progress<uint>(mprg.OnProgress));
                        Log.Information("component " + remoteFile.Filename + " new download because of bad checksum");
                    }
                    else
                    {
                        Log.Information("component " + remoteFile.Filename + " already exists and checksum is OK");
                    }
                }
                // List.Remove returns false for a name that is not present, so removing
                // already-missing names is harmless.
                localFileList.Remove(remoteFile.Filename);
                mprg.PhaseDone();

                // download release notes
                if (remoteFile.ReleaseNotesFilename != null && remoteFile.ReleaseNotesFilename != "")
                {
                    if (!localFileList.Contains(remoteFile.ReleaseNotesFilename))
                    {
                        await DownloadFile(localFolder, JoinUrl(_config.ApiHost, remoteFile.ReleaseNotesFilename), null, new Progress<uint>(mprg.OnProgress));
                    }
                }
                // The notes name is also removed so it is not deleted as an orphan; a null name
                // just makes Remove return false.
                localFileList.Remove(remoteFile.ReleaseNotesFilename);
                mprg.PhaseDone();
            }

            if (removeOrphans)
            {
                // all orphan files of localfolder
                if (localFileList.Count > 0)
                {
                    Log.Information("remove orphan files ...");
                    foreach (var f in localFileList)
                    {
                        string file = Path.Combine(localFolder, f);
                        try
                        {
                            Log.Information("  remove " + file);
                            // A failed delete is logged and skipped, so the remaining orphans are
                            // still processed.
                            File.Delete(file);
                        }
                        catch (Exception e)
                        {
                            Log.Error("Remove orphan file " + file + " failed with error: " + e.Message);
                        }
                    }
                }
                else
                {
                    Log.Information("no orphan files");
                }
                Log.Debug("sync components successfully done");
            }
            else
            {
                if (localFileList.Count > 0)
                {
                    Log.Warning("orphan files are left in the local folder");
                }
            }

            // The report is built from the whole manifest using the same visibility and build-type
            // rules as the sync, then sorted by ArtNr and Revision so the file's order is stable.
            var report = GetReportFromManifestByVersionType(remoteManifest, nonPublic, versionTypeFilter);
            report = report.OrderBy(c => c.ArtNr).ThenBy(c => c.Revision).ToList();

            // The semaphore is static, so writes here and reads in ReadReport from every instance
            // in the process take turns on report.json.
            await _report_access_locker.WaitAsync();
            try
            {
                var jsonString = JsonSerializer.Serialize(report, new JsonSerializerOptions { WriteIndented = true });
                await File.WriteAllTextAsync(Path.Combine(localFolder, "report.json"), jsonString);
            }
            finally
            {
                _report_access_locker.Release();
            }

            mprg.Done();
        }

        /// <summary>
        /// The signed data is the UTF-8 bytes of the hash text, not the raw content. Signature and
        /// key are base64, and the key is a DER public key parsed by BouncyCastle and converted to
        /// .NET RSAParameters for PKCS#1 v1.5 SHA-256 verification.
        /// </summary>
        public static bool VerifySignature(string hash, string signature, string pubKey)
        {
            try
            {
                var pubKeyBytes = Convert.FromBase64String(pubKey);
                var signatureBytes = Convert.FromBase64String(signature);
                var input = System.Text.Encoding.UTF8.GetBytes(hash);

                // The cast throws InvalidCastException for a non-RSA key, and bad base64 throws
                // FormatException; neither is caught below, so only CryptographicException turns
                // into false.
                var rsaKeyParams = (RsaKeyParameters)PublicKeyFactory.CreateKey(pubKeyBytes);

                RSAParameters rsaParams = new RSAParameters
                {
                    Modulus = rsaKeyParams.Modulus.ToByteArrayUnsigned(),
                    Exponent = rsaKeyParams.Exponent.ToByteArrayUnsigned()
                };

                using (var rsa = System.Security.Cryptography.RSA.Create())
                {
                    rsa.ImportParameters(rsaParams);

                    return rsa.VerifyData(input, signatureBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                Log.Error("Verify signature failed: " + e.Message);
                return false;
            }
        }

        public void DumpManifest(List<Component> manifest, bool extendedInfo)
        {
            if (extendedInfo) 
			{ 
				Log.Information("manifest of " + _config.Name + ":"); 
			}

            // calculate max length of name
            int maxNameLength = 0;
            // Only components with at least one version affect the width, which pads names in the
            // compact listing.
            foreach (var item in manifest)
            {
                foreach (var ver in item.Versions)
                {
                    maxNameLength = Math.Max(item.Name.Length, maxNameLength);
                }
            }

            foreach (var item in manifest)
            {
                // Each component lists public versions before internal ones, each group sorted
                // descending by ComponentVersion.
                var public_entries = item.Versions.Where(x => x.IsPublic).OrderByDescending(x => x.ComponentVersion);
                var intern_entries = item.Versions.Where(x => !(x.IsPublic)).OrderByDescending(x => x.ComponentVersion);

                if (extendedInfo)
                {
                    Log.Information("  " + item.Name + ", " + item.ArtNr);
                    foreach (var entry in public_entries)
                    {
                        // The release-notes URL stays empty when the entry has no notes file.
                        string url = String.IsNullOrEmpty(entry.ReleaseNotesFilename) ? "" : _config.ApiHost + "/" + entry.ReleaseNotesFilename;
                        Log.Information($"     {entry.ComponentVersion} ({entry.Revision}) -> {entry.VersionType.ToString()}, PUBLIC");
                        Log.Information("            url:               " + _config.ApiHost + "/" + entry.Filename);
                        Log.Information("            release notes url: " + url);
                        Log.Information($"            released:          {entry.ReleaseDate}");
                    }
                    foreach (var entry in intern_entries)
                    {
                        string url = String.IsNullOrEmpty(entry.ReleaseNotesFilename) ? "" : _config.ApiHost + "/" + entry.ReleaseNotesFilename;
                        Log.Information($"     {entry.ComponentVersion} ({entry.Revision}) -> {entry.VersionType.ToString()}, internal");
                        Log.Information("            url:               " + _config.ApiHost + "/" + entry.Filename);
                        Log.Information("            release notes url: " + url);
                        Log.Information($"            released:          {entry.ReleaseDate}");
                    }
                }
                else
                {
                    // Compact mode prints one row per version, with the name padded to the longest
                    // name, the version left-aligned in 10 columns, the revision in 4 and the type
                    // in 6.
                    Log.Information(""); // empty line between names

                    foreach (var entry in public_entries)
                    {
                        // With names "App" and "Loader", the width is 6 and "App" gets 3 spaces.
                        string spaces = new string(' ', maxNameLength - item.Name.Length);
                        Log.Information($"    {item.Name}{spaces} {entry.ComponentVersion,-10}{entry.Revision,-4} {entry.VersionType.ToString(),-6} PUBLIC");
                    }
                    foreach (var entry in intern_entries)
                    {
                        string spaces = new string(' ', maxNameLength - item.Name.Length);
                        Log.Information($"    {item.Name}{spaces} {entry.ComponentVersion,-10}{entry.Revision,-4} {entry.VersionType.ToString(),-6} internal");
                    }
                }
            }
        }

        protected string CreateCheckSum(byte[] content)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] bytes = sha256Hash.ComputeHash(content);
                // BitConverter gives "AB-CD-..." in uppercase, so removing the dashes leaves 64
                // uppercase hex characters, the form every checksum comparison in this class
                // expects.
                return BitConverter.ToString(bytes).Replace("-", string.Empty);
            }
        }

        protected string CreateFileCheckSum(string filepath)
        {
            // Reads the whole file into memory before hashing it.
            return CreateCheckSum(File.ReadAllBytes(filepath));
        }

        /// <summary>
        /// Static, so it is shared by all DalneRel instances rather than one per repository.
        /// </summary>
        readonly static SemaphoreSlim _report_access_locker = new SemaphoreSlim(1, 1);


		/// <summary>
		/// Streams the body into memory in 8 KB chunks, reports whole percentages, and writes the
		/// file only after the optional SHA-256 check, so a mismatch leaves no new file behind.
		/// </summary>
		private async Task DownloadFile(string localFolder, string remoteFilenameUrl, string? expectedChecksum, IProgress<uint> progress)
		{
            Log.Information("download file " + remoteFilenameUrl.Split('/').Last());
            Log.Debug($"download file {remoteFilenameUrl} and store it in {localFolder} ...");

            // Decoding the last URL segment reverses JoinUrl's escaping, so "a%20b.wyf" is stored
            // as "a b.wyf"; UrlDecode also turns "+" into a space.
            var filename = HttpUtility.UrlDecode(Path.GetFileName(remoteFilenameUrl));
            var localFile = Path.Combine(localFolder, filename);

            try
			{
				byte[]? fileBytes = null;

				// ResponseHeadersRead returns once the headers arrive, so Content-Length is known
				// before the body is read.
				using var response = await _httpClient.GetAsync(remoteFilenameUrl, HttpCompletionOption.ResponseHeadersRead);

				// A non-success status throws HttpRequestException, which the catch below turns
				// into DalneRelException.
				response.EnsureSuccessStatusCode(); // Ensure the request was successful.

				// Get the total size of the file from the Content-Length header for progress reporting.
				var totalBytes = response.Content.Headers.ContentLength ?? -1L;

				// Without a Content-Length header no progress is reported, although the download
				// still completes.
				var canReportProgress = totalBytes != -1;

				// Read the file content as a stream.
				using (var stream = await response.Content.ReadAsStreamAsync())
				{
					var buffer = new byte[8192]; // Buffer size for reading.

					long downloadedBytes = 0;

					var bytesRead = 0; // Number of bytes read in each iteration.

					using MemoryStream content = new MemoryStream();

					uint lastProgress = 0; // Track last progress.

					while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
					{
						content.Write(buffer, 0, bytesRead);
						downloadedBytes += bytesRead;

						// Report progress.
						if (progress != null && canReportProgress)
						{
							// With 4096 of 8192 bytes read this gives 50; only changes are
							// reported, so there are at most about 101 reports per file.
							var newProgress = Convert.ToUInt32(((double)downloadedBytes / totalBytes) * 100);

							if (lastProgress != newProgress)
							{
								progress.Report(newProgress); // Progress in percentage.

								lastProgress = newProgress;
							}
						}
					}
					fileBytes = content.ToArray(); // file downloaded successfully!
				}
				// A null checksum, as used for release notes, skips verification entirely.
				if (expectedChecksum != null)
                {
                    if (CreateCheckSum(fileBytes) != expectedChecksum)
                    {
                        throw new DalneRelException("Incorrect signature for file " + remoteFilenameUrl);
                    }
                    else
                    {
                        Log.Information("checksum is OK");
                    }
                }
                File.WriteAllBytes(localFile, fileBytes);
            }
            catch (HttpRequestException e)
            {
                // Only HTTP errors are wrapped; IO errors from writing the file propagate
                // unchanged.
                throw new DalneRelException("Download file " + remoteFilenameUrl + " failed: " + e.Message);
            }
        }

        /// <summary>
        /// Each manifest item is tested in order, first by Name and then by ArtNr, and both version
        /// and revision must be equal. The result is item.Clone() with Versions set to a
        /// one-element list holding the match; it throws if nothing matches.
        /// </summary>
        protected Component GetComponentInfoFromManifestByNameOrArtNr(List<Component> manifest, string component, string version, string revision)
        {
			foreach (var item in manifest) 
			{
				if (item.Name == component) 
				{
					foreach (var entry in item.Versions) 
					{
						if (entry.ComponentVersion == version && entry.Revision == revision) {
							Component c = item.Clone();
							c.Versions = new List<ComponentEntry> { entry };
							return c;
						}
					}
                }
                if (item.ArtNr == component)
                {
                    foreach (var entry in item.Versions)
                    {
                        if (entry.ComponentVersion == version && entry.Revision == revision)
                        {
                            Component c = item.Clone();
                            c.Versions = new List<ComponentEntry> { entry };
                            return c;
                        }
                    }
                }
            }
            throw new DalneRelException($"no component with the name or article number {component} and version {version}, revision {revision} found in manifest");
        }

        /// <summary>
        /// Flattens the versions of all components that the filter accepts; visibility is not
        /// checked here, because SyncComponents checks IsPublic itself.
        /// </summary>
        protected List<ComponentEntry> GetComponentInfoFromManifestByVersionType(List<Component> manifest, VersionTypeFilter versionTypeFilter)
        {
            List<ComponentEntry> entries = new List<ComponentEntry>();
            foreach (var item in manifest)
            {
                foreach (var v in item.Versions)
                {
                    if (versionTypeFilter.Accepts(v.VersionType))
                    {
                        entries.Add(v);
                    }
                }
            }
            return entries;
        }

        /// <summary>
        /// Each accepted version becomes one FullComponentInfo built from both its component and
        /// its version entry, including internal versions only when nonPublic is true.
        /// </summary>
        protected List<FullComponentInfo> GetReportFromManifestByVersionType(List<Component> manifest, bool nonPublic, VersionTypeFilter versionTypeFilter)
        {
            List<FullComponentInfo> generatedReport = new List<FullComponentInfo>();

            foreach (var manifestEntry in manifest)
            {
                foreach (var v in manifestEntry.Versions)
                {
                    if ((v.IsPublic || nonPublic) && versionTypeFilter.Accepts(v.VersionType))
                    {
                        generatedReport.Add(new FullComponentInfo().update(manifestEntry, v));
                    }
                }
            }
            return generatedReport;
        }
        /// <summary>
        /// Uses default serializer options, which match those SyncComponents uses when writing, so
        /// the round trip keeps property names. A missing report.json throws, and a JSON null
        /// yields null.
        /// </summary>
        public async Task<List<FullComponentInfo>?> ReadReport(string localFolder)
        {
            await _report_access_locker.WaitAsync();
            try
            {
                return JsonSerializer.Deserialize<List<FullComponentInfo>>(await File.ReadAllTextAsync(Path.Combine(localFolder, "report.json")));
            }
            finally
            {
                _report_access_locker.Release();
            }
        }

        /// <summary>
        /// Makes up to retries attempts, 3 by default, pausing 200 ms after each failed attempt.
        /// Network, invalid-URL and JSON errors are retried, other exceptions escape at once, and
        /// after the last failure its reason is thrown as DalneRelException; a non-positive count
        /// throws "unknown" immediately.
        /// </summary>
        protected async Task<List<Component>> GetManifestFromRemote(bool checkSignature = true, int retries = 3)
        { 
            Log.Debug("read manifest " + _config.ManifestUrl + " from remote ...");
            string lastErrorReason = "unknown";

            while (retries > 0)
            {
                try
                {
                    var manifestContent = await _httpClient.GetStringAsync(_config.ManifestUrl);

                    if (checkSignature)
                    {
                        Log.Debug("verify signature (" + _config.ManifestSignatureName + ")...");

                        var manifestSignatureContent = await _httpClient.GetStringAsync(_config.ManifestSignatureUrl);
                        // The manifest text is hashed through its ASCII bytes, so any non-ASCII
                        // character is hashed as "?"; the signer has to hash the same way for
                        // verification to pass.
                        if (VerifySignature(CreateCheckSum(Encoding.ASCII.GetBytes(manifestContent)), manifestSignatureContent, DownloadConfig.PubKey) == false)
                        {
                            // DalneRelException is not among the caught types, so a bad signature
                            // aborts at once instead of being retried.
                            throw new DalneRelException("download manifest failed. file was manipulated!");
                        }
                    }

                    // Default options make this parse case-sensitive, unlike GetNewest.
                    var manifest = JsonSerializer.Deserialize<List<Component>>(manifestContent);
                    Log.Debug("signature is OK");
                    return manifest;
                }
                catch (HttpRequestException e)
                {
                    lastErrorReason = $"download manifest ({_config.ManifestUrl}) failed: {e.Message}:: inner exception: {e.InnerException?.ToString()}";
                }
                catch (InvalidOperationException e)
                {
                    lastErrorReason = $"download manifest ({_config.ManifestUrl}) failed because of invalid url: {e.Message}:: inner exception: {e.InnerException?.ToString()}";
                }
                catch (JsonException e)
                {
                    lastErrorReason = "invalid manifest: " + e.Message + ":: inner exception: " + e.InnerException?.ToString();
                }
                Log.Warning(lastErrorReason + ", retry");
                retries--;
                // Pauses before the next attempt.
                Thread.Sleep(200);
            }
            throw new DalneRelException(lastErrorReason);
        }

		DownloadConfig _config;

		HttpClient _httpClient;

        /// <summary>
        /// An existing file path is loaded as a JSON config. Otherwise a name without slashes is
        /// looked up case-insensitively among the embedded repository resources, while a path-like
        /// string that does not exist is rejected.
        /// </summary>
        public static DalneRel GetRepoClient(string repoNameOrPath, HttpClient httpClient)
        {
            if (repoNameOrPath == null)
            {
                throw new DalneRelException("No repository configuration specified");
            }
            repoNameOrPath = repoNameOrPath.Trim();
            Log.Information("--- use repositiory: " + repoNameOrPath);
            DownloadConfig? config = null;

            if (File.Exists(repoNameOrPath))
            {
                // A file config is parsed with default options and keeps whatever Name its JSON
                // holds, while resource configs get their Name from the resource name.
                config = JsonSerializer.Deserialize<DownloadConfig>(File.ReadAllText(repoNameOrPath));
            }
            else
            {
                if (repoNameOrPath.Contains("/") || repoNameOrPath.Contains("\\"))
                {
                    throw new DalneRelException("repo config file " + repoNameOrPath + " does not exist");
                }
                var items = GetReposInResorces<DownloadConfig>(Assembly.GetExecutingAssembly());
                if (!items.ContainsKey(repoNameOrPath.ToLower()))
                {
                    throw new DalneRelException("repository with name " + repoNameOrPath + " not found");
                }
                config = items[repoNameOrPath.ToLower()];
            }
            return new DalneRel(config, httpClient);
        }

        /// <summary>
        /// Loads every embedded .json resource as a config, keyed by the last dot-separated part of
        /// its name in lower case.
        /// </summary>
        public static Dictionary<string, T> GetReposInResorces<T>(Assembly assembly) where T : DownloadConfig
        {
            Dictionary<string, T> items = new Dictionary<string, T>();

            foreach (string resourceName in assembly.GetManifestResourceNames())
            {
                if (Path.GetExtension(resourceName) == ".json")
                {
                    using (Stream? stream = assembly.GetManifestResourceStream(resourceName))
                    {
                        if (stream != null)
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                string resourceText = reader.ReadToEnd();

                                var resourceName_ = Path.GetFileNameWithoutExtension(resourceName);
                                // "dalneRel.repos.MyFw.json" becomes "dalneRel.repos.MyFw", then
                                // "MyFw", which is stored under the key "myfw"; a later resource
                                // with the same last part replaces an earlier one.
                                resourceName_ = resourceName_.Split('.').Last();

                                // Enum values are read as strings and property names
                                // case-insensitively, unlike the file-based path in GetRepoClient.
                                var options = new JsonSerializerOptions
                                {
                                    Converters = { new JsonStringEnumConverter() },
                                    PropertyNameCaseInsensitive = true
                                };
                                var obj = JsonSerializer.Deserialize<T>(resourceText, options);
                                obj.Name = resourceName_;
                                items[resourceName_.ToLower()] = obj;
                            }
                        }
                    }
                }
            }
            return items;
        }
    }
}
