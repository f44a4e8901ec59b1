/*
 * Defines the shared base for loads and the grouping step that turns a flat list of loads into
 * per-case groups. Every Load has a case name that defaults to "DL" and a virtual
 * IsAnalysisSetting flag. LoadCaseGroups.Build uses that flag to keep masses, mass settings and
 * combinations out of the physical groups. Build then walks the combinations in input order and
 * checks each one against the groups present so far. It either adds a group holding the members'
 * loads or records a RejectedCombination with the reason. Activated combination names go into the
 * same dictionary, so a later combination can reference an earlier one.
 */
using System.Collections.Generic;
using System.Linq;

namespace FEMur.Loads
{
    /// <summary>
    /// Abstract base class for all load types in structural analysis.
    /// Provides load case classification functionality.
    /// </summary>
    public abstract class Load
    {
        // --- Copy helpers ---
        // Public deep copy: returns a new instance of the same runtime type with copied data.
        public Load DeepCopy() => DeepCopyCore();
        // Internal shallow copy: returns a new reference instance with the same data.
        internal Load ShallowCopy() => (Load)this.MemberwiseClone();

        /// <summary>
        /// Implemented by each derived type to return a fully independent copy.
        /// </summary>
        internal abstract Load DeepCopyCore();

        /// <summary>
        /// Gets a value indicating whether this load is an analysis-setting
        /// load rather than a physical load (e.g. <see cref="LoadToMass"/>,
        /// <see cref="NodalMass"/>, <see cref="LoadCombination"/>). Such loads
        /// are not grouped under a load case like physical loads.
        /// </summary>
        public virtual bool IsAnalysisSetting => false;

        /// <summary>
        /// Gets or sets the load case for this load.
        /// Manual assignment is recommended for clarity and control.
        /// </summary>
        public string LoadCase { get; set; } = "DL";

        /// <summary>
        /// Leaves LoadCase at its "DL" initializer; derived constructors overwrite it with their
        /// own sentinel where they need one.
        /// </summary>
        private protected Load()
        {
        }

        /// <summary>
        /// Every derived copy constructor runs this, so DeepCopy keeps the case name; a null name
        /// becomes "DL".
        /// </summary>
        private protected Load(Load other)
        {
            // Ensure non-null case name
            LoadCase = other.LoadCase ?? "DL";
        }

        private protected Load(string loadCase)
        {
            // A null argument falls back to "DL", so LoadCase is non-null when this constructor
            // finishes.
            LoadCase = loadCase ?? "DL";
        }

        /// <summary>
        /// Returns a string representation of the load.
        /// </summary>
        public override string ToString()
        {
            return $"Load Case: {LoadCase}";
        }
    }

    /// <summary>
    /// Immutable record describing one rejected <see cref="LoadCombination"/>
    /// and why it was rejected.
    /// </summary>
    internal sealed class RejectedCombination
    {
        /// <summary>
        /// Stores its arguments as given. Build passes the normalized member list as
        /// ValidCaseNames, and an empty missing list for every reason except MissingCases.
        /// </summary>
        public RejectedCombination(LoadCombination combination, CombinationRejectionReason reason,
            IReadOnlyList<string> validCaseNames, IReadOnlyList<string> missingCaseNames)
        {
            Combination = combination;
            Reason = reason;
            ValidCaseNames = validCaseNames;
            MissingCaseNames = missingCaseNames;
        }

        public LoadCombination Combination { get; }
        public CombinationRejectionReason Reason { get; }
        public IReadOnlyList<string> ValidCaseNames { get; }
        public IReadOnlyList<string> MissingCaseNames { get; }
    }

    /// <summary>
    /// Output of <see cref="Build"/>: every physical load grouped under its
    /// normalized case name, plus a record for every combination that had to
    /// be rejected. Combinations that did activate appear as ordinary groups
    /// under their <see cref="LoadCombination.CombinedCaseName"/>.
    /// </summary>
    internal sealed class LoadCaseGroups
    {
        /// <summary>
        /// Private, so instances come only from Build, which creates all four collections.
        /// </summary>
        private LoadCaseGroups(List<string> caseNames,
            Dictionary<string, List<Load>> groups,
            HashSet<string> combinationCaseNames,
            List<RejectedCombination> rejected)
        {
            CaseNames = caseNames;
            Groups = groups;
            CombinationCaseNames = combinationCaseNames;
            Rejected = rejected;
        }

        /// <summary>
        /// Distinct normalized case names in first-occurrence order.
        /// </summary>
        public List<string> CaseNames { get; }
        /// <summary>
        /// Maps each name in CaseNames to its loads; a combination's group is a new list that holds
        /// the same load objects as its member groups.
        /// </summary>
        public Dictionary<string, List<Load>> Groups { get; }

        /// <summary>
        /// Names that came from an activated <see cref="LoadCombination"/>.
        /// </summary>
        public HashSet<string> CombinationCaseNames { get; }
        /// <summary>
        /// Rejected combinations in input order, each with the reason from the first check it
        /// failed.
        /// </summary>
        public List<RejectedCombination> Rejected { get; }

        public static LoadCaseGroups Build(IEnumerable<Load> loads)
        {
            if (loads is null) throw new System.ArgumentNullException(nameof(loads));

            // Materialized once because the input is read in both passes.
            var list = loads.ToList();

            var caseNames = new List<string>();
            var groups = new Dictionary<string, List<Load>>();

            // Pass 1 — collect every physical load under its normalized case
            // name. Analysis-setting loads (``IsAnalysisSetting``) and time
            // excitations have no case name: skip them.
            foreach (var load in list)
            {
                // NodalMass, LoadToMass and LoadCombination never form a group, so a combination
                // that names their sentinel cases is rejected as missing.
                if (load.IsAnalysisSetting) continue;
                if (load is ITimeHistoryExcitation) continue;
                // Names are used as stored, without trimming, so a load in case " DL" forms a
                // group separate from "DL".
                var name = load.LoadCase ?? "DL";
                if (!groups.TryGetValue(name, out var bucket))
                {
                    bucket = new List<Load>();
                    groups[name] = bucket;
                    // CaseNames records first-occurrence order, which enumerating the dictionary
                    // does not guarantee.
                    caseNames.Add(name);
                }
                bucket.Add(load);
            }

            // Pass 2 — resolve combinations against the full physical-case set.
            // Validation is per combination: a single missing member is enough
            // to reject the combination on its own, but the others continue to
            // activate.
            var combinationCaseNames = new HashSet<string>();
            var rejected = new List<RejectedCombination>();
            foreach (var combination in list.OfType<LoadCombination>())
            {
                var members = combination.GetNormalizedCaseNames();
                // The checks run in a fixed order: too few members, then missing members, then a
                // name collision, and only the first failure is recorded. After normalization,
                // {DL, DL} has one member and is rejected as TooFewCases.
                if (members.Count < 2)
                {
                    rejected.Add(new RejectedCombination(combination,
                        CombinationRejectionReason.TooFewCases, members, new List<string>()));
                    continue;
                }

                // The lookup includes groups added by earlier combinations in this loop. A
                // combination can therefore name an earlier activated one such as "DL+LL", but not
                // one that comes later in the list.
                var missing = members.Where(n => !groups.ContainsKey(n)).ToList();
                if (missing.Count > 0)
                {
                    rejected.Add(new RejectedCombination(combination,
                        CombinationRejectionReason.MissingCases, members, missing));
                    continue;
                }

                // If the generated name collides with an existing case (a
                // primary case, or another combination) there is no safe
                // place to append the response — refuse it.
                var combinedName = combination.CombinedCaseName;
                // With DL and LL present, a second {DL, LL} produces "DL+LL" again and is
                // rejected, while {LL, DL} produces "LL+DL" and is accepted.
                if (groups.ContainsKey(combinedName))
                {
                    rejected.Add(new RejectedCombination(combination,
                        CombinationRejectionReason.DuplicateName, members, new List<string>()));
                    continue;
                }

                // Concatenates the member groups in member order, so DL=[g] and LL=[p] give [g,
                // p]. A load reached through two members, for example DL and "DL+LL", appears once
                // per occurrence.
                groups[combinedName] = members.SelectMany(n => groups[n]).ToList();
                caseNames.Add(combinedName);
                combinationCaseNames.Add(combinedName);
            }

            return new LoadCaseGroups(caseNames, groups, combinationCaseNames, rejected);
        }
    }
}
