/*
 * Runs before the plug-in's components load. It gives the FEMur tab the short name FEM, the symbol
 * F and an icon from the resources, then lets loading continue.
 */
using Grasshopper;
using Grasshopper.Kernel;
using FEMurGH.Properties;

namespace FEMurGH
{
    public class TabProperties : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            var server = Instances.ComponentServer;
            server.AddCategoryShortName("FEMur", "FEM");
            server.AddCategorySymbolName("FEMur", 'F');
            server.AddCategoryIcon("FEMur", Resources.FEMur);

            return GH_LoadingInstruction.Proceed;
        }
    }
}
