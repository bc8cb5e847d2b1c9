// Stand-in for the Rhino host program: starts Eto on the headless platform, points the plug-in
// settings at a folder and loads a plug-in, as Rhino does when it starts.
using System.Reflection;
using Eto;
using Eto.Forms;
using Rhino.PlugIns;
using Rhino.UI;

namespace Rhino.StandIn
{
    public static class Host
    {
        /// <summary>
        /// Starts the host afresh: no documents, panels or commands, settings read from
        /// <paramref name="settingsFolder"/>, and the plug-in in <paramref name="plugInAssembly"/> loaded.
        /// </summary>
        public static PlugIn Start(Assembly plugInAssembly, string settingsFolder)
        {
            if (!(Platform.Instance is HeadlessPlatform))
            {
                HeadlessPlatform platform = new HeadlessPlatform();
                Platform.Initialize(platform);
                new Application(platform);
            }

            Panels.Reset();
            RhinoApp.RegisteredCommands.Clear();
            RhinoDoc.ActiveDoc = null;
            PersistentSettings.Folder = settingsFolder;
            return PlugIn.Load(plugInAssembly);
        }
    }
}
