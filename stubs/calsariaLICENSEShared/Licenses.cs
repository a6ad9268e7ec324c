// Stand-in for calsariaLICENSEShared, the maker's table of licence types, which can't be had
// here: one entry per product that a calsariaCONNECT licence unlocks. CalsariaConnectEntryName is
// the product code under which the device lists the licence.
using System.Collections.Generic;

namespace calsariaLICENSEShared
{
    public class LicenseType
    {
        public string ApplicationName { get; set; }
        public string CalsariaConnectEntryName { get; set; }
        public int CalsariaConnectEntryCode { get; set; }
        public int CalsariaConnectEntryFlags { get; set; }
    }

    public static class Licenses
    {
        public static readonly List<LicenseType> LicenseTypes = new List<LicenseType>
        {
            new LicenseType { ApplicationName = "calsariaELEMENTS 3", CalsariaConnectEntryName = "029-ELEMENTS", CalsariaConnectEntryCode = 1 },
            new LicenseType { ApplicationName = "calsariaPROFESSIONAL 3", CalsariaConnectEntryName = "029-PROF", CalsariaConnectEntryCode = 2 },
            new LicenseType { ApplicationName = "calsariaSPEC 3", CalsariaConnectEntryName = "029-SPEC", CalsariaConnectEntryCode = 3 },
            new LicenseType { ApplicationName = "calsariaCHART 3", CalsariaConnectEntryName = "029-CHART", CalsariaConnectEntryCode = 4 },
            new LicenseType { ApplicationName = "calsariaDYNAM 3", CalsariaConnectEntryName = "029-DYNAM", CalsariaConnectEntryCode = 5 },
            new LicenseType { ApplicationName = "calsariaINSERT 3", CalsariaConnectEntryName = "029-INSERT", CalsariaConnectEntryCode = 6 },
            new LicenseType { ApplicationName = "calsariaPLOT", CalsariaConnectEntryName = "calsariaPLOT", CalsariaConnectEntryCode = 7 },
        };
    }
}
