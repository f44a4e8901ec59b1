/*
 * The canvas jobs that open windows, run under a display (xvfb-run): the unit drop-downs of the three force
 * views open their menu on a click and set the unit that is chosen; a double click on a slider opens the
 * slider settings dialog, which a timer fills in and confirms as a user would; the right-click menus
 * (material and joint presets, the solvers' Async/Sync pair) are built and clicked; the play button of
 * EigenModeView starts the animation timer, which advances the phase while the message loop runs, and a
 * second click stops it. The tests run alone, after the others, so that no other test drives Windows Forms
 * meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FEMur.Common.Units;
using FEMur.Example;
using FEMur.Materials;
using FEMurGH.Common;
using FEMurGH.Components.Joints;
using FEMurGH.Components.Materials;
using FEMurGH.Components.Results;
using FEMurGH.Components.Solver;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Xunit;
using static FEMur.Tests.TestHost;
using Timer = System.Windows.Forms.Timer;

namespace FEMur.Tests
{
    /// <summary>Runs the window tests alone, after the others.</summary>
    [CollectionDefinition("Canvas windows", DisableParallelization = true)]
    public class CanvasWindowCollection { }

    [Collection("Canvas windows")]
    public class CanvasWindowTests
    {
        /// <summary>Runs the message loop until <paramref name="done"/> or two seconds have passed.</summary>
        private static void Pump(Func<bool> done, int milliseconds = 2000)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < milliseconds) { Application.DoEvents(); Thread.Sleep(5); }
        }

        /// <summary>Records the new drop-down that paints itself on screen.</summary>
        private sealed class MenuSpy : ToolStripProfessionalRenderer
        {
            private static readonly HashSet<ToolStrip> Seen = new HashSet<ToolStrip>();
            public ToolStripDropDown Shown;
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
            {
                if (e.ToolStrip is ToolStripDropDown menu && Seen.Add(menu)) Shown = menu; // not one left open before
                base.OnRenderToolStripBackground(e);
            }
        }

        /// <summary>Clicks <paramref name="control"/> and returns the drop-down menu that this opens on screen.</summary>
        private static ToolStripDropDown ClickOpensMenu(GH_Component view, GH_Canvas canvas, string control)
        {
            var spy = new MenuSpy();
            ToolStripRenderer old = ToolStripManager.Renderer;
            ToolStripManager.Renderer = spy;
            try
            {
                Assert.Equal(GH_ObjectResponse.Handled, view.Attributes.RespondToMouseDown(canvas, At(canvas, (RectangleF)Field(view.Attributes, control))));
                Pump(() => spy.Shown != null);
            }
            finally { ToolStripManager.Renderer = old; }
            Assert.NotNull(spy.Shown);
            Assert.True(spy.Shown.Visible);
            return spy.Shown;
        }

        private static ToolStripMenuItem Item(ToolStrip menu, string text) =>
            menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text.Trim() == text || i.Text.Trim().StartsWith(text + " "));

        [Theory]
        [InlineData(typeof(BeamForceView))]
        [InlineData(typeof(ReactionForceView))]
        [InlineData(typeof(ShellForceView))]
        public void UnitDropDowns_OpenTheirMenuOnAClick_AndTheChosenUnitIsSetOnTheView(Type type)
        {
            var view = (GH_Component)Activator.CreateInstance(type);
            object Unit(string name) => type.GetProperty(name).GetValue(view);
            var canvas = Render(view);

            var menu = ClickOpensMenu(view, canvas, "_forceUnitDropdownBounds");
            Assert.Equal(new[] { "N", "kN" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.True(Item(menu, "N").Checked);
            Item(menu, "kN").PerformClick();
            Assert.Equal(ForceUnit.kN, Unit("SelectedForceUnit"));

            menu = ClickOpensMenu(view, Render(view), "_lengthUnitDropdownBounds");
            Assert.Equal(new[] { "mm", "m" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Item(menu, "m").PerformClick();
            Assert.Equal(LengthUnit.m, Unit("SelectedLengthUnit"));
            Assert.Equal(ForceUnit.kN, Unit("SelectedForceUnit"));
            menu.Close();
        }

        /// <summary>
        /// Runs <paramref name="open"/>, which shows a modal dialog, while a timer hands each form that comes on top
        /// to the next answer (posted, so that an answer may open a dialog of its own); forms left over are closed.
        /// Returns the forms in the order they were answered.
        /// </summary>
        private static List<Form> Answering(Action open, params Action<Form>[] answers)
        {
            var answered = new List<Form>();
            bool pending = false;
            using var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (pending || top == null || !top.Visible) return;
                Action<Form> answer = answered.Count < answers.Length ? answers[answered.Count] : f => f.Close();
                answered.Add(top);
                pending = true;
                top.BeginInvoke((Action)(() => { pending = false; answer(top); }));
            };
            timer.Start();
            open();
            return answered;
        }

        /// <summary>Types into the dialog's boxes (Decimals, MaxValue, MinValue, CurrentValue) and presses OK.</summary>
        private static Action<Form> Enter(params string[] texts) => form =>
        {
            var boxes = form.Controls.OfType<TextBox>().ToArray();
            for (int i = 0; i < texts.Length; i++) boxes[i].Text = texts[i];
            ((Button)form.AcceptButton).PerformClick();
        };

        [Fact]
        public void SliderSettings_ADoubleClickOpensTheDialog_ABadRangeIsRefused_AndOKSetsTheRangeAndTheHeldValue()
        {
            var view = new BeamForceView { IsDisplaySettingsTabExpanded = true };
            var canvas = Render(view);
            var track = Track(view, "Scale");

            void DoubleClick() => Assert.Equal(GH_ObjectResponse.Handled, view.Attributes.RespondToMouseDoubleClick(canvas, At(canvas, track)));

            // Min above max is refused with a message, and nothing changes. (Under Mono the dialog closes with
            // the message; on Windows it stays open and is closed here as left over.)
            var forms = Answering(DoubleClick, Enter("2", "1", "5", "1"), box => box.Close());
            Assert.Equal(new[] { "Scale - Slider Settings", "Invalid input" }, forms.Take(2).Select(f => f.Text));
            Assert.False(view.SliderConfigs.ContainsKey("Scale"));

            // 1 decimal, 0.5 .. 5, and a value of 9, held to the new maximum.
            Assert.Single(Answering(DoubleClick, Enter("1", "5", "0.5", "9")));
            var config = view.SliderConfigs["Scale"];
            Assert.Equal((0.5, 5.0, 1), (config.Min, config.Max, config.Decimals));
            Assert.Equal(5, view.Scale);
        }

        /// <summary>The component's right-click menu, as the canvas builds it.</summary>
        private static ToolStripDropDown Menu(GH_Component component)
        {
            var menu = new ToolStripDropDown();
            component.AppendAdditionalMenuItems(menu);
            return menu;
        }

        [Fact]
        public void MaterialPresetMenu_SetsThePresetThatTheNextSolutionUses()
        {
            var material = new OneDMaterial();
            var menu = Menu(material);
            Assert.False(Item(menu, "Material Presets").Enabled);
            Assert.True(Item(menu, "Steel").Checked);
            Item(menu, "Aluminum").PerformClick();
            Assert.True(Item(Menu(material), "Aluminum").Checked);

            PluginHost.Solve(material);
            var made = PluginHost.Values<Material_Isotropic>(material, "Mat").Single();
            Assert.Equal(("Aluminum", 70000.0, 0.33, 2.7e-6), (made.Name, made.E, made.Nu, made.Density));
        }

        [Fact]
        public void JointPresetMenu_SetsTheRotationReleasesOfBothEnds()
        {
            var joint = new JointComponent();
            Item(Menu(joint), "Preset: Pin-Rigid").PerformClick();
            Assert.Equal(new[] { true, true, true, false, false, false },
                new[] { joint.StartRX, joint.StartRY, joint.StartRZ, joint.EndRX, joint.EndRY, joint.EndRZ });
            Item(Menu(joint), "Preset: Rigid-Pin").PerformClick();
            Assert.Equal(new[] { false, false, false, true, true, true },
                new[] { joint.StartRX, joint.StartRY, joint.StartRZ, joint.EndRX, joint.EndRY, joint.EndRZ });
        }

        [Fact]
        public void SolverModeMenu_TicksTheCurrentModeAndSwitchesBetweenSyncAndAsync()
        {
            var analysis = new RunAnalysis();
            var menu = Menu(analysis);
            Assert.True(Item(menu, "Asynchronous").Checked);
            Assert.False(Item(menu, "Synchronous").Checked);
            Item(menu, "Synchronous").PerformClick();
            Assert.Equal((SolverExecutionMode.Sync, "Sync"), (analysis.ExecutionMode, analysis.Message));

            menu = Menu(analysis);
            Assert.True(Item(menu, "Synchronous").Checked);
            Item(menu, "Asynchronous").PerformClick();
            Assert.Equal((SolverExecutionMode.Async, "Async"), (analysis.ExecutionMode, analysis.Message));
        }

        [Fact]
        public void EigenModeView_PlayAdvancesThePhaseWithTheTimer_AndASecondClickStopsIt()
        {
            var view = new EigenModeView { IsDisplaySettingsTabExpanded = true };
            new GH_Document().AddObject(view, false); // the timer runs only for a view that sits in a document
            var canvas = Render(view);
            var play = (RectangleF)Field(view.Attributes, "playButton");

            Assert.Equal(GH_ObjectResponse.Handled, view.Attributes.RespondToMouseDown(canvas, At(canvas, play)));
            Assert.True(view.IsAnimating);
            Pump(() => view.AnimationPhase < 0.9);
            Assert.True(view.IsAnimating);
            Assert.InRange(view.AnimationPhase, -1, 0.9);

            view.Attributes.RespondToMouseDown(canvas, At(canvas, play));
            Assert.False(view.IsAnimating);
            double stopped = view.AnimationPhase;
            Pump(() => false, 200);
            Assert.Equal(stopped, view.AnimationPhase);
            view.RemovedFromDocument(null);
        }
    }
}
