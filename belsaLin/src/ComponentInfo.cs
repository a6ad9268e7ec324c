/*
 * Holds version and license data for one software product. ComponentVersion describes a single
 * build: version, build type, release date, notes URL and file path. ComponentInfo pairs an
 * installed version with the latest available one and adds the license state. newVersionAvailable
 * compares the two versions and consults Model.Instance.ShowReleaseOnly, and static helpers format
 * a version with its build-type suffix. The Clone methods build new objects, so an entry can be
 * copied under another product.
 */
#region Using Directives.

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Calsaria.WyBus;
using dalneRel;
using Calsaria.Logging;
using ixvaDor;

#endregion Using Directives.

namespace belsaLin;

public class ComponentVersion
{
    #region Properties and Member Variables

    public Version? Version { get; set; }
    public string? Revision { get; set; }

    public TypeOfBuild TypeOfBuild { get; set; }

    public DateTime ReleaseDate { get; set; }

    public string? ReleaseNotesUrl { get; set; }

    public string? FilePath { get; set; }

    #endregion Properties and Member Variables
    #region Construction and Destruction

    /// <summary>
    /// Version and the strings are immutable types, so sharing them is enough to make the copy
    /// independent of the original.
    /// </summary>
    public ComponentVersion Clone()
    {
        return new ComponentVersion
        {
            Version = this.Version,
            Revision = this.Revision,
            TypeOfBuild = this.TypeOfBuild,
            ReleaseDate = this.ReleaseDate,
            ReleaseNotesUrl = this.ReleaseNotesUrl,
            FilePath = this.FilePath,
        };
    }
    #endregion Construction and Destruction
}

public class ComponentInfo
{
    #region Properties and Member Variables

    public ApplicationType Application { get; set; }

    public SoftwareProduct Product { get; set; }

    public string? ArtNr { get; set; }

    /// <summary>
    /// Inserts a space before each "3": calsariaSPEC3 becomes "calsariaSPEC 3"; a name without a 3
    /// is unchanged.
    /// </summary>
    public string Name { get { return (this.Product.ToString()).Replace("3", " 3"); } }

    public ComponentVersion InstalledVersion { get; set; }

    public ComponentVersion LatestAvailableVersion { get; set; }

    public WyBusLicenseState LicenseState { get; set; }
    public DateTime LicenseExpiryDate { get; set; }
    /// <summary>
    /// Arguments for products started from the calsariaSOFT Portal
    /// </summary>
    public string? StartArguments { get; set; }

    /// <summary>
    /// Installed means only that the installed version has a Version number; the file path is not
    /// checked.
    /// </summary>
    public bool VersionInstalled
    {
        get
        {
            return (this.InstalledVersion.Version != null);
        }
    }

    #endregion Properties and Member Variables
    #region Construction and Destruction

    /// <summary>
    /// The latest version starts empty, so newVersionAvailable stays false until it is filled; the
    /// license starts as Unkown.
    /// </summary>
    public ComponentInfo(ApplicationType application, SoftwareProduct product, string filePath, Version version)
    {
        this.Application = application;
        this.Product = product;

        this.InstalledVersion = new ComponentVersion
        {
            FilePath = filePath,
            Version = version,
        };
        this.LatestAvailableVersion = new ComponentVersion();

        this.LicenseState = WyBusLicenseState.Unkown;
    }

    /// <summary>
    /// Expects a non-null Version; ApplicationTab calls this only when VersionInstalled is true.
    /// </summary>
    public static string getVersionWithBuildType(ComponentVersion componentVersion)
    {
        return componentVersion.Version.ToString() + " " + GetBuildTypeSuffix(componentVersion.TypeOfBuild);
    }

    #endregion Construction and Destruction
    #region Public Methods
    /// <summary>Checks if a newer version than the installed one is available.</summary>
    /// <value>True if the latest available version is newer than the installed version.</value>
    public bool newVersionAvailable
    {
        get
        {
            try
            {
                // Order matters: with nothing available the answer is false; with nothing
                // installed the answer is true, even for a pre-release under ShowReleaseOnly,
                // because that check comes later.
                if (LatestAvailableVersion.Version == null)
                {
                    return false;
                }
                if (this.InstalledVersion.Version == null)
                {
                    return true;
                }

                // Under ShowReleaseOnly, pre-releases do not count: with 3.0 installed and a 3.1
                // beta available, the result is false.
                if ((LatestAvailableVersion.TypeOfBuild != TypeOfBuild.release) && (Model.Instance.ShowReleaseOnly == true))
                {
                    return false;
                }
                // System.Version compares component by component, so 3.1 is greater than 3.0.9,
                // and 3.1.0 is greater than 3.1 because an undefined component counts as lower.
                return ((LatestAvailableVersion.Version) > (this.InstalledVersion.Version));
            }
            catch (Exception e)
            {
                // Any exception, including one from Model.Instance, is reported and treated as no
                // update.
                RepositoryHelper.ErrorReport("compare version failed: " + e.Message, false);
                return false;
            }
        }
    }

    /// <summary>
    /// The constructor takes the installed path and version, then the initializer replaces
    /// InstalledVersion with a full clone, so build type, release date and notes URL are carried
    /// over too.
    /// </summary>
    public ComponentInfo Clone(SoftwareProduct product)
    {
        return new ComponentInfo(this.Application, product, this.InstalledVersion.FilePath, this.InstalledVersion.Version)
        {
            ArtNr = this.ArtNr,
            InstalledVersion = this.InstalledVersion.Clone(),
            LatestAvailableVersion = this.LatestAvailableVersion.Clone(),
            LicenseState = this.LicenseState,
            LicenseExpiryDate = this.LicenseExpiryDate,
            StartArguments = this.StartArguments
        };
    }

    /// <summary>
    /// Release and any other value give an empty suffix; every non-empty suffix begins with a
    /// space.
    /// </summary>
    public static string GetBuildTypeSuffix(TypeOfBuild buildType)
    {
        return buildType switch
        {
            TypeOfBuild.alpha => " (Alpha)",
            TypeOfBuild.beta => " (Beta)",
            TypeOfBuild.rc => " (RC)",
            _ => "",
        };
    }
    #endregion Public Methods
}
