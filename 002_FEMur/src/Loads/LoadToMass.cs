/*
 * Describes which load cases are turned into mass for dynamic analysis. It holds a factor per
 * case, direction switches, object-type switches and a gravity value in m/s². The class only
 * stores and validates this configuration, and the conversion itself does not happen here.
 * TryBuildEntries turns parallel name and factor lists from a user interface into entries, with
 * errors and warnings. FindDuplicateLoadCaseNames scans several LoadToMass objects for repeated
 * case names. Both use the private FindDuplicateNames helper, which compares names ordinally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace FEMur.Loads
{
    /// <summary>
    /// Analysis setting that converts the weight of load cases into mass.
    /// </summary>
    /// <remarks>
    /// LoadToMass is an analysis setting — it has no physical action of its
    /// own. Each <see cref="LoadToMassEntry"/> names a load case and the
    /// factor applied to it.
    /// </remarks>
    public sealed class LoadToMass : Load
    {
        /// <inheritdoc />
        public override bool IsAnalysisSetting => true;

        /// <summary>
        /// May hold the same case name more than once, and each occurrence stays a separate entry.
        /// </summary>
        public List<LoadToMassEntry> Entries { get; set; } = new List<LoadToMassEntry>();

        // Direction flags — at least one should be true in normal use
        public bool ApplyX { get; set; } = true;
        public bool ApplyY { get; set; } = true;
        public bool ApplyZ { get; set; } = true;

        // Object-type flags
        public bool bNodal { get; set; } = true;
        public bool bBeam { get; set; } = true;
        public bool bFloor { get; set; } = true;

        // [m/s²]
        public double Gravity { get; set; } = 9.806;
        public bool bPres { get; set; } = true;
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadToMass"/> class
        /// with default values
        /// (<c>_LOADTOMASS</c> sentinel, all directions and all object types
        /// enabled).
        /// </summary>
        public LoadToMass() : base()
        {
            // Sentinel case name; grouping skips this object because of IsAnalysisSetting, not
            // because of the name.
            LoadCase = "_LOADTOMASS";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadToMass"/> class
        /// with explicit configuration.
        /// </summary>
        /// <param name="entries">The load-case factor entries to apply.</param>
        /// <param name="applyX">Apply X-direction components.</param>
        /// <param name="applyY">Apply Y-direction components.</param>
        /// <param name="applyZ">Apply Z-direction components.</param>
        /// <param name="bNodal">Apply nodal loads and masses.</param>
        /// <param name="bBeam">Apply beam-directed masses.</param>
        /// <param name="bFloor">Apply floor-directed forces.</param>
        public LoadToMass(List<LoadToMassEntry> entries,
                          bool applyX = true, bool applyY = true, bool applyZ = true,
                          bool bNodal = true, bool bBeam = true, bool bFloor = true, bool bPres = true,
                          double gravity = 9.806) : this()
        {
            // A null list becomes empty; a non-null list is stored by reference, so the caller's
            // later edits to it show up here.
            Entries = entries ?? new List<LoadToMassEntry>();
            ApplyX = applyX;
            ApplyY = applyY;
            ApplyZ = applyZ;
            this.bNodal = bNodal;
            this.bBeam = bBeam;
            this.bFloor = bFloor;
            this.bPres = bPres;
            Gravity = gravity;
        }

        /// <summary>
        /// Copies every setting and rebuilds each entry as a new LoadToMassEntry, so editing an
        /// entry of the copy leaves the original unchanged.
        /// </summary>
        public LoadToMass(LoadToMass other) : base(other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            ApplyX = other.ApplyX;
            ApplyY = other.ApplyY;
            ApplyZ = other.ApplyZ;
            bNodal = other.bNodal;
            bBeam = other.bBeam;
            bPres = other.bPres;
            Gravity = other.Gravity;
            bFloor = other.bFloor;
            Entries = new List<LoadToMassEntry>();
            foreach (var e in other.Entries)
                Entries.Add(new LoadToMassEntry(e.LoadCaseName, e.Factor));
        }

        internal override Load DeepCopyCore() => new LoadToMass(this);

        /// <summary>
        /// Gets a compact label of enabled direction components, for example "XYZ".
        /// </summary>
        public string GetDirectionLabel()
        {
            // Letters always appear in X, Y, Z order: with only ApplyY and ApplyZ set the label is
            // "YZ", and with none set it is "-".
            var s = "";
            if (ApplyX) s += "X";
            if (ApplyY) s += "Y";
            if (ApplyZ) s += "Z";
            return s.Length > 0 ? s : "-";
        }

        public override string ToString()
        {
            // A null or empty entry list gives a fixed label instead of empty parentheses.
            if (Entries == null || Entries.Count == 0)
                return "LoadToMass (empty)";
            var parts = new List<string>();
            foreach (var e in Entries)
                parts.Add($"{e.LoadCaseName}×{e.Factor:F2}");
            // Directions XYZ with entries DL×1.0 and LL×0.5 give "LoadToMass[XYZ] (DL×1.00,
            // LL×0.50)".
            return $"LoadToMass[{GetDirectionLabel()}] ({string.Join(", ", parts)})";
        }

        /// <summary>
        /// Builds entries from UI-style load case names and factors.
        /// <para>
        /// <paramref name="factors"/> may hold 0, 1, or a count matching
        /// <paramref name="loadCaseNames"/>: 0 entries mean a factor of
        /// <c>1.0</c>, 1 entry applies to every name, otherwise each factor
        /// belongs to the same index.
        /// Empty names are skipped. Duplicates are <b>kept</b> (not merged):
        /// each occurrence yields its own entry, so their factors add up.
        /// </para>
        /// The factor count is compared with the full name count, including
        /// empty name slots.
        /// </summary>
        /// <param name="loadCaseNames">Load case names (a null list is treated as empty).</param>
        /// <param name="factors">Factor count 0/1/same as <paramref name="loadCaseNames"/>; null means no factors.</param>
        /// <param name="entries">Built entries (duplicates preserved).</param>
        /// <param name="error">Non-null when the inputs cannot form a valid entry set.</param>
        /// <param name="warnings">Non-fatal notes (empty names skipped, duplicate names summed) to surface to the user.</param>
        /// <returns><c>true</c> when entries were built; <c>false</c> when no valid name was given or on a count mismatch.</returns>
        public static bool TryBuildEntries(
            IList<string> loadCaseNames,
            IList<double> factors,
            out List<LoadToMassEntry> entries,
            out string error,
            out List<string> warnings)
        {
            // All three outputs are assigned first, so callers get non-null entries and warnings
            // even on failure; error stays null on success.
            entries = new List<LoadToMassEntry>();
            error = null;
            warnings = new List<string>();

            var namesCount = loadCaseNames?.Count ?? 0;
            var nonEmptyNames = new List<string>();
            var nameIndices = new List<int>();
            var emptyNameCount = 0;
            for (var i = 0; i < namesCount; i++)
            {
                // A null slot trims to null and counts as empty, like a whitespace-only name.
                // nameIndices keeps each kept name's original slot for the factor lookup.
                var name = loadCaseNames[i]?.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    emptyNameCount++;
                    continue;
                }
                nonEmptyNames.Add(name);
                nameIndices.Add(i);
            }
            if (emptyNameCount > 0)
                warnings.Add($"{emptyNameCount} empty load case name(s) were ignored.");
            // This check comes before the factor-count check, so all-empty names report this error
            // even when the factor count is also wrong.
            if (nonEmptyNames.Count == 0)
            {
                error = "No valid load case name was given.";
                return false;
            }

            var factorCount = factors?.Count ?? 0;
            // Compared with namesCount, empty slots included: names [DL, "", LL] accept 0, 1 or 3
            // factors but reject 2.
            if (factorCount > 1 && factorCount != namesCount)
            {
                error = $"Factors count ({factorCount}) must be 0, 1, or equal to LoadCases count ({namesCount}).";
                return false;
            }

            for (var i = 0; i < nonEmptyNames.Count; i++)
            {
                double factor;
                // Names [DL, "", LL] with factors [1.0, 9.0, 0.5] use original indices 0 and 2 and
                // give DL×1.0 and LL×0.5, ignoring the factor in the empty slot. A single factor
                // applies to every name.
                if (factorCount == 0) factor = 1.0;
                else if (factorCount == 1) factor = factors[0];
                else factor = factors[nameIndices[i]];

                entries.Add(new LoadToMassEntry(nonEmptyNames[i], factor));
            }
            // Duplicates only raise a warning; the entries are already built, so a repeated name
            // gives one entry per occurrence.
            var duplicates = FindDuplicateNames(nonEmptyNames);
            if (duplicates.Count > 0)
                warnings.Add(
                    "Duplicate load case name(s) "
                    + string.Join(", ", duplicates)
                    + " are converted to mass more than once; their factors are summed.");
            return true;
        }

        /// <summary>
        /// Finds load case names referenced more than once across the given
        /// <see cref="LoadToMass"/> entries (each name once, in first-occurrence order).
        /// Such duplicates are well defined but easy to mistake for an accidental re-entry
        /// (see <see cref="TryBuildEntries"/> for the factor-summing rule).
        /// </summary>
        public static List<string> FindDuplicateLoadCaseNames(IEnumerable<LoadToMass> loadToMassList)
        {
            // A null sequence yields no duplicates; null LoadToMass objects, null entry lists and
            // empty names are skipped below.
            if (loadToMassList == null) return new List<string>();

            var names = new List<string>();
            foreach (var entryObject in loadToMassList)
            {
                var entries = entryObject?.Entries;
                if (entries == null) continue;
                foreach (var entry in entries)
                {
                    // Names are compared as stored, without trimming, so " DL" and "DL" are not
                    // reported as duplicates.
                    var name = entry?.LoadCaseName;
                    if (!string.IsNullOrEmpty(name))
                        names.Add(name);
                }
            }
            return FindDuplicateNames(names);
        }

        static List<string> FindDuplicateNames(IEnumerable<string> names)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var duplicates = new List<string>();
            foreach (var name in names)
            {
                // A name is reported once, when it is seen for the second time, so [DL, LL, DL,
                // DL] yields [DL]. Comparison is case-sensitive.
                if (!seen.Add(name) && !duplicates.Contains(name, StringComparer.Ordinal))
                    duplicates.Add(name);
            }
            return duplicates;
        }
    }
}
