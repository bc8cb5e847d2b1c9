// Stand-in for Rhino (RhinoCommon): documents, their objects and the selection events.
// A document is a .3dm model held by Rhino3dm's File3dm; layers and materials are read from it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino
{
    public sealed class RhinoDoc
    {
        private static uint _nextSerialNumber = 1;

        private RhinoDoc(File3dm model)
        {
            Model = model;
            if (model.AllLayers.Count == 0)
            {
                // Rhino always has a layer for new objects to go on.
                model.AllLayers.AddLayer("Default", System.Drawing.Color.Black);
            }

            RuntimeSerialNumber = _nextSerialNumber++;
            Layers = new LayerTable(model);
            Objects = new ObjectTable(this);
            ActiveDoc = this;
        }

        /// <summary>
        /// These events pass the document as sender and EventArgs.Empty, not the object-carrying
        /// event arguments that RhinoCommon passes.
        /// </summary>
        public static event EventHandler SelectObjects;
        public static event EventHandler DeselectObjects;
        public static event EventHandler DeselectAllObjects;
        public static event EventHandler ReplaceRhinoObject;
        public static event EventHandler AddRhinoObject;
        public static event EventHandler DeleteRhinoObject;

        public static RhinoDoc ActiveDoc { get; internal set; }

        internal File3dm Model { get; }

        public uint RuntimeSerialNumber { get; }

        public UnitSystem ModelUnitSystem
        {
            get => Model.Settings.ModelUnitSystem;
            set => Model.Settings.ModelUnitSystem = value;
        }

        public LayerTable Layers { get; }

        public ObjectTable Objects { get; }

        /// <summary>Opens a .3dm file as the active document; null when it cannot be read.</summary>
        public static RhinoDoc Open(string filePath, out bool wasAlreadyOpen)
        {
            // This is always false here, so each call reads the file into a new document, where
            // Rhino reports a file it already has open.
            wasAlreadyOpen = false;
            File3dm model = System.IO.File.Exists(filePath) ? File3dm.Read(filePath) : null;
            if (model == null)
            {
                return null;
            }

            RhinoDoc doc = new RhinoDoc(model);
            foreach (File3dmObject item in model.Objects)
            {
                doc.Objects.Insert(new RhinoObject(doc, item.Geometry, item.Attributes));
            }

            return doc;
        }

        /// <summary>Creates a new empty document in millimetres as the active document.</summary>
        public static RhinoDoc Create(string modelTemplateFileName)
        {
            // The template name is ignored, so every new document is empty and in millimetres,
            // where Rhino starts from the named template.
            File3dm model = new File3dm();
            model.Settings.ModelUnitSystem = UnitSystem.Millimeters;
            return new RhinoDoc(model);
        }

        internal static void Raise(EventHandler handler, RhinoDoc doc) => handler?.Invoke(doc, EventArgs.Empty);

        internal static void RaiseSelect(RhinoDoc doc, bool on) => Raise(on ? SelectObjects : DeselectObjects, doc);

        internal static void RaiseDeselectAll(RhinoDoc doc) => Raise(DeselectAllObjects, doc);

        internal static void RaiseAdd(RhinoDoc doc) => Raise(AddRhinoObject, doc);

        internal static void RaiseDelete(RhinoDoc doc) => Raise(DeleteRhinoObject, doc);

        internal static void RaiseReplace(RhinoDoc doc) => Raise(ReplaceRhinoObject, doc);
    }
}

namespace Rhino.DocObjects.Tables
{
    public sealed class LayerTable
    {
        private readonly File3dm _model;

        internal LayerTable(File3dm model)
        {
            _model = model;
        }

        public Layer this[int index] => _model.AllLayers.FindIndex(index);
    }

    public sealed class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc _doc;
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc)
        {
            _doc = doc;
        }

        internal void Insert(RhinoObject rhinoObject) => _objects.Add(rhinoObject);

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            RhinoObject rhinoObject = new RhinoObject(_doc, geometry, attributes?.Duplicate() ?? new ObjectAttributes());
            _objects.Add(rhinoObject);
            RhinoDoc.RaiseAdd(_doc);
            return rhinoObject.Id;
        }

        public RhinoObject FindId(Guid id) => _objects.FirstOrDefault(o => o.Id == id);

        public bool Delete(Guid objectId, bool quiet)
        {
            // The quiet argument is ignored, and nothing is reported when the object cannot be
            // deleted.
            RhinoObject rhinoObject = FindId(objectId);
            if (rhinoObject == null)
            {
                return false;
            }

            _objects.Remove(rhinoObject);
            RhinoDoc.RaiseDelete(_doc);
            return true;
        }

        /// <summary>Gives the object new geometry; it keeps its attributes and selection.</summary>
        public bool Replace(Guid objectId, GeometryBase geometry)
        {
            RhinoObject rhinoObject = FindId(objectId);
            if (rhinoObject == null)
            {
                return false;
            }

            rhinoObject.Geometry = geometry;
            RhinoDoc.RaiseReplace(_doc);
            return true;
        }

        public int UnselectAll()
        {
            int count = 0;
            foreach (RhinoObject rhinoObject in _objects.Where(o => o.IsSelected))
            {
                rhinoObject.IsSelected = false;
                count++;
            }

            RhinoDoc.RaiseDeselectAll(_doc);
            return count;
        }

        /// <summary>
        /// Both flags are ignored, so every selected object is returned whatever it is.
        /// </summary>
        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) =>
            _objects.Where(o => o.IsSelected).ToList();

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.DocObjects
{

    public class RhinoObject
    {
        /// <summary>
        /// Rhino3dm makes no material whose IsDefaultMaterial is true on its own: that is a
        /// material owned by a model, with index -1, so one is kept in a model of its own.
        /// </summary>
        private static readonly File3dm DefaultMaterialModel = new File3dm();
        private static readonly Material DefaultMaterial = CreateDefaultMaterial();

        internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
        {
            Document = doc;
            Geometry = geometry;
            Attributes = attributes;
            if (attributes.ObjectId == Guid.Empty)
            {
                attributes.ObjectId = Guid.NewGuid();
            }
        }

        public RhinoDoc Document { get; }

        public GeometryBase Geometry { get; internal set; }

        public ObjectAttributes Attributes { get; }

        public Guid Id => Attributes.ObjectId;

        public string Name => Attributes.Name;

        internal bool IsSelected { get; set; }

        /// <summary>Selects or deselects the object; returns 1 when its state changed.</summary>
        public int Select(bool on)
        {
            if (IsSelected == on)
            {
                return 0;
            }

            IsSelected = on;
            RhinoDoc.RaiseSelect(Document, on);
            return 1;
        }

        /// <summary>
        /// The document's material that the attributes' material source picks: the object's own
        /// material index, or its layer's render material; the default material when there is none.
        /// </summary>
        public Material GetMaterial(bool frontMaterial)
        {
            // frontMaterial is ignored, so the front and back give the same material, unlike
            // RhinoCommon.
            int index = Attributes.MaterialSource == ObjectMaterialSource.MaterialFromObject
                ? Attributes.MaterialIndex
                : Document.Layers[Attributes.LayerIndex]?.RenderMaterialIndex ?? -1;
            return (index >= 0 ? Document.Model.AllMaterials.FindIndex(index) : null) ?? DefaultMaterial;
        }

        private static Material CreateDefaultMaterial()
        {
            DefaultMaterialModel.AllMaterials.AddMaterial(new Material { Name = "Default" });
            Material material = DefaultMaterialModel.AllMaterials.FindIndex(0);
            material.Index = -1;
            return material;
        }
    }
}
