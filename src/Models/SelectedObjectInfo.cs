/*
 * Summarizes a selected Rhino object as its name, layer path and material name, together with a
 * closed-solid flag that the caller supplies. From reads these values from the object and its
 * document, and returns the shared None instance when no object is given. Empty names and
 * materials are replaced at construction with localized placeholder texts from Loc.
 */
using Rhino.DocObjects;
using Resin3Calculator.Services;

namespace Resin3Calculator.Models
{
    /// <summary>
    /// Zusammenfassung des derzeit ausgewählten Objekts für die UI.
    /// </summary>
    public sealed class SelectedObjectInfo
    {
        public string Name { get; }

        public string Layer { get; }

        public string Material { get; }

        public bool IsClosedSolid { get; }

        public SelectedObjectInfo(
            string name,
            string layer,
            string material,
            bool isClosedSolid)
        {
            Name = string.IsNullOrWhiteSpace(name) ? Loc.Get("message.unnamed") : name;
            Layer = layer;
            Material = string.IsNullOrWhiteSpace(material) ? Loc.Get("message.nomaterial") : material;
            IsClosedSolid = isClosedSolid;
        }

        public static SelectedObjectInfo From(RhinoObject? rhinoObject, bool isClosedSolid)
        {
            if (rhinoObject is null)
            {
                return None;
            }

            var doc = rhinoObject.Document;
            // Without a document the layer is shown as "-", the same placeholder that None uses.
            string layer = doc != null ? doc.Layers[rhinoObject.Attributes.LayerIndex].FullPath : "-";

            Material? material = rhinoObject.GetMaterial(true);
            // A default material counts as no material, so the placeholder text is shown instead
            // of its name.
            string? materialName = material != null && !material.IsDefaultMaterial ? material.Name : null;

            return new SelectedObjectInfo(
                rhinoObject.Name,
                layer,
                materialName,
                isClosedSolid);
        }

        /// <summary>
        /// Shared empty summary returned for a null object. Its name and material are the localized
        /// placeholders, resolved once when the class is first initialized.
        /// </summary>
        public static readonly SelectedObjectInfo None = new SelectedObjectInfo(
            name: null,
            layer: "-",
            material: null,
            isClosedSolid: false);
    }
}
