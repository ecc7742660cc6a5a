/*
 * Holds a four-part version that serializes through DataContract and compares part by part; the
 * comparison operators, Equals and CompareTo(object) all end in CompareTo(VersionPoco).
 */
using System;
using System.Runtime.Serialization;

namespace Daltetec.Framework.Shared.Core.BasicServices {

    /// <summary>
    /// Version of the database (Major.Minor.Revision.Build); ordered by its parts, null before every version.
    /// </summary>
    [DataContract]
    public class VersionPoco : IComparable, IComparable<VersionPoco> {

        /// <summary>No version (0.0.0.0).</summary>
        public VersionPoco() {
        }

        public VersionPoco(int major, int minor, int revision, int build) {
            Major = major;
            Minor = minor;
            Revision = revision;
            Build = build;
        }

        [DataMember]
        public int Major { get; private set; }
        [DataMember]
        public int Minor { get; private set; }
        [DataMember]
        public int Revision { get; private set; }
        [DataMember]
        public int Build { get; private set; }

        public int CompareTo(VersionPoco other) {
            if (other == null)
                return 1;
            var result = Major.CompareTo(other.Major);
            if (result == 0)
                result = Minor.CompareTo(other.Minor);
            if (result == 0)
                result = Revision.CompareTo(other.Revision);
            return result != 0 ? result : Build.CompareTo(other.Build);
        }

        /// <summary>
        /// A null, or an object of another type, becomes null through as, so it counts as smaller
        /// and the result is 1.
        /// </summary>
        public int CompareTo(object obj) {
            return CompareTo(obj as VersionPoco);
        }

        private static int Compare(VersionPoco v1, VersionPoco v2) {
            return ReferenceEquals(v1, null) ? (ReferenceEquals(v2, null) ? 0 : -1) : v1.CompareTo(v2);
        }

        public static bool operator ==(VersionPoco v1, VersionPoco v2) {
            return Compare(v1, v2) == 0;
        }

        public static bool operator !=(VersionPoco v1, VersionPoco v2) {
            return Compare(v1, v2) != 0;
        }

        public static bool operator <(VersionPoco v1, VersionPoco v2) {
            return Compare(v1, v2) < 0;
        }

        public static bool operator >(VersionPoco v1, VersionPoco v2) {
            return Compare(v1, v2) > 0;
        }

        public override bool Equals(object obj) {
            return obj is VersionPoco && CompareTo(obj) == 0;
        }

        public override int GetHashCode() {
            // Mixes the same four fields that equality uses, so equal versions hash alike;
            // multiplication overflow wraps in C#'s default unchecked context.
            return ((Major * 397 ^ Minor) * 397 ^ Revision) * 397 ^ Build;
        }

        public override string ToString() {
            return String.Format("{0}.{1}.{2}.{3}", Major, Minor, Revision, Build);
        }
    }
}
