using System;

namespace Sollemex.Utils
{
    /// <summary>
    /// A "version.release" pair, such as "5.0". Built from null it is the running library's
    /// version.
    /// </summary>
    public class VersionRelease : IComparable<VersionRelease>
    {
        private int versionInt;
        private int releaseInt;

        public VersionRelease(string versionRel)
        {
            if (versionRel == null)
            {
                Version running = typeof(VersionRelease).Assembly.GetName().Version;
                versionInt = running.Major;
                releaseInt = running.Minor;
                return;
            }

            string[] parts = versionRel.Split('.');
            int.TryParse(parts[0], out versionInt);
            if (parts.Length > 1)
                int.TryParse(parts[1], out releaseInt);
        }

        public int CompareTo(VersionRelease other)
        {
            if (versionInt != other.versionInt)
                return versionInt.CompareTo(other.versionInt);
            return releaseInt.CompareTo(other.releaseInt);
        }

        public override string ToString()
        {
            return versionInt.ToString() + "." + releaseInt.ToString();
        }
    }
}
