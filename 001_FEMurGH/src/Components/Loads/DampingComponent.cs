/*
 * Turns one of three damping definitions, selected by an integer Type, into a FEMur Damping object
 * for time history analysis. Every input is optional, and SolveInstance records which ones were
 * actually supplied before choosing a Damping factory method. Invalid combinations produce a
 * warning or error and an early return, which leaves all outputs empty. Otherwise the Damping is
 * wrapped in GH_Load, and the Alpha and Beta held by the resulting object are also output, so
 * coefficients derived from frequencies are visible.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using FEMur.Loads;
using FEMurGH.Goo;
using FEMurGH.Params;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Damping input for time history analysis (WIP).
    /// </summary>
    public class DampingComponent : GH_Component
    {
        public DampingComponent()
          : base("Damping (FEMur)(WIP)", "Damping(WIP)",
              "Damping for time history analysis. Specify exactly one per model.(WIP)",
              "FEMur", "1-5.Load")
        { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Type", "T",
                "Damping type as an integer: 0 = Rayleigh (Alpha/Beta, or f1/h1/f2/h2), 1 = StiffnessProportional (f1/h1), 2 = Modal (Ratios, modal superposition only)",
                GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Alpha[1/s]", "a", "Mass-proportional coefficient (Rayleigh)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Beta[s]", "b", "Stiffness-proportional coefficient (Rayleigh)", GH_ParamAccess.item);
            pManager.AddNumberParameter("f1[Hz]", "f1", "First frequency (Rayleigh from two points, or StiffnessProportional)", GH_ParamAccess.item);
            pManager.AddNumberParameter("h1", "h1", "Damping ratio at f1 (e.g. 0.02)", GH_ParamAccess.item);
            pManager.AddNumberParameter("f2[Hz]", "f2", "Second frequency (Rayleigh from two points)", GH_ParamAccess.item);
            pManager.AddNumberParameter("h2", "h2", "Damping ratio at f2", GH_ParamAccess.item);
            pManager.AddNumberParameter("Ratios", "R", "Modal damping ratios. One value applies to all modes, or one per mode (Modal)", GH_ParamAccess.list);
            // All inputs are marked optional here, so checking for missing data is done in
            // SolveInstance, per Type.
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "Damping", "D", "FEMur Damping", GH_ParamAccess.item);
            pManager.AddNumberParameter("Alpha[1/s]", "a", "Resulting mass-proportional coefficient (0 for Modal)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Beta[s]", "b", "Resulting stiffness-proportional coefficient (0 for Modal)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int type = 0;
            // If Type is unwired, the registered default 0 (Rayleigh) is read, and the local 0 is
            // the fallback.
            DA.GetData(0, ref type);

            double alpha = 0.0, beta = 0.0;
            double f1 = 0.0, h1 = 0.0, f2 = 0.0, h2 = 0.0;

            // Each flag records whether that input was supplied; unsupplied values stay at 0.0,
            // which is why the branches below test the flags rather than the numbers.
            bool hasAlpha = DA.GetData(1, ref alpha);
            bool hasBeta = DA.GetData(2, ref beta);
            bool hasF1 = DA.GetData(3, ref f1);
            bool hasH1 = DA.GetData(4, ref h1);
            bool hasF2 = DA.GetData(5, ref f2);
            bool hasH2 = DA.GetData(6, ref h2);

            var ratios = new List<double>();
            DA.GetDataList(7, ratios);

            Damping damping;
            // An ArgumentException thrown by any Damping factory inside the switch is turned into
            // an error message by the catch below, and no output is set.
            try
            {
                switch (type)
                {
                    case 0:
                        // Precedence rule: when all four of f1, h1, f2 and h2 are present, the
                        // two-frequency derivation wins and any Alpha or Beta input is only noted
                        // as ignored.
                        if (hasF1 && hasH1 && hasF2 && hasH2)
                        {
                            if (hasAlpha || hasBeta)
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                                    "Alpha and Beta are ignored because f1, h1, f2 and h2 are given.");
                            }
                            damping = Damping.RayleighFromFrequencies(f1, h1, f2, h2);
                        }
                        else
                        {
                            // A partial frequency set, for example f1 and h1 without f2, cannot be
                            // used, so the branch falls back to Alpha and Beta and warns.
                            if (hasF1 || hasH1 || hasF2 || hasH2)
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                    "f1, h1, f2 and h2 must all be given to derive Rayleigh coefficients. Alpha and Beta are used instead.");
                            }
                            // Only one of Alpha or Beta is needed; the other stays 0.0. For
                            // example, Alpha = 0.5 alone gives Rayleigh(0.5, 0.0), which is purely
                            // mass-proportional.
                            if (!hasAlpha && !hasBeta)
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                    "Rayleigh damping requires Alpha/Beta or f1, h1, f2 and h2.");
                                return;
                            }
                            damping = Damping.Rayleigh(alpha, beta);
                        }
                        break;

                    case 1:
                        // Stiffness-proportional damping is defined from a single frequency and
                        // ratio, so f1 and h1 are both required and f2/h2 are not read.
                        if (!hasF1 || !hasH1)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                "StiffnessProportional damping requires f1 and h1.");
                            return;
                        }
                        damping = Damping.StiffnessProportional(f1, h1);
                        break;

                    case 2:
                        // An empty list means the Ratios input was unwired or empty; a single
                        // value or one value per mode is passed on unchanged.
                        if (ratios.Count == 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                "Modal damping requires Ratios.");
                            return;
                        }
                        damping = Damping.Modal(ratios);
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                            "Modal damping ratios are used only by the modal superposition method (Run Time History, Method = 1).");
                        break;

                    // Any other integer is an error rather than a warning, and nothing is output.
                    default:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                            "Type must be 0 (Rayleigh), 1 (StiffnessProportional) or 2 (Modal).");
                        return;
                }
            }
            catch (ArgumentException ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return;
            }

            // Alpha and Beta are read back from the Damping object, not from the inputs, so the
            // outputs reflect what the chosen factory produced.
            DA.SetData(0, new GH_Load(damping));
            DA.SetData(1, damping.Alpha);
            DA.SetData(2, damping.Beta);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Damping;

        public override Guid ComponentGuid => new Guid("23313192-B59A-4714-84C5-A29469A3CB14");
    }
}
