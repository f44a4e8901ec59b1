/*
 * Why LoadCaseGroups.Build rejected a load combination; the checks run in this order.
 */
namespace FEMur.Loads
{
    /// <summary>
    /// Reason a <see cref="LoadCombination"/> was not activated.
    /// </summary>
    internal enum CombinationRejectionReason
    {
        /// <summary>Fewer than two distinct member cases.</summary>
        TooFewCases,
        /// <summary>A member case does not exist (yet).</summary>
        MissingCases,
        /// <summary>The combined case name already exists.</summary>
        DuplicateName,
    }
}
