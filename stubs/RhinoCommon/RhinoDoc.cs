// Stand-in for Rhino's RhinoCommon (Rhino.RhinoDoc, Rhino.DocObjects.RhinoObject, Rhino.Display.ViewTable):
// Rhino can't run here. One open, empty document; geometry, attributes and layers are Rhino3dm's.
using Rhino.Display;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using System;

namespace Rhino
{
    /// <summary>
    /// The open Rhino document.
    /// </summary>
    public class RhinoDoc
    {
        private uint undoRecords;
        private uint openUndoRecord;

        private RhinoDoc()
        {
            Layers = new LayerTable(this);
            Objects = new ObjectTable();
        }

        /// <summary>The document that commands work on.</summary>
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        /// <summary>The file name; empty while the document is unsaved.</summary>
        public string Name { get; } = "";

        /// <summary>The file's path; empty while the document is unsaved.</summary>
        public string Path { get; } = "";

        /// <summary>The model's unit system.</summary>
        public UnitSystem ModelUnitSystem { get; } = UnitSystem.Millimeters;

        /// <summary>The document's objects.</summary>
        public ObjectTable Objects { get; }

        /// <summary>The document's layers.</summary>
        public LayerTable Layers { get; }

        /// <summary>The document's views.</summary>
        public ViewTable Views { get; } = new ViewTable();

        /// <summary>
        /// Open an undo record.
        /// </summary>
        /// <returns>Its serial number</returns>
        public uint BeginUndoRecord(string description)
        {
            openUndoRecord = ++undoRecords;
            return openUndoRecord;
        }

        /// <summary>
        /// Close the open undo record.
        /// </summary>
        /// <returns>False where that record is not the open one</returns>
        public bool EndUndoRecord(uint undoRecordSerialNumber)
        {
            if (undoRecordSerialNumber == 0 || undoRecordSerialNumber != openUndoRecord)
            {
                return false;
            }
            openUndoRecord = 0;
            return true;
        }
    }
}

namespace Rhino.DocObjects
{
    /// <summary>
    /// An object in the document: its geometry and attributes.
    /// </summary>
    public class RhinoObject
    {
        private bool selected;

        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Id = Guid.NewGuid();
            Geometry = geometry;
            Attributes = attributes;
        }

        /// <summary>The object's id.</summary>
        public Guid Id { get; }

        /// <summary>The object's geometry.</summary>
        public GeometryBase Geometry { get; internal set; }

        /// <summary>The object's attributes.</summary>
        public ObjectAttributes Attributes { get; internal set; }

        /// <summary>
        /// Select or unselect the object; a hidden object can't be selected.
        /// </summary>
        /// <returns>1 where the object is selected now, else 0</returns>
        public int Select(bool on)
        {
            selected = on && Attributes.Visible;
            return selected ? 1 : 0;
        }

        /// <summary>
        /// Whether the object is selected.
        /// </summary>
        /// <returns>1 where it is, else 0</returns>
        public int IsSelected(bool checkSubObjects)
        {
            return selected ? 1 : 0;
        }
    }
}

namespace Rhino.Display
{
    /// <summary>
    /// The document's views. No viewport is drawn here, so a redraw has nothing to do.
    /// </summary>
    public class ViewTable
    {
        /// <summary>
        /// Redraw the views.
        /// </summary>
        public void Redraw()
        {
        }
    }
}
