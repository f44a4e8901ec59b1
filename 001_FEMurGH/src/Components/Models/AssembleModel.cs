/*
 * Builds a FEMur model from everything the creator components make: elements, supports (nodal
 * supports and the surface springs of SurfaceSpringSupport), loads (with masses, combinations and
 * the other analysis settings that travel as loads), joints, and the ModelSettings of
 * AssembleModelSettings. The settings give the node tolerance and the split flags to the core's
 * Model.Assemble, and each of their rigid diaphragms becomes a node selector: a node belongs to the
 * diaphragm when it lies on the diaphragm's surface, within the diaphragm's tolerance, inside its
 * trimmed boundary. Assembly warnings become runtime warnings and its notes remarks. The preview
 * draws the model's joints with JointRenderer and an arrow for each local axis of each element
 * (x red, y green, z blue) from the element's centre.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Joints;
using FEMur.Loads;
using FEMur.Models;
using FEMur.Supports;
using FEMurGH.Common.Drawing;
using FEMurGH.Common.Settings;
using FEMurGH.Extensions;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace FEMurGH.Components.Models
{
    /// <summary>
    /// Grasshopper component that assembles a FEMur Model from elements, supports, loads, joints
    /// and model settings.
    /// </summary>
    public class AssembleModel : GH_Component
    {
        /// <summary>Length of a local-axis arrow as a fraction of its element's size.</summary>
        private const double AxisArrowRatio = 0.2;

        // Preview of the last assembled model.
        private List<JointRenderer.JointVisual> _jointVisuals = new List<JointRenderer.JointVisual>();
        private List<LocalAxisArrow> _axisArrows = new List<LocalAxisArrow>();

        public AssembleModel()
          : base("AssembleModel (FEMur)", "AssembleModel",
              "Assemble a FEMur Model from elements, supports, loads and joints. Nodes are created at the element end points (points within the node tolerance share one node) and every part is tied to its node or element.",
              "FEMur", "1-7.Model")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Properties.Resources.AssembleModel;

        public override Guid ComponentGuid => new Guid("AB7E4CE5-85B7-4FE2-87FF-685FFBD5F62A");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Element(), "Elements", "E", "Elements (beams, trusses, shells)", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Support(), "Supports", "S", "Supports and surface springs", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Load(), "Loads", "L", "Loads, masses, load combinations and other analysis settings", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Joint(), "Joints", "J", "Joints (end releases of line elements)", GH_ParamAccess.list);
            pManager.AddParameter(new Param_ModelSettings(), "Settings", "Settings",
                "Model settings from AssembleModelSettings (node tolerance, rigid diaphragms, intersection detection). Default: tolerance 0.001 mm, no splitting.",
                GH_ParamAccess.item);

            for (int i = 1; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "FEMur Model", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _jointVisuals = new List<JointRenderer.JointVisual>();
            _axisArrows = new List<LocalAxisArrow>();

            var elements = new List<ElementBase>();
            var supports = new List<SupportBase>();
            var loads = new List<Load>();
            var joints = new List<Joint>();
            ModelSettings settings = null;

            DA.GetDataList(0, elements);
            elements.RemoveAll(e => e == null);
            if (elements.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Elements are required");
                return;
            }
            DA.GetDataList(1, supports);
            DA.GetDataList(2, loads);
            DA.GetDataList(3, joints);
            DA.GetData(4, ref settings);
            settings ??= new ModelSettings();

            var options = new ModelAssemblyOptions(settings.NodeTolerance)
            {
                SplitElementsAtNodes = settings.SplitElementsAtNodes,
                SplitElementsAtIntersections = settings.SplitElementsAtIntersections,
            };
            // A setting made without a surface (its parameterless constructor) is left out.
            List<Func<Point3, bool>> diaphragms = settings.RigidDiaphragms
                .Where(d => d?.Surface != null)
                .Select(DiaphragmSelector)
                .ToList();

            var infos = new List<string>();
            var warnings = new List<string>();
            Model model = Model.Assemble(elements, supports, loads, joints, options, diaphragms, infos, warnings);

            foreach (string warning in warnings)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
            }
            foreach (string info in infos)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, info);
            }

            BuildPreview(model);
            DA.SetData(0, model);
        }

        /// <summary>
        /// The node selector of one rigid diaphragm: true for a point whose closest point on the
        /// surface lies within the diaphragm's tolerance and, on a trimmed face, not outside the trim.
        /// </summary>
        private static Func<Point3, bool> DiaphragmSelector(RigidDiaphragmSetting diaphragm)
        {
            Surface surface = diaphragm.Surface;
            double tolerance = diaphragm.Tolerance;
            return position =>
            {
                Point3d point = position.ToRhinoPoint3d();
                if (!surface.ClosestPoint(point, out double u, out double v))
                {
                    return false;
                }
                if (surface.PointAt(u, v).DistanceTo(point) > tolerance)
                {
                    return false;
                }
                return surface is not BrepFace face || face.IsPointOnFace(u, v) != PointFaceRelation.Exterior;
            };
        }

        /// <summary>
        /// Collects the joint symbols and the local-axis arrows of <paramref name="model"/>. Elements
        /// without local axes get them from their nodes; an element whose axes cannot be formed
        /// (zero length) draws no arrows.
        /// </summary>
        private void BuildPreview(Model model)
        {
            foreach (ElementBase element in model.Elements)
            {
                if (!element.TryGetLocalCoordinateSystem(out double[] ex, out double[] ey, out double[] ez))
                {
                    try
                    {
                        element.CalcLocalAxis(model.Nodes);
                    }
                    catch (InvalidOperationException)
                    {
                        continue;
                    }
                    if (!element.TryGetLocalCoordinateSystem(out ex, out ey, out ez))
                    {
                        continue;
                    }
                }

                List<Point3d> points = (element.Points ?? new List<Point3>()).Select(p => p.ToRhinoPoint3d()).ToList();
                if (points.Count == 0)
                {
                    continue;
                }

                var center = new Point3d(points.Average(p => p.X), points.Average(p => p.Y), points.Average(p => p.Z));
                double size = points.SelectMany(a => points, (a, b) => a.DistanceTo(b)).Max();
                double length = size * AxisArrowRatio;
                AddAxisArrow(center, ex, length, Color.Red, "x");
                AddAxisArrow(center, ey, length, Color.Green, "y");
                AddAxisArrow(center, ez, length, Color.Blue, "z");
            }

            _jointVisuals = JointRenderer.GenerateJointVisuals(model.Joints, model.Elements, model.Nodes);
        }

        private void AddAxisArrow(Point3d start, double[] axis, double length, Color color, string label)
        {
            var direction = new Vector3d(axis[0], axis[1], axis[2]);
            _axisArrows.Add(new LocalAxisArrow
            {
                Start = start,
                End = start + direction * length,
                Color = color,
                Label = label,
            });
        }

        public override bool IsPreviewCapable => true;

        public override BoundingBox ClippingBox
        {
            get
            {
                var box = base.ClippingBox;
                foreach (var arrow in _axisArrows)
                {
                    box.Union(arrow.Start);
                    box.Union(arrow.End);
                }
                foreach (var visual in _jointVisuals)
                {
                    box.Union(visual.StartPosition);
                    box.Union(visual.EndPosition);
                }
                return box;
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            var display = args.Display;
            foreach (var arrow in _axisArrows)
            {
                display.DrawArrow(new Line(arrow.Start, arrow.End), arrow.Color, 0.0, 0.2);
                display.Draw2dText(arrow.Label, arrow.Color, arrow.End, false, 12);
            }

            JointRenderer.DrawJointVisuals(display, _jointVisuals);
        }
    }
}
