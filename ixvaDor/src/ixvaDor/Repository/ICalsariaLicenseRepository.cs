/*
 * Common contract for both license sources; GetRepositoryType tells callers which of the two is
 * behind an instance.
 */
using System.Collections.Generic;
using ixvaDor.Models;

namespace ixvaDor.Repository;

public interface ICalsariaLicenseRepository
{
    List<LicenseViewModel> GetLicenses();

    RepositoryType GetRepositoryType();

    string GetSerialNumber();

    string GetDeviceType();
}

public enum RepositoryType {
    CalsariaConnect,
    DinkeyDongle
}
