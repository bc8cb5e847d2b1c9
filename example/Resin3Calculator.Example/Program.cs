// The start: does Rhino's part on the stand-ins in stubs/. It starts the host and loads the
// plug-in, opens the model, selects the named objects (all when none is named), types the
// command Resin3Calculator and prints the panel that it opens.
using System;
using System.IO;
using System.Linq;
using Eto.Forms;
using Resin3Calculator;
using Resin3Calculator.UI;
using Rhino;
using Rhino.StandIn;
using Rhino.UI;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: Resin3Calculator.Example <model.3dm> [object name ...]");
    return 2;
}

string settingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RhinoStandIn");
Host.Start(typeof(Resin3CalculatorPlugin).Assembly, settingsFolder);

RhinoDoc doc = RhinoDoc.Open(args[0], out _);
if (doc == null)
{
    Console.Error.WriteLine($"Cannot read the model {args[0]}");
    return 2;
}

string[] names = args.Skip(1).ToArray();
foreach (var rhinoObject in doc.Objects.Where(o => names.Length == 0 || names.Contains(o.Name)))
{
    rhinoObject.Select(true);
}

foreach (string missing in names.Except(doc.Objects.Select(o => o.Name)))
{
    Console.Error.WriteLine($"No object named \"{missing}\" in {args[0]}");
}

bool succeeded = RhinoApp.RunScript("Resin3Calculator", true);
if (Panels.GetPanel(Resin3CalculatorPanel.PanelId, doc) is Control panel)
{
    Console.WriteLine(HeadlessPlatform.Render(panel));
}

return succeeded ? 0 : 1;
