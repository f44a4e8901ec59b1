/*
 * Builds a FEMur LoadCombination from load case names typed into a variable number of text inputs.
 * SolveInstance reads every current input, keeps the trimmed non-blank names and removes
 * duplicates. It needs at least two distinct names before building the combination. The
 * IGH_VariableParameterComponent members let the user add inputs anywhere and remove them while
 * more than two remain. VariableParameterMaintenance then renames and resets each input so the
 * labels stay numbered in order.
 */
using System.Collections.Generic;
using System.Linq;
using FEMur.Loads;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Param_Load = FEMurGH.Params.Param_Load;
using Param_String = Grasshopper.Kernel.Parameters.Param_String;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Grasshopper component that creates a FEMur LoadCombination.
    /// A combination adds the loads of several load cases with a unity factor and
    /// registers the result as a new load case (e.g. DL + EX -> "DL+EX"), so the
    /// combined case is solved independently as one case, which is also valid for
    /// tension/compression-only elements.
    /// </summary>
    public class LoadCombination : GH_Component, IGH_VariableParameterComponent
    {
        public LoadCombination()
            : base("LoadCombination (FEMur)", "LoadComb",
                "Combine loads of multiple load cases into a new load case (e.g. DL + EX -> \"DL+EX\"). " +
                "The combined case is solved independently as one case, which is also valid for tension/compression-only elements. " +
                "Zoom in to add (+) or remove (-) case inputs.",
                "FEMur", "1-5.Load")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Only two inputs exist at first; more are added by the user through the
            // variable-parameter members below.
            pManager.AddTextParameter("Case 1", "C1", "Load case name to combine", GH_ParamAccess.item);
            pManager.AddTextParameter("Case 2", "C2", "Load case name to combine", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "LoadCombination", "LC",
                "LoadCombination setting (connect to AssembleModel Loads input)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var names = new List<string>();

            // The loop runs over the current input count, so inputs the user has inserted are read
            // as well.
            for (int i = 0; i < Params.Input.Count; i++)
            {
                string name = null;
                // Blank or missing entries are skipped. Trimming makes " DL " equal "DL", but the
                // comparison is case-sensitive, so "DL" and "dl" stay distinct. For example, "DL",
                // " DL ", "EX" gives names [DL, DL, EX] and two distinct names, with a warning.
                if (DA.GetData(i, ref name) && !string.IsNullOrWhiteSpace(name))
                {
                    names.Add(name.Trim());
                }
            }

            var distinct = names.Distinct().ToList();

            // Fewer than two distinct names gives nothing to combine, so the component stops with
            // an error.
            if (distinct.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least 2 distinct load case names are required.");
                return;
            }

            if (distinct.Count < names.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Duplicate load case names were merged.");
            }

            DA.SetData(0, new FEMur.Loads.LoadCombination(distinct));
        }

        // ---- IGH_VariableParameterComponent: 入力の追加・削除 ----

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Inputs can be inserted at any position; the output side is fixed.
            return side == GH_ParameterSide.Input;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Removal is refused when only two inputs remain, so the component never has fewer
            // than two.
            return side == GH_ParameterSide.Input && Params.Input.Count > 2;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // The new input is a plain string parameter; its name and settings are filled in by
            // VariableParameterMaintenance.
            return new Param_String();
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        /// <summary>
        /// Besides renumbering, this resets every input to item access and required. Removing Case
        /// 2 of three turns the old Case 3 into Case 2 / C2.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            // 入力の見出し (Case 1, Case 2, ...) を通し番号で振り直す
            for (int i = 0; i < Params.Input.Count; i++)
            {
                var param = Params.Input[i];
                param.Name = $"Case {i + 1}";
                param.NickName = $"C{i + 1}";
                param.Description = "Load case name to combine";
                param.Access = GH_ParamAccess.item;
                param.Optional = false;
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.LoadCombination; }
        }

        public override System.Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved definitions by this GUID, so changing
            // it breaks existing files.
            get { return new System.Guid("7D3A9F42-1B6C-4E85-9A2D-C4F8E5B3A716"); }
        }
    }
}
