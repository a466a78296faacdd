using UnityEngine;

namespace TORBENIA.GeneralExtensions
{
    //this class offers helpers for Versioning
    public static class VersioningHelpers
    {
        /// <summary>
        /// A version is exactly three dot-separated parts: major.minor.patch.
        /// </summary>
        private const int VERSION_SECTIONS = 3;

        /// <summary>
        /// Is the specified string a valid version number (major.minor.patch).
        /// </summary>
        /// <returns><c>true</c> if the string is a valid version number; otherwise, <c>false</c>.</returns>
        /// <param name="version">Version.</param>
        public static bool IsVersionString(this string version)
        {
            int[] versionNumbers = null;
            return version.GetVersionNumbers(out versionNumbers);
        }

        /// <summary>
        /// Get the version numbers of a Version String. 
        /// </summary>
        /// <returns><c>true</c> if the string is a version number and there was no exception; otherwise for example with an invalid string, <c>false</c>.</returns>
        /// <param name="version">The Version string.</param>
        /// <param name="versionNumbers">out parameter where the numbers are put into.</param>
        public static bool GetVersionNumbers(this string version, out int[] versionNumbers)
        {
            versionNumbers = new int[VERSION_SECTIONS];
            string[] versionSections = version.Split('.');

            bool isVersionString = versionSections.Length == VERSION_SECTIONS;
            if ( !isVersionString )
            {
                return isVersionString;
            }

            for (int i = 0; i < VERSION_SECTIONS; i++)
            {
                // &= keeps parsing every part, but one bad part makes the result false. Parts such
                // as "-1" or " 2" still parse.
                isVersionString &= int.TryParse(versionSections[i], out versionNumbers[i]);
            }
            return isVersionString;
        }

        /// <summary>
        /// Compares major, then minor, then patch, and the first differing part decides. For
        /// example, {1,10,0} is newer than {1,9,5}. Both arrays need at least three elements.
        /// </summary>
        public static bool IsANewerVersionNumber(this int[] versionANumbers, int[] versionBNumbers)
        {
            for (int numberIndex = 0; numberIndex < VERSION_SECTIONS; numberIndex++)
            {
                if (versionANumbers[numberIndex] > versionBNumbers[numberIndex])
                {
                    return true;
                }
                else if (versionANumbers[numberIndex] < versionBNumbers[numberIndex])
                {
                    return false;
                }
            }
            
            // Equal versions are not newer.
            return false;
        }

        public static bool IsAnOlderVersionNumber(this int[] versionANumbers, int[] versionBNumbers)
        {
            for (int numberIndex = 0; numberIndex < VERSION_SECTIONS; numberIndex++)
            {
                if (versionANumbers[numberIndex] < versionBNumbers[numberIndex])
                {
                    return true;
                }
                else if (versionANumbers[numberIndex] > versionBNumbers[numberIndex])
                {
                    return false;
                }
            }
            
            return false;
        }

        public static bool IsSameVersionNumber(this int[] versionANumbers, int[] versionBNumbers)
        {
            // True only when all three parts are equal.
            return !IsANewerVersionNumber(versionANumbers, versionBNumbers) && !IsAnOlderVersionNumber(versionANumbers, versionBNumbers);
        }

        public static string EnvironmentApplicationVersion
        {
            // With Application.version "1.2.3" this gives "v1.2.3" plus the suffix. Because of the
            // leading "v", the result does not pass GetVersionNumbers as is.
            get { return string.Format("v{0}{1}", Application.version, GameSettings.ENVIRONMENT_VERSION_SUFFIX); }
        }
    }
}
