/*
 * Abstract licence model: subclasses supply status through the abstract members, and the base
 * builds display strings and feature tests from them. Never (DateTime.MaxValue) stands for no date
 * in both date strings. CheckLicence() forwards to the two-argument overload with silent true and
 * forceUpdate false.
 */
using System;
using ixvaDor.Properties;

namespace Calsaria.Support.Licence
{
    public abstract class LicenceBase
    {
        protected readonly string _applicationName;

        public readonly string LicenceDllPath;

        public abstract Boolean IsEmulated { get; }
        public abstract Boolean HasValidProductCode { get; }
        public abstract string ProductCode { get; }
        public abstract Boolean HasValidProductKey { get; }
        public abstract string ProductKey { get; }
        public abstract Boolean CanExpire { get; }
        public abstract DateTime ExpiryDate { get; }
        public abstract Boolean HasExpired { get; }
        public abstract Boolean HasWebAccess { get; }
        public abstract DateTime NextWebAccess { get; }

        public readonly static DateTime Never = DateTime.MaxValue;

        public abstract Boolean IsTrial { get; }
        public abstract string StatusMessage { get; }

        public abstract uint Features { get; }

        public string ExpiryDateAsShortDateString
        {
            get
            {
                // Reads CanExpire and then ExpiryDate, each through the subclass. A past expiry
                // shows the expired text instead of the date, and a non-expiring licence shows the
                // never text.
                if (CanExpire)
                {
                    if (ExpiryDate < DateTime.Now)
                        return Resources.Licence_Status_Expired;
                    return ExpiryDate.ToShortDateString();
                }
                return Resources.Licence_Status_Never;
            }
        }

        public string NextWebAccessAsShortDateString
        {
            get
            {
                // A date is shown only when web access exists and the date is not Never.
                if (HasWebAccess && NextWebAccess != Never)
                    return NextWebAccess.ToShortDateString();
                return Resources.Licence_Status_Never;
            }
        }

        public LicenceBase(string licenceDllPath, string applicationName)
        {
            LicenceDllPath = licenceDllPath;
            _applicationName = applicationName;
        }

        #region CheckLicence()
        

        public bool CheckLicence()
        {
            return CheckLicence(true, false);
        }

        public abstract bool CheckLicence(bool silent, bool forceUpdate);

        #endregion CheckLicence()

        #region CheckLicenceFeatures(Enum flags)

        public bool CheckLicenceFeatures(Enum flags)
        {
            // Convert.ToInt32 converts the enum's underlying value and throws OverflowException if
            // it lies outside the Int32 range.
            return CheckLicenceFeatures(Convert.ToInt32(flags));
        }

        public virtual bool CheckLicenceFeatures(int flags)
        {
            // True only when none of the requested bits is set in Features. For example, Features
            // 0b0101 with flags 0b0010 gives true, while flags 0b0001 gives false. With flags 0
            // the result is always true.
            return ((~Features & flags) == flags);
        }

        #endregion CheckLicenceFeatures(Enum flags)


        public abstract Boolean CanCreateLicence { get; }

        public abstract Boolean CreateLicence();
    }
}
