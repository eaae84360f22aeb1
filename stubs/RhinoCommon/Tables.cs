// Stand-in for Rhino's RhinoCommon (Rhino.DocObjects.Tables): Rhino can't run here. The document's object
// and layer tables, with the members the plug-in calls and RhinoCommon's documented rules for them.
using Rhino.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.DocObjects.Tables
{
    /// <summary>
    /// The objects of a document.
    /// </summary>
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        /// <summary>The number of objects.</summary>
        public int Count
        {
            get { return objects.Count; }
        }

        /// <summary>
        /// Add an object.
        /// </summary>
        /// <returns>The new object's id</returns>
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            RhinoObject obj = new RhinoObject(geometry.Duplicate(), (attributes ?? new ObjectAttributes()).Duplicate());
            objects.Add(obj);
            return obj.Id;
        }

        /// <summary>
        /// Find an object by id.
        /// </summary>
        /// <returns>The object, or null</returns>
        public RhinoObject FindId(Guid id)
        {
            return objects.FirstOrDefault(o => o.Id == id);
        }

        /// <summary>
        /// Delete an object.
        /// </summary>
        /// <returns>False where there is no such object</returns>
        public bool Delete(Guid objectId, bool quiet)
        {
            return objects.RemoveAll(o => o.Id == objectId) > 0;
        }

        /// <summary>
        /// Transform an object, or a copy of it where the original is kept.
        /// </summary>
        /// <returns>The transformed object's id, or Guid.Empty</returns>
        public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal)
        {
            RhinoObject obj = FindId(objectId);
            GeometryBase geometry = obj?.Geometry.Duplicate();
            if (geometry == null || !geometry.Transform(xform))
            {
                return Guid.Empty;
            }
            if (!deleteOriginal)
            {
                return Add(geometry, obj.Attributes);
            }
            obj.Geometry = geometry;
            return objectId;
        }

        /// <summary>
        /// Give an object new attributes.
        /// </summary>
        /// <returns>False where the object is not in the document</returns>
        public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet)
        {
            if (!objects.Contains(obj))
            {
                return false;
            }
            obj.Attributes = newAttributes.Duplicate();
            return true;
        }

        /// <summary>
        /// Unselect every object.
        /// </summary>
        /// <returns>How many were selected</returns>
        public int UnselectAll()
        {
            int count = 0;
            foreach (RhinoObject obj in objects.Where(o => o.IsSelected(false) > 0))
            {
                obj.Select(false);
                count++;
            }
            return count;
        }

        /// <summary>
        /// The selected objects.
        /// </summary>
        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips)
        {
            return objects.Where(o => o.IsSelected(false) > 0).ToList();
        }

        /// <summary>
        /// Enumerate the objects.
        /// </summary>
        public IEnumerator<RhinoObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The layers of a document. A deleted layer keeps its index, and is no longer listed.
    /// </summary>
    public class LayerTable : IEnumerable<Layer>
    {
        private readonly RhinoDoc doc;
        private readonly List<Layer> layers = new List<Layer>();

        internal LayerTable(RhinoDoc doc)
        {
            this.doc = doc;
            Add(new Layer { Name = "Default" });
        }

        /// <summary>The layer at an index; null for a deleted one.</summary>
        public Layer this[int index]
        {
            get { return layers[index]; }
        }

        /// <summary>The index of the current layer.</summary>
        public int CurrentLayerIndex { get; private set; }

        /// <summary>The current layer.</summary>
        public Layer CurrentLayer
        {
            get { return layers[CurrentLayerIndex]; }
        }

        /// <summary>
        /// Add a layer.
        /// </summary>
        /// <returns>The new layer's index, or -1 for a name that is not valid</returns>
        public int Add(Layer layer)
        {
            if (!ModelComponent.IsValidComponentName(layer.Name))
            {
                return -1;
            }
            layer.Index = layers.Count;
            layer.Id = Guid.NewGuid();
            layers.Add(layer);
            return layer.Index;
        }

        /// <summary>
        /// Find a layer by name.
        /// </summary>
        /// <returns>The first layer of that name, or null</returns>
        public Layer FindName(string layerName)
        {
            return this.FirstOrDefault(l => string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Find a layer by id.
        /// </summary>
        /// <returns>The layer, or null</returns>
        public Layer FindId(Guid layerId)
        {
            return this.FirstOrDefault(l => l.Id == layerId);
        }

        /// <summary>
        /// Make a layer the current one.
        /// </summary>
        /// <returns>False where there is no such layer</returns>
        public bool SetCurrentLayerIndex(int layerIndex, bool quiet)
        {
            if (layerIndex < 0 || layerIndex >= layers.Count || layers[layerIndex] == null)
            {
                return false;
            }
            CurrentLayerIndex = layerIndex;
            return true;
        }

        /// <summary>
        /// Delete a layer; the current layer and a layer that holds objects can't be deleted.
        /// </summary>
        /// <returns>False where the layer can't be deleted</returns>
        public bool Delete(int layerIndex, bool quiet)
        {
            if (layerIndex < 0 || layerIndex >= layers.Count || layers[layerIndex] == null
                || layerIndex == CurrentLayerIndex || doc.Objects.Any(o => o.Attributes.LayerIndex == layerIndex))
            {
                return false;
            }
            layers[layerIndex] = null;
            return true;
        }

        /// <summary>
        /// Enumerate the layers that are not deleted.
        /// </summary>
        public IEnumerator<Layer> GetEnumerator()
        {
            return layers.Where(l => l != null).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
