/*
 * Builds one time history load that reuses the loads of a named static load case as its spatial
 * pattern and scales them over time by a time function. The component checks that the case name
 * and function are present and warns if the new case name equals the source name. It then wraps a
 * TimeHistoryLoad built from the name, function and scale, under its own load case, in a GH_Load.
 * If that constructor throws an ArgumentException, the component shows the message as an error
 * instead of failing the solve.
 */
using System;
using System.Drawing;
using FEMur.Loads;
using FEMurGH.Goo;
using FEMurGH.Params;
using FEMurGH.Properties;
using Grasshopper.Kernel;

namespace FEMurGH.Components.Loads
{
    public class TimeHistoryLoadComponent : GH_Component
    {
        public TimeHistoryLoadComponent()
            : base("Time History Load (FEMur)(WIP)", "TH Load(WIP)", "Use the loads of a static load case as the spatial pattern and multiply them by a time function. Point, element, floor and surface loads are all supported. Prescribed displacements in the source case are ignored.(WIP)", "FEMur", "1-5.Load") { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("SourceCase", "Src", "Static load case name used as the spatial pattern (it is still solved by static analysis)", GH_ParamAccess.item);
            pManager.AddParameter(new Param_TimeFunction(), "Function", "F", "Dimensionless time function", GH_ParamAccess.item);
            pManager.AddNumberParameter("Scale", "S", "Scale factor", GH_ParamAccess.item, 1.0);
            pManager.AddTextParameter("LoadCase", "LC", "Time history load case name", GH_ParamAccess.item, "TH");
            // Scale and LoadCase can be left unconnected, in which case the registered defaults
            // 1.0 and "TH" apply.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "Load", "L", "FEMur TimeHistoryLoad", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string sourceCase = null;
            // A name that is empty or only whitespace counts as missing, so the component returns
            // early with no output.
            if (!DA.GetData(0, ref sourceCase) || string.IsNullOrWhiteSpace(sourceCase))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "SourceCase is required.");
                return;
            }

            GH_TimeFunction functionGoo = null;
            // The null test on Value also catches a connected wire that carries an empty function
            // wrapper.
            if (!DA.GetData(1, ref functionGoo) || functionGoo?.Value == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Function is required.");
                return;
            }

            double scale = 1.0;
            // The return value is ignored on purpose: when nothing arrives, the local default
            // equals the registered default.
            DA.GetData(2, ref scale);

            string loadCase = "TH";
            DA.GetData(3, ref loadCase);

            // The comparison is exact and case-sensitive, so "th" against "TH" raises no warning;
            // either way the load is still built.
            if (loadCase == sourceCase)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "LoadCase is the same as SourceCase. Static and time history results with the same name are hard to tell apart.");
            }

            try
            {
                var load = new TimeHistoryLoad(sourceCase, functionGoo.Value, scale)
                {
                    LoadCase = loadCase
                };
                DA.SetData(0, new GH_Load(load));
            }
            catch (ArgumentException ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        protected override Bitmap Icon => Resources.TimeHistoryLoad;

        public override Guid ComponentGuid => new("9474C2CD-1544-4505-90FE-CDE7FC181E10");
    }
}
