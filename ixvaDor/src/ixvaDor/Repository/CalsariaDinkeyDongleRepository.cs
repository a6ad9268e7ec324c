/*
 * Builds license rows from a Dinkey dongle by reading the SPEC, INSERT and DYNAM license objects
 * through the static DinkeyDongleLicense helpers.
 */
using System.Collections.Generic;
using System.Linq;
using Serilog;
using ixvaDor.Models;
using Calsaria.Support.Licence;

namespace ixvaDor.Repository;

public class CalsariaDinkeyDongleRepository : ICalsariaLicenseRepository
{
    /// <summary>
    /// Produces exactly three rows in fixed order, then empties the list if the SPEC status message
    /// contains "no dongle found" in any letter case; the status messages of the other two objects
    /// are not checked. LicenseState is only Ok or Expired, so an unexpired license with an invalid
    /// product code gets Ok together with the text License Invalid.
    /// </summary>
    public List<LicenseViewModel> GetLicenses()
    {
        var res = new List<LicenseViewModel>();
        var objS = DinkeyDongleLicense.GetDongleCalsariaSpecLicenseObject();
        var objI = DinkeyDongleLicense.GetDongleCalsariaInsertLicenseObject();
        var objD = DinkeyDongleLicense.GetDongleCalsariaDynamLicenseObject();
        Log.Information(
            $"LICENSE: SPEC Code:{objS.ProductCode} Key:{objS.ProductKey} Status:{objS.StatusMessage} ValidDate:{objS.ExpiryDate}");

        res.Add(new LicenseViewModel
            { ApplicationName = "calsariaSPEC", StartDateDisplay = "Unlimited", ExpireDateDisplay = GetExpireDateText(objS), LicenseState = objS.HasExpired ? Models.LicenseState.Expired : Models.LicenseState.Ok, StateDisplay = GetStateText(objS)});
        res.Add(new LicenseViewModel
            { ApplicationName = "calsariaINSERT", StartDateDisplay = "Unlimited", ExpireDateDisplay = GetExpireDateText(objI), LicenseState = objI.HasExpired ? Models.LicenseState.Expired : Models.LicenseState.Ok, StateDisplay = GetStateText(objI)});
        res.Add(new LicenseViewModel()
            { ApplicationName = "calsariaDYNAM", StartDateDisplay = "Unlimited", ExpireDateDisplay = GetExpireDateText(objD), LicenseState = objD.HasExpired ? Models.LicenseState.Expired : Models.LicenseState.Ok, StateDisplay = GetStateText(objD)});

        if (objS.StatusMessage.ToLower().Contains("no dongle found"))
            res.Clear();

        return res;
    }

    /// <summary>
    /// Expiry is checked first: an expired license with a bad product code still reads License
    /// Expired.
    /// </summary>
    private string GetStateText(LicenceBase lb)
    {
        if (lb.HasExpired)
            return "License Expired";
        if (!lb.HasValidProductCode)
            return "License Invalid";
        return "License Active";
    }

    /// <summary>
    /// An expiry year of 9999 is shown as Unlimited; any other date is formatted day-month-year.
    /// </summary>
    private string GetExpireDateText(LicenceBase lb)
    {
        if (lb.ExpiryDate.Year == 9999)
            return "Unlimited";
        return lb.ExpiryDate.ToString("dd-MM-yyyy");
    }

    public RepositoryType GetRepositoryType()
    {
        return RepositoryType.DinkeyDongle;
    }

    /// <summary>
    /// The SPEC license's product key serves as the serial number.
    /// </summary>
    public string? GetSerialNumber()
    {
        return DinkeyDongleLicense.GetDongleCalsariaSpecLicenseObject().ProductKey;
    }

    public string GetDeviceType()
    {
        if (DinkeyDongleLicense.GetDongleCalsariaSpecLicenseObject().IsEmulated)
            return "Dinkey Dongle (emulated!)";
        else
            return "Dinkey Dongle";
    }
}
