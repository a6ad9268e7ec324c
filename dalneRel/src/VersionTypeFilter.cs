/*
 * Holds a minimum build stability and tests whether a build type meets it; it is built from an
 * enum value or a case-insensitive name.
 */
using System;

namespace dalneRel
{
    public class VersionTypeFilter
    {
        private TypeOfBuild _versionType;

        public TypeOfBuild BuildType
        {
            get { return _versionType; }
        }

        public VersionTypeFilter(TypeOfBuild tp)
        {
            _versionType = tp;
        }

        public VersionTypeFilter(string stp)
        {
            stp = stp.ToLower().Trim();
            // A failed parse throws with the trimmed lowercase text, so no filter is left holding
            // an unparsed value.
            if (!Enum.TryParse(stp, true, out _versionType))
            {
                throw new DalneRelException($"release name {stp} is not valid");
            }
        }

        public bool Accepts(TypeOfBuild tp)
        {
            // Levels rise alpha, beta, rc, release; a filter accepts its own level and any more
            // stable one, so rc accepts rc and release but not beta, and any other filter value
            // accepts nothing.
            switch (_versionType)
            {
                case TypeOfBuild.alpha:
                    return true;
                case TypeOfBuild.beta:
                    return (tp == TypeOfBuild.beta) || (tp == TypeOfBuild.rc) || (tp == TypeOfBuild.release);
                case TypeOfBuild.rc:
                    return (tp == TypeOfBuild.rc) || (tp == TypeOfBuild.release);
                case TypeOfBuild.release:
                    return tp == TypeOfBuild.release;

            }

            return false;
        }
    }
}
