/*
 * Writes a model to a .mgt text file, but only when the Export toggle is true; otherwise it only
 * echoes the path with Success false. The extension is enforced, and the file is written by
 * MgtExporter, whose returned path (possibly suffixed when not overwriting) is output. Exporter
 * warnings appear both in the output list and as runtime messages, and any exception turns into an
 * error with Success false.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using FEMurGH.Params;
using FEMurGH.Goo;
using FEMur.Models;
using FEMur.Export;

namespace FEMurGH.Components.Export
{
    /// <summary>
    /// FEMur ModelをMidas iGen MGT形式でexportするコンポーネント
    /// </summary>
    public class ExportMgt : GH_Component
    {
        public ExportMgt()
          : base("Export MGT (FEMur)(WIP)", "ExpMGT(WIP)",
              "Export FEMur Model to Midas iGen MGT file format(WIP)",
              "FEMur", "4.IO")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", 
                "FEMur Model to export", GH_ParamAccess.item);
            pManager.AddTextParameter("FilePath", "FP", 
                "Output file path (.mgt)", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Overwrite", "OW", 
                "True: overwrite existing file, False: create new file with suffix (_001, _002, ...)", 
                GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Export", "E", 
                "Set to True to execute export", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "FP", "Actual file path written", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Success", "S", "True if export was successful", GH_ParamAccess.item);
            pManager.AddTextParameter("Warnings", "W", "Export warnings", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 入力取得
            Model femurModel = null;
            string filePath = null;
            bool overwrite = true;
            bool doExport = false;
            
            // A missing model is an error, while a missing path further down is only a warning;
            // both end the solve with no outputs set.
            if (!DA.GetData(0, ref femurModel) || femurModel == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model is required");
                return;
            }
            if (!DA.GetData(1, ref filePath) || string.IsNullOrWhiteSpace(filePath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "FilePath is required");
                return;
            }
            DA.GetData(2, ref overwrite);
            DA.GetData(3, ref doExport);

            // The Export gate stops the file from being rewritten each time an upstream change
            // triggers a recompute. In this branch the Warnings output is left unset.
            if (!doExport)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Set Export to True to write file");
                
                // 出力
                DA.SetData(0, filePath);
                DA.SetData(1, false);
                return;
            }

            // 拡張子チェック
            if (!filePath.EndsWith(".mgt", StringComparison.OrdinalIgnoreCase))
            {
                // A case-insensitive check keeps "model.MGT" unchanged, while "out/model" becomes
                // "out/model.mgt".
                filePath += ".mgt";
            }

            try
            {
                // Export実行
                var exporter = new MgtExporter();
                // The returned path is output in place of the requested one, because when
                // Overwrite is false the written file may carry a numbered suffix.
                string actualPath = exporter.ExportToFile(femurModel, filePath, overwrite);

                // 出力
                DA.SetData(0, actualPath);
                DA.SetData(1, true);
                DA.SetDataList(2, exporter.Warnings);
                
                // Warnings をランタイムメッセージに追加
                foreach (var warning in exporter.Warnings)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
                }
            }
            catch (Exception ex)
            {
                // On failure, output 0 returns the path with the extension added, not a written
                // file.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Export failed: " + ex.Message);
                DA.SetData(0, filePath);
                DA.SetData(1, false);
            }
        }

        protected override Bitmap Icon => Properties.Resources.ExportMGT;
        public override Guid ComponentGuid => new Guid("9BC3DD85-952A-4798-B12D-DA1AC75468F8");
    }
}
