/*
 * Reads a .mgt file into a model when the Import toggle is true, wrapping the result for output
 * together with MgtImporter's warnings. Unlike export, the path is used as given, with no
 * extension check. The Model output stays unset when import is off or fails, and only Success
 * reports false.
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
    /// Midas iGen MGT ファイルを読み込んで FEMur Model に変換するコンポーネント
    /// </summary>
    public class ImportMgt : GH_Component
    {
        public ImportMgt()
          : base("Import MGT (FEMur)(WIP)", "ImpMGT(WIP)",
              "Import Midas iGen MGT file and convert to FEMur Model(WIP)",
              "FEMur", "4.IO")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "FP",
                "Input MGT file path (.mgt)", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Import", "I",
                "Set to True to execute import", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M",
                "Imported FEMur Model", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Success", "S",
                "True if import was successful", GH_ParamAccess.item);
            pManager.AddTextParameter("Warnings", "W",
                "Import warnings", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 入力取得
            string filePath = null;
            bool doImport = false;

            if (!DA.GetData(0, ref filePath) || string.IsNullOrWhiteSpace(filePath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "FilePath is required");
                return;
            }
            DA.GetData(1, ref doImport);

            // The Import gate avoids re-reading the file on every recompute; only Success is set
            // in this branch.
            if (!doImport)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Set Import to True to read file");

                DA.SetData(1, false);
                return;
            }

            try
            {
                var importer = new MgtImporter();
                // The importer is created fresh each solve, so its Warnings cover only this file.
                Model femurModel = importer.ImportFromFile(filePath);

                // The model is wrapped in GH_Model so the Model parameter can carry it to
                // downstream components.
                DA.SetData(0, new GH_Model(femurModel));
                DA.SetData(1, true);
                DA.SetDataList(2, importer.Warnings);
            }
            catch (Exception ex)
            {
                // Any exception from reading or conversion is caught here, and the message is
                // shown as the component error.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Import failed: " + ex.Message);
                DA.SetData(1, false);
            }
        }

        protected override Bitmap Icon => Properties.Resources.Import_MGT;
        public override Guid ComponentGuid => new Guid("A7E4F1C3-6B28-4D9A-8F15-3C2E7A9D0B56");
    }
}
