using System;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    // Defining a class to represent an Issue Report Category
    public class IssueReportCategory : IEquatable<IssueReportCategory>
    {
        public long CategoryId {  get; set; }
        public string CategoryType { get; set; }

        /// <summary>
        /// Equal only when both id and type match; type text comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        public bool Equals(IssueReportCategory other)
        {
            // If other is not a valid object reference, the objects are not equal.
            if (other == null)
                return false;

            // Return true if the fields match:
            return CategoryId == other.CategoryId && CategoryType == other.CategoryType;
        }

        public override int GetHashCode()
        {
            // XOR of the field hashes keeps the hash consistent with Equals; a null type counts as
            // 0.
            int hashCategoryType = CategoryType == null ? 0 : CategoryType.GetHashCode();
            int hashCategoryId = CategoryId.GetHashCode();
            return hashCategoryType ^ hashCategoryId;
        }
    }
}
