/*
 * Carries the settings needed to fetch a component manifest and its signature: the host, the
 * manifest file name, and whether manifests carry a revision field. URLs are built on demand from
 * ApiHost and the names through DalneRel.JoinUrl, and Check validates the settings before they are
 * used.
 */
using System.IO;

namespace dalneRel
{
    // --------------------------------------------
    // DownloadConfig
    // --------------------------------------------
    // 
    //  - download configuration
    //
    // --------------------------------------------

    public class DownloadConfig
    {
        public bool NeedsRevision { get; set; } = true;     /* true if componentmanifest.json contains a revision field */
        public string? Name { get; set; }
        public string? ApiHost { get; set; }
        public string? ManifestName { get; set; }
        /// <summary>
        /// Keeps only the bare file name and swaps its extension, so "files/manifest.json" becomes
        /// "manifest.sig" and the signature is joined directly to ApiHost even when ManifestName
        /// has a directory part.
        /// </summary>
        public string ManifestSignatureName => Path.GetFileNameWithoutExtension(ManifestName) + ".sig";
        public string ManifestSignatureUrl
        {
            get
            {
                if (string.IsNullOrEmpty(ManifestSignatureName))
                    throw new DalneRelException("No manifest signature name defined!");
                return DalneRel.JoinUrl(ApiHost!, ManifestSignatureName);
            }
        }

        public string ManifestUrl
        {
            get
            {
                if (string.IsNullOrEmpty(ManifestName))
                    throw new DalneRelException("No manifest name defined!");
                return DalneRel.JoinUrl(ApiHost!, ManifestName);
            }
        }

        /// <summary>
        /// Constant key text in base64 lines joined by CRLF; because it is static, it is the same
        /// for every configuration regardless of host.
        /// </summary>
        public static string PubKey
        {
            get
            {
                return "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAuRuPAG66qbD7lGYJEBtB\r\n" +
                "KO15YxgLO4np5XO/RCq1XmNt5PueMNJATLMOeL7S9fnSV6WqmTYBj/ZBZ9kLcGGl\r\n" +
                "r1UIZmm65RNt8ayaPkMuTUQncCpO651jrM2zZvvdXM4L+DP8a3t6571pWyNb8NUf\r\n" +
                "x2ELHACVlwNVl6dZdjFPGVmmAiOGS0oPOY+Qo1bTGg1dIg9qHa2MmO5ebwyM7yMK\r\n" +
                "gVJx/On6HL2SBXTvA5HYz9JSchr47ylJOVC3TRKzNah3bOBiJupeyUQBMH4A7PX9\r\n" +
                "YEI5kb2H4KdACf80ofrdofspa4TYHWmQdXBZcGqITRIpNasxq/cSjXaeUj16K7Lz\r\n" +
                "GQIDAQAB";
            }
        }

        /// <summary>
        /// ApiHost and ManifestName are checked first, so a missing value is reported under its own
        /// name before the ManifestUrl getter uses them.
        /// </summary>
        public virtual void Check()
        {
            Check(ApiHost, "ApiHost");
            Check(ManifestName, "ManifestName");
            Check(ManifestUrl, "ManifestPath");
        }

        /// <summary>
        /// Null and empty strings give different messages; whitespace-only values pass.
        /// </summary>
        protected void Check(string? value, string name)
        {
            if (value == null)
                throw new DalneRelException($"configuration {name} is missing");
            if (value == "")
                throw new DalneRelException($"configuration {name} is empty");
        }
    }
}
