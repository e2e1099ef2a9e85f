/*
 * Immutable value describing what a license grants: validity plus access to contacts and to
 * documents. Equality compares all three flags, and GetHashCode mixes the same three, so equal
 * values always hash alike and the struct works in == checks and as a dictionary key.
 */
using System;
using MvvmCross;

namespace ValriVio.Core.Models.API
{
    [Preserve(AllMembers = true)]
    public partial struct LicenseModel : IEquatable<LicenseModel>
    {
        /// <summary>
        /// All flags are false, so it equals default(LicenseModel).
        /// </summary>
        public static LicenseModel NoLicense = new LicenseModel(false, false, false);

        public bool IsValid { get; }
        public bool IsContactsAllowed { get; }
        public bool IsDocumentsAllowed { get; }

        public LicenseModel(bool isValid, bool isContactsAllowed, bool isDocumentsAllowed)
        {
            IsValid = isValid;
            IsContactsAllowed = isContactsAllowed;
            IsDocumentsAllowed = isDocumentsAllowed;
        }

        public override int GetHashCode()
        {
            // Starts from a seed, then for each flag in a fixed order multiplies the running value
            // by a constant and adds that flag's hash.
            int hashCode = 673588154;
            hashCode = hashCode * -1521134295 + IsValid.GetHashCode();
            hashCode = hashCode * -1521134295 + IsContactsAllowed.GetHashCode();
            hashCode = hashCode * -1521134295 + IsDocumentsAllowed.GetHashCode();
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a boxed LicenseModel, null included, is unequal.
            if (obj is LicenseModel other)
            {
                return Equals(other);
            }

            return false;
        }

        public static bool operator ==(LicenseModel left, LicenseModel right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(LicenseModel left, LicenseModel right)
        {
            // Defined through == so that both operators stay consistent.
            return !(left == right);
        }

        public bool Equals(LicenseModel other)
        {
            return IsValid == other.IsValid
                   && IsContactsAllowed == other.IsContactsAllowed
                   && IsDocumentsAllowed == other.IsDocumentsAllowed;
        }
    }
}
