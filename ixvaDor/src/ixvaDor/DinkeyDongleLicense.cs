/*
 * Builds dongle license objects for three products. All three share the library folder found by
 * GetLicenseLibraries, the entry assembly name and the same numeric argument, and differ only in
 * their last two strings. Each factory call searches the folders again, so any of them can throw
 * FileNotFoundException.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Serilog;
using Calsaria.Support.Licence;

namespace ixvaDor
{
    public class DinkeyDongleLicense
    {
        /// <summary>
        /// Falls back to "ixvaDor" when GetEntryAssembly returns null.
        /// </summary>
        private static string ProductName => Assembly.GetEntryAssembly()?.GetName().Name ?? "ixvaDor";

        public static LicenceBase GetDongleCalsariaSpecLicenseObject()
        {
            // ProductName is read again on each call, because it is a computed property.
            return new DinkeyDonglePro(GetLicenseLibraries(), ProductName, 11070, "WYLERSFT", "WYLERSPEC");
        }

        public static LicenceBase GetDongleCalsariaInsertLicenseObject()
        {
            return new DinkeyDonglePro(GetLicenseLibraries(), ProductName, 11070, "WYLERSFT", "WYNSERT");
        }

        public static LicenceBase GetDongleCalsariaDynamLicenseObject()
        {
            return new DinkeyDonglePro(GetLicenseLibraries(), ProductName, 11070, "DYNAM_II", "DynamII");
        }

        /// <summary>
        /// Looks first in the calsariaLICENSE\libraries folder under the base directory, then in
        /// libraries directly under it. A folder is accepted only if dpwin64.dll is present there.
        /// If neither folder has it, the method logs the message and throws.
        /// </summary>
        private static string GetLicenseLibraries()
        {
            var dirLibrary = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "calsariaLICENSE", "libraries");
            var dirLibraryDevelop = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libraries");

            if (File.Exists(Path.Combine(dirLibrary, "dpwin64.dll")))
            {
                return dirLibrary;
            }

            if (File.Exists(Path.Combine(dirLibraryDevelop, "dpwin64.dll")))
            {
                return dirLibraryDevelop;
            }

            var msg = "Can not find license dll files in folders " + dirLibrary + " and " + dirLibraryDevelop;
            Log.Error(msg);
            throw new FileNotFoundException(msg);
        }
    }
}
