/*
 * Tests of plug-in components run as the host runs them: inputs are set on the input parameters,
 * the component collects its data and solves, and the outputs and runtime messages are read back.
 * They cover a section creator, a material passed through the material parameter into its
 * deconstructor, and the error paths of an invalid and of a missing required input.
 */
using FEMur.CrossSections;
using FEMurGH.Components.Materials;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Xunit;

namespace FEMur.Tests
{
    public class PluginComponentTests
    {
        private static readonly GH_Path Path0 = new GH_Path(0);

        /// <summary>Sets one item on each given input (index, value), then collects and solves.</summary>
        private static T Run<T>(T component, params (int Input, object Value)[] inputs) where T : GH_Component
        {
            foreach (var (input, value) in inputs)
                component.Params.Input[input].AddVolatileData(Path0, 0, value);
            component.CollectData();
            component.ComputeData();
            return component;
        }

        private static List<IGH_Goo> Output(GH_Component component, int index)
            => component.Params.Output[index].VolatileData.AllData(true).ToList();

        [Fact]
        public void CrossSectionRectangle_GivesSolidBoxSectionWithAreaAndGeneratedName()
        {
            var component = Run(new FEMurGH.Components.CrossSections.CrossSection_Rectangle(), (1, 200.0), (2, 400.5));

            var section = Assert.IsType<CrossSection_Box>(((GH_Goo<CrossSection>)Assert.Single(Output(component, 0))).Value);
            Assert.Equal(200 * 400.5, section.A, 6);
            Assert.Equal("□-200x400.5", section.Name);
            Assert.Empty(component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void Material_FlowsThroughTheMaterialParameterIntoItsDeconstructor()
        {
            // Only E is given: ν and ρ come from the Steel preset, G from E and ν.
            var material = Run(new OneDMaterial(), (2, 210000.0));
            var goo = Assert.Single(Output(material, 0));

            var parts = Run(new Deconstruct1DMaterial(), (0, goo));

            Assert.Equal(210000.0, Assert.IsType<GH_Number>(Assert.Single(Output(parts, 2))).Value);
            Assert.Equal(210000.0 / 2.6, Assert.IsType<GH_Number>(Assert.Single(Output(parts, 3))).Value, 6);
            Assert.Equal(0.3, Assert.IsType<GH_Number>(Assert.Single(Output(parts, 4))).Value, 12);
        }

        [Fact]
        public void InvalidOrMissingRequiredInput_GivesRuntimeMessageAndNoOutput()
        {
            // The component's own check: A must be positive.
            var custom = Run(new FEMurGH.Components.CrossSections.CrossSection_Custom(), (1, 0.0), (2, 1e6), (3, 1e6), (4, 1e6));
            Assert.Contains("A must be greater than 0.", custom.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Empty(Output(custom, 0));

            // H is a required input: without it the host does not solve and warns.
            var rectangle = Run(new FEMurGH.Components.CrossSections.CrossSection_Rectangle(), (1, 200.0));
            Assert.Contains(rectangle.RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.Contains("H"));
            Assert.Empty(Output(rectangle, 0));
        }
    }
}
