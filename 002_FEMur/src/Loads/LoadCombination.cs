/*
 * Holds a list of case names to be added together at unit factor and derives the name of the
 * combined case from them. GetNormalizedCaseNames is the single source of cleaned member names.
 * CombinedCaseName joins its result with "+", and LoadCaseGroups.Build uses it to validate members
 * and collect their loads. The combination counts as an analysis setting, so it is never grouped
 * as a physical load itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FEMur.Loads
{
    /// <summary>
    /// A reference to other load cases combined with a +1.0 factor each.
    ///
    /// Unlike a physical load, ``LoadCombination`` carries no load of its own:
    /// <see cref="CaseNames"/> points at case names that already exist, and the
    /// combination produces one group made up of the loads of all its members.
    ///
    /// The combination is always +1.0 per member — there is intentionally no
    /// per-member factor. Weighted combinations are expressed by load cases
    /// whose values are already scaled.
    ///
    /// Members are matched by their normalized (trimmed, non-empty) case name.
    /// The combination's own ``LoadCase`` is set to the sentinel
    /// ``"_LOADCOMB"``.
    /// </summary>
    public sealed class LoadCombination : Load
    {
        /// <summary>
        /// Gets the combined output case name: the normalized members joined by
        /// ``+``, so it inherits <see cref="GetNormalizedCaseNames"/> rather
        /// than maintaining a second normalization pass.
        ///
        /// Two combinations with the same normalized member list (e.g.
        /// ``{a,a}`` and ``{a}``) deliberately share this one name. The
        /// rejection rules then keep at most one of them as an output group.
        /// </summary>
        public string CombinedCaseName => string.Join("+", GetNormalizedCaseNames());

        /// <summary>
        /// Member case names whose loads are combined.
        /// Order is preserved as authored.
        /// </summary>
        public List<string> CaseNames { get; set; } = new List<string>();

        /// <inheritdoc />
        public override bool IsAnalysisSetting => true;

        public LoadCombination()
        {
            // Sentinel case name; the list constructor chains here, and the copy constructor
            // copies the name from the source.
            LoadCase = "_LOADCOMB";
        }

        public LoadCombination(IEnumerable<string> caseNames) : this()
        {
            // A null sequence gives an empty member list; the names are copied, so later changes
            // to the caller's collection do not affect the combination.
            CaseNames = caseNames?.ToList() ?? new List<string>();
        }

        public LoadCombination(LoadCombination other) : base(other)
        {
            if (other is null) throw new ArgumentNullException(nameof(other));
            // Copies the list, so editing one combination's members does not change the other's.
            CaseNames = other.CaseNames != null ? new List<string>(other.CaseNames) : new List<string>();
        }

        /// <summary>
        /// Members trimmed and de-duplicated, preserving first-occurrence order.
        /// Used by the combined-name generator and the member validation in
        /// load case grouping.
        /// </summary>
        public List<string> GetNormalizedCaseNames()
        {
            // Blank or null entries are dropped, the rest are trimmed, and duplicates are removed
            // with case-sensitive ordinal comparison. For example, [" DL", "LL", "", "DL"] becomes
            // [DL, LL] with combined name "DL+LL", while "dl" and "DL" stay distinct.
            return (CaseNames ?? Enumerable.Empty<string>())
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Select(n => n.Trim())
                .Distinct()
                .ToList();
        }

        internal override Load DeepCopyCore() => new LoadCombination(this);

        public override string ToString()
        {
            // Guard against a combination with no members so downstream code
            // (logs, exceptions, UI labels) doesn't see an empty string.
            var label = CombinedCaseName;
            return string.IsNullOrEmpty(label) ? "LoadCombination (empty)" : label;
        }
    }
}
