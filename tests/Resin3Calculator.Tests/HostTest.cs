using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Eto.Forms;
using Resin3Calculator;
using Resin3Calculator.Services;
using Resin3Calculator.UI;
using Rhino;
using Rhino.DocObjects;
using Rhino.StandIn;
using Rhino.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Resin3Calculator.Tests
{
    /// <summary>
    /// Starts the stand-in host afresh for each test, with its settings in a temporary folder,
    /// and drives the plug-in as a user would: model, selection, command line, panel controls.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string SettingsFolder = Directory.CreateTempSubdirectory("resin3-").FullName;
        protected readonly Resin3CalculatorPlugin Plugin;

        protected HostTest()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // A new process starts in English; the language is static, so it is reset here.
            Loc.CurrentLanguage = "en";
            Plugin = (Resin3CalculatorPlugin)Host.Start(typeof(Resin3CalculatorPlugin).Assembly, SettingsFolder);
        }

        /// <summary>Opens the shipped sample model and selects the named objects.</summary>
        protected static RhinoDoc OpenSample(params string[] selected)
        {
            RhinoDoc doc = RhinoDoc.Open(Path.Combine(AppContext.BaseDirectory, "sample.3dm"), out _);
            foreach (RhinoObject rhinoObject in doc.Objects.Where(o => selected.Contains(o.Name)))
            {
                rhinoObject.Select(true);
            }

            return doc;
        }

        protected static RhinoObject Named(RhinoDoc doc, string name) => doc.Objects.First(o => o.Name == name);

        /// <summary>Types the command and returns the panel that it opened for the active document.</summary>
        protected static Resin3CalculatorPanel RunCommand()
        {
            Assert.True(RhinoApp.RunScript("Resin3Calculator", false));
            return (Resin3CalculatorPanel)Panels.GetPanel(Resin3CalculatorPanel.PanelId, RhinoDoc.ActiveDoc);
        }

        protected static string Text(Control control) => HeadlessPlatform.Render(control);

        /// <summary>The rendering with \n between its lines, to compare several lines at once.</summary>
        protected static string Lines(Control control) => Text(control).Replace(System.Environment.NewLine, "\n");

        /// <summary>The control of type T in the layout row whose caption is <paramref name="caption"/>.</summary>
        protected static T Beside<T>(Control root, string caption) where T : Control =>
            ((Container)root).Children.OfType<TableLayout>().SelectMany(t => t.Rows)
                .Where(r => r.Cells.Any(c => c?.Control is Label l && l.Text == caption))
                .SelectMany(r => r.Cells.Select(c => c?.Control))
                .SelectMany(c => c is Container k ? k.Children.Prepend(c) : new[] { c })
                .OfType<T>().First();

        protected static Button ButtonOf(Control root, string text) =>
            ((Container)root).Children.OfType<Button>().Concat(root is Dialog d ? d.PositiveButtons.Concat(d.NegativeButtons) : Enumerable.Empty<Button>())
                .First(b => b.Text == text);

        /// <summary>Waits up to a second for the panel to show <paramref name="expected"/>, as a user watching it would.</summary>
        protected static void WaitFor(Control panel, string expected)
        {
            for (int i = 0; i < 20 && !Text(panel).Contains(expected); i++)
            {
                Thread.Sleep(50);
            }

            Assert.Contains(expected, Text(panel));
        }

        public void Dispose()
        {
            HeadlessPlatform.DialogShown = null;
            HeadlessPlatform.MessageBoxShown = null;
            Directory.Delete(SettingsFolder, true);
        }
    }
}
