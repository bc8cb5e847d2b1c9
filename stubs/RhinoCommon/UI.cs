// Stand-in for Rhino (RhinoCommon): dockable panels and message boxes. Panels are kept per
// document; message boxes are shown through Eto's MessageBox, which the headless platform answers.
using System;
using System.Collections.Generic;
using System.Reflection;
using Eto.Forms;
using Rhino.PlugIns;

namespace Rhino.UI
{
    public enum PanelType
    {
        PerDoc = 0,
    }

    public enum ShowPanelReason
    {
        Show = 0,
    }

    public enum ShowMessageButton
    {
        OK = 0,
        YesNo = 4,
    }

    public enum ShowMessageIcon
    {
        Error = 16,
        Question = 32,
    }

    public enum ShowMessageResult
    {
        None = 0,
        OK = 1,
        Yes = 6,
        No = 7,
    }

    public interface IPanel
    {
        void PanelShown(uint documentSerialNumber, ShowPanelReason reason);

        void PanelHidden(uint documentSerialNumber, ShowPanelReason reason);

        void PanelClosing(uint documentSerialNumber, bool onCloseDocument);
    }

    public static class Panels
    {
        private static readonly Dictionary<Guid, Type> Registered = new Dictionary<Guid, Type>();
        private static readonly Dictionary<(Guid, uint), object> Instances = new Dictionary<(Guid, uint), object>();

        /// <summary>Registers a panel class; as in Rhino, the icon must be among the assembly's resources.</summary>
        public static void RegisterPanel(PlugIn plugIn, Type panelType, string caption, Assembly iconAssembly, string iconResourceId, PanelType panelKind)
        {
            using (var icon = iconAssembly.GetManifestResourceStream(iconResourceId))
            {
                if (icon == null)
                {
                    throw new ArgumentException($"The panel icon '{iconResourceId}' is not a resource of {iconAssembly.GetName().Name}.", nameof(iconResourceId));
                }
            }

            Registered[panelType.GUID] = panelType;
        }

        public static bool IsPanelVisible(Guid panelId) =>
            RhinoDoc.ActiveDoc != null && Instances.ContainsKey(Key(panelId, RhinoDoc.ActiveDoc));

        /// <summary>
        /// Shows the panel for the active document, creating it with the document's serial number
        /// the first time: one instance per document, as for PerDoc panels.
        /// </summary>
        public static void OpenPanel(Guid panelId)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc ?? throw new InvalidOperationException("There is no active document.");
            (Guid, uint) key = Key(panelId, doc);
            if (!Instances.TryGetValue(key, out object panel))
            {
                Instances[key] = panel = Activator.CreateInstance(Registered[panelId], doc.RuntimeSerialNumber);
            }

            (panel as IPanel)?.PanelShown(doc.RuntimeSerialNumber, ShowPanelReason.Show);
        }

        /// <summary>The open panel instance for the document, or null.</summary>
        public static object GetPanel(Guid panelId, RhinoDoc doc) =>
            Instances.TryGetValue(Key(panelId, doc), out object panel) ? panel : null;

        /// <summary>Forgets every panel, closing the open ones, as when Rhino exits.</summary>
        internal static void Reset()
        {
            foreach (object panel in Instances.Values)
            {
                (panel as IDisposable)?.Dispose();
            }

            Instances.Clear();
            Registered.Clear();
        }

        private static (Guid, uint) Key(Guid panelId, RhinoDoc doc) => (panelId, doc.RuntimeSerialNumber);
    }

    public static class Dialogs
    {
        public static ShowMessageResult ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon)
        {
            DialogResult result = MessageBox.Show(message, title, Enum.Parse<MessageBoxButtons>(buttons.ToString()), Enum.Parse<MessageBoxType>(icon.ToString()));
            return Enum.TryParse(result.ToString(), true, out ShowMessageResult answer) ? answer : ShowMessageResult.None;
        }
    }
}
