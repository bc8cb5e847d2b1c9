/*
 * Registers the calculator panel with Rhino when the command object is constructed, and each run
 * of the command opens that panel only if it is not already shown. The constructor also stores
 * itself in the static Instance, so Instance stays null until Rhino has created the command. If
 * opening fails, the full error goes to the command history, a short one goes to a message box,
 * and the run reports failure.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Resin3Calculator.UI;

namespace Resin3Calculator.Commands
{
    /// <summary>
    /// Rhino-Kommando zum Öffnen des Resin³-Calculator-Dockable-Panels.
    /// </summary>
    public class ShowResin3CalculatorCommand : Command
    {
        /// <summary>
        /// Name of the icon resource embedded in the assembly that is passed to RegisterPanel with
        /// it.
        /// </summary>
        private const string PanelIconResourceId =
            "Resin3Calculator.Resources.PanelIcon.png";

        public ShowResin3CalculatorCommand()
        {
            // The panel is registered per document (PanelType.PerDoc) under the panel class
            // Resin3CalculatorPanel.
            Panels.RegisterPanel(
                PlugIn,
                typeof(Resin3CalculatorPanel),
                "Resin³ Calculator",
                System.Reflection.Assembly.GetExecutingAssembly(),
                PanelIconResourceId,
                PanelType.PerDoc);

            Instance = this;
        }

        public static ShowResin3CalculatorCommand Instance { get; private set; }

        public override string EnglishName => "Resin3Calculator";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                var panelId = Resin3CalculatorPanel.PanelId;
                // Opening is skipped when the panel is already visible, so a second run leaves the
                // panel as it is and still returns Success.
                if (!Panels.IsPanelVisible(panelId))
                {
                    Panels.OpenPanel(panelId);
                }

                return Result.Success;
            }
            catch (System.Exception ex)
            {
                // The full exception text, including the stack trace, goes to the command line,
                // while the dialog shows only ex.Message.
                RhinoApp.WriteLine($"Resin3Calculator: Fehler beim Oeffnen des Panels - {ex}");
                Dialogs.ShowMessage(
                    $"Beim Oeffnen des Resin³-Calculator-Panels ist ein unerwarteter Fehler aufgetreten:\n\n{ex.Message}\n\nDetails wurden in die Rhino-Befehlszeilen-Historie geschrieben.",
                    "Resin³ Calculator",
                    ShowMessageButton.OK,
                    ShowMessageIcon.Error);
                return Result.Failure;
            }
        }
    }
}
