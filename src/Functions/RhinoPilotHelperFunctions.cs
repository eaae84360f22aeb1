using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// RhinoPilotHelper command handlers for MCP
/// </summary>
namespace RhinoPilotHelperPlugin.Functions
{
    /// <summary>
    /// Runs the MCP server's command types in the active document: each handler takes the packet's
    /// "params" and returns the reply's "result", and throws with a plain message on a mistake in the params.
    /// </summary>
    public class RhinoPilotHelperFunctions
    {
        /// <summary>
        /// Get the document's name, units, objects and layers
        /// </summary>
        /// <param name="parameters">None</param>
        /// <returns>Document information</returns>
        public JObject GetDocumentInfo(JObject parameters)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            return new JObject
            {
                ["name"] = doc.Name,
                ["units"] = doc.ModelUnitSystem.ToString(),
                ["object_count"] = doc.Objects.Count,
                ["current_layer"] = doc.Layers.CurrentLayer.Name,
                ["objects"] = new JArray(doc.Objects.Select(ObjectInfo)),
                ["layers"] = AllLayers(doc)
            };
        }

        /// <summary>
        /// Create an object on the current layer
        /// </summary>
        /// <param name="parameters">"type", "params", optional "name", "color" and transforms</param>
        /// <returns>Object information of the new object</returns>
        public JObject CreateObject(JObject parameters)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            Guid id = AddObject(doc, parameters);
            doc.Views.Redraw();
            return ObjectInfo(doc.Objects.FindId(id));
        }

        /// <summary>
        /// Create several objects on the current layer
        /// </summary>
        /// <param name="parameters">"objects": a list of create_object params</param>
        /// <returns>"objects": object information of the new objects</returns>
        public JObject CreateObjects(JObject parameters)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            JArray items = Required<JArray>(parameters, "objects");
            List<Guid> ids = new List<Guid>();
            for (int i = 0; i < items.Count; i++)
            {
                try
                {
                    ids.Add(AddObject(doc, (JObject)items[i]));
                }
                catch (Exception ex)
                {
                    ids.ForEach(id => doc.Objects.Delete(id, true));
                    throw new ArgumentException($"Object {i}: {ex.Message}");
                }
            }
            doc.Views.Redraw();
            return new JObject { ["objects"] = new JArray(ids.Select(id => ObjectInfo(doc.Objects.FindId(id)))) };
        }

        /// <summary>
        /// Rename, recolour, show or hide, and transform an object
        /// </summary>
        /// <param name="parameters">"id" or "name", optional "new_name", "new_color", "visible" and transforms</param>
        /// <returns>Object information</returns>
        public JObject ModifyObject(JObject parameters)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            RhinoObject obj = Modify(doc, parameters);
            doc.Views.Redraw();
            return ObjectInfo(obj);
        }

        /// <summary>
        /// Modify several objects
        /// </summary>
        /// <param name="parameters">"objects": a list of modify_object params</param>
        /// <returns>"objects": object information of the modified objects</returns>
        public JObject ModifyObjects(JObject parameters)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            List<RhinoObject> modified = Required<JArray>(parameters, "objects").Select(item => Modify(doc, (JObject)item)).ToList();
            doc.Views.Redraw();
            return new JObject { ["objects"] = new JArray(modified.Select(ObjectInfo)) };
        }

        /// <summary>
        /// Get an object's information
        /// </summary>
        /// <param name="parameters">"id" or "name"</param>
        /// <returns>Object information</returns>
        public JObject GetObjectInfo(JObject parameters)
        {
            return ObjectInfo(FindObject(RhinoDoc.ActiveDoc, parameters));
        }

        /// <summary>
        /// Delete an object
        /// </summary>
        /// <param name="parameters">"id" or "name"</param>
        /// <returns>The deleted object's id and name</returns>
        public JObject DeleteObject(JObject parameters)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            RhinoObject obj = FindObject(doc, parameters);
            if (!doc.Objects.Delete(obj.Id, true))
            {
                throw new InvalidOperationException($"Object {obj.Id} can't be deleted");
            }
            doc.Views.Redraw();
            return new JObject { ["id"] = obj.Id.ToString(), ["name"] = obj.Attributes.Name, ["deleted"] = true };
        }

        /// <summary>
        /// Clear the selection, then select the objects that the filters match
        /// </summary>
        /// <param name="parameters">"filters": lists of names, colours and layers; "filters_type": "and" or "or"</param>
        /// <returns>"count": how many objects are selected</returns>
        public JObject SelectObjects(JObject parameters)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            JObject filters = parameters["filters"] as JObject ?? new JObject();
            bool matchAny = string.Equals(parameters.Value<string>("filters_type"), "or", StringComparison.OrdinalIgnoreCase);
            doc.Objects.UnselectAll();
            int count = 0;
            foreach (RhinoObject obj in doc.Objects)
            {
                IEnumerable<bool> matches = filters.Properties().Select(filter => Matches(obj, filter));
                if ((!filters.HasValues || (matchAny ? matches.Any(m => m) : matches.All(m => m))) && obj.Select(true) > 0)
                {
                    count++;
                }
            }
            doc.Views.Redraw();
            return new JObject { ["count"] = count };
        }

        /// <summary>
        /// Get the selected objects' information
        /// </summary>
        /// <param name="parameters">None</param>
        /// <returns>"objects": object information</returns>
        public JObject GetSelectedObjectsInfo(JObject parameters)
        {
            return new JObject { ["objects"] = new JArray(RhinoDoc.ActiveDoc.Objects.GetSelectedObjects(false, false).Select(ObjectInfo)) };
        }

        /// <summary>
        /// Create a layer
        /// </summary>
        /// <param name="parameters">"name", optional "color" and "parent"</param>
        /// <returns>Layer information</returns>
        public JObject CreateLayer(JObject parameters)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            string name = Required<string>(parameters, "name");
            if (doc.Layers.FindName(name) != null)
            {
                throw new ArgumentException($"Layer already exists: {name}");
            }
            Layer layer = new Layer { Name = name };
            if (parameters["color"] != null)
            {
                layer.Color = ToColor(parameters["color"]);
            }
            if (parameters["parent"] != null)
            {
                layer.ParentLayerId = FindLayer(doc, parameters.Value<string>("parent")).Id;
            }
            int index = doc.Layers.Add(layer);
            if (index < 0)
            {
                throw new ArgumentException($"Layer can't be created: {name}");
            }
            return LayerInfo(doc.Layers[index]);
        }

        /// <summary>
        /// Delete a layer
        /// </summary>
        /// <param name="parameters">"name"</param>
        /// <returns>The deleted layer's name</returns>
        public JObject DeleteLayer(JObject parameters)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            Layer layer = FindLayer(doc, Required<string>(parameters, "name"));
            if (!doc.Layers.Delete(layer.Index, true))
            {
                throw new InvalidOperationException($"Layer {layer.Name} can't be deleted: it is the current layer or holds objects");
            }
            return new JObject { ["name"] = layer.Name, ["deleted"] = true };
        }

        /// <summary>
        /// Get the current layer
        /// </summary>
        /// <param name="parameters">None</param>
        /// <returns>Layer information</returns>
        public JObject GetCurrentLayer(JObject parameters)
        {
            return LayerInfo(RhinoDoc.ActiveDoc.Layers.CurrentLayer);
        }

        /// <summary>
        /// Make a layer the current layer
        /// </summary>
        /// <param name="parameters">"name"</param>
        /// <returns>Layer information</returns>
        public JObject SetCurrentLayer(JObject parameters)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            Layer layer = FindLayer(doc, Required<string>(parameters, "name"));
            if (!doc.Layers.SetCurrentLayerIndex(layer.Index, true))
            {
                throw new InvalidOperationException($"Layer {layer.Name} can't be made current");
            }
            return LayerInfo(doc.Layers.CurrentLayer);
        }

        /// <summary>
        /// Get every layer
        /// </summary>
        /// <param name="parameters">None</param>
        /// <returns>"layers": layer information</returns>
        public JObject GetAllLayers(JObject parameters)
        {
            return new JObject { ["layers"] = AllLayers(RhinoDoc.ActiveDoc) };
        }

        /// <summary>
        /// Run a Rhino command macro
        /// </summary>
        /// <param name="parameters">"script"</param>
        /// <returns>"success": true</returns>
        public JObject ExecuteRhinoscript(JObject parameters)
        {
            string script = parameters.Value<string>("script");
            if (string.IsNullOrWhiteSpace(script))
            {
                throw new ArgumentException("Missing parameter: script");
            }
            if (!RhinoApp.RunScript(script, false))
            {
                throw new InvalidOperationException($"Script failed: {script}");
            }
            return new JObject { ["success"] = true };
        }

        /// <summary>
        /// Make the geometry of create_object params, transform it and add it on the current layer
        /// </summary>
        private Guid AddObject(RhinoDoc doc, JObject parameters)
        {
            string type = Required<string>(parameters, "type").ToUpperInvariant();
            JObject values = parameters["params"] as JObject ?? new JObject();
            GeometryBase geometry;
            switch (type)
            {
                case "POINT":
                    geometry = new Rhino.Geometry.Point(ToPoint(values, "point"));
                    break;
                case "LINE":
                    geometry = new LineCurve(ToPoint(values, "start"), ToPoint(values, "end"));
                    break;
                case "POLYLINE":
                    geometry = new PolylineCurve(ToPoints(values));
                    break;
                case "CURVE":
                    geometry = Curve.CreateControlPointCurve(ToPoints(values), values.Value<int?>("degree") ?? 3);
                    break;
                // Circle and sphere as NURBS, which a non-uniform scale can deform
                case "CIRCLE":
                    geometry = new Circle(Required<double>(values, "radius")).ToNurbsCurve();
                    break;
                case "SPHERE":
                    geometry = Brep.CreateFromSurface(new Sphere(Point3d.Origin, Required<double>(values, "radius")).ToNurbsSurface());
                    break;
                case "BOX":
                    geometry = new Box(Plane.WorldXY, new Interval(0, Required<double>(values, "width")),
                        new Interval(0, Required<double>(values, "length")), new Interval(0, Required<double>(values, "height"))).ToBrep();
                    break;
                default:
                    throw new ArgumentException($"Unknown object type: {type}");
            }
            if (geometry == null || !geometry.IsValid)
            {
                throw new ArgumentException($"A {type} can't be made from these params");
            }
            geometry.Transform(GetTransform(parameters, geometry.GetBoundingBox(true)));

            ObjectAttributes attributes = new ObjectAttributes { LayerIndex = doc.Layers.CurrentLayerIndex };
            if (parameters["name"] != null)
            {
                attributes.Name = parameters.Value<string>("name");
            }
            if (parameters["color"] != null)
            {
                attributes.ObjectColor = ToColor(parameters["color"]);
                attributes.ColorSource = ObjectColorSource.ColorFromObject;
            }
            return doc.Objects.Add(geometry, attributes);
        }

        /// <summary>
        /// Apply modify_object params to the object they name
        /// </summary>
        private RhinoObject Modify(RhinoDoc doc, JObject parameters)
        {
            RhinoObject obj = FindObject(doc, parameters);
            ObjectAttributes attributes = obj.Attributes.Duplicate();
            if (parameters["new_name"] != null)
            {
                attributes.Name = parameters.Value<string>("new_name");
            }
            if (parameters["new_color"] != null)
            {
                attributes.ObjectColor = ToColor(parameters["new_color"]);
                attributes.ColorSource = ObjectColorSource.ColorFromObject;
            }
            if (parameters["visible"] != null)
            {
                attributes.Visible = parameters.Value<bool>("visible");
            }
            doc.Objects.ModifyAttributes(obj, attributes, true);

            Guid id = obj.Id;
            Transform xform = GetTransform(parameters, obj.Geometry.GetBoundingBox(true));
            if (!xform.IsIdentity)
            {
                id = doc.Objects.Transform(id, xform, true);
            }
            return doc.Objects.FindId(id);
        }

        /// <summary>
        /// Scale, then rotate about X, Y and Z, both about the box's centre, then translate
        /// </summary>
        private Transform GetTransform(JObject parameters, BoundingBox box)
        {
            Point3d center = box.Center;
            Transform xform = Transform.Identity;
            if (parameters["scale"] != null)
            {
                double[] s = ToNumbers(parameters["scale"], "scale");
                xform = Transform.Scale(new Plane(center, Vector3d.XAxis, Vector3d.YAxis), s[0], s[1], s[2]);
            }
            if (parameters["rotation"] != null)
            {
                double[] r = ToNumbers(parameters["rotation"], "rotation");
                xform = Transform.Rotation(r[2], Vector3d.ZAxis, center) * Transform.Rotation(r[1], Vector3d.YAxis, center)
                    * Transform.Rotation(r[0], Vector3d.XAxis, center) * xform;
            }
            if (parameters["translation"] != null)
            {
                double[] t = ToNumbers(parameters["translation"], "translation");
                xform = Transform.Translation(t[0], t[1], t[2]) * xform;
            }
            return xform;
        }

        /// <summary>
        /// Find the object named by "id" or, failing that, by "name"
        /// </summary>
        private RhinoObject FindObject(RhinoDoc doc, JObject parameters)
        {
            string id = parameters.Value<string>("id");
            string name = parameters.Value<string>("name");
            RhinoObject obj = Guid.TryParse(id, out Guid guid) ? doc.Objects.FindId(guid) : null;
            if (obj == null && name != null)
            {
                obj = doc.Objects.FirstOrDefault(o => o.Attributes.Name == name);
            }
            if (obj == null)
            {
                throw new ArgumentException($"Object not found: {id ?? name}");
            }
            return obj;
        }

        /// <summary>
        /// Find a layer by name
        /// </summary>
        private Layer FindLayer(RhinoDoc doc, string name)
        {
            Layer layer = doc.Layers.FindName(name);
            if (layer == null)
            {
                throw new ArgumentException($"Layer not found: {name}");
            }
            return layer;
        }

        /// <summary>
        /// Whether an object's name, colour or layer is one of a select_objects filter's values
        /// </summary>
        private bool Matches(RhinoObject obj, JProperty filter)
        {
            JArray values = filter.Value as JArray ?? new JArray(filter.Value);
            switch (filter.Name)
            {
                case "name":
                    return values.Any(v => v.ToString() == obj.Attributes.Name);
                case "color":
                    return values.Any(v => ToColor(v).ToArgb() == ColorOf(obj).ToArgb());
                case "layer":
                    return values.Any(v => string.Equals(v.ToString(), LayerOf(obj).Name, StringComparison.OrdinalIgnoreCase));
                default:
                    throw new ArgumentException($"Unknown filter: {filter.Name}");
            }
        }

        private JObject ObjectInfo(RhinoObject obj)
        {
            BoundingBox box = obj.Geometry.GetBoundingBox(true);
            return new JObject
            {
                ["id"] = obj.Id.ToString(),
                ["name"] = obj.Attributes.Name,
                ["type"] = obj.Geometry.ObjectType.ToString(),
                ["layer"] = LayerOf(obj).Name,
                ["color"] = ToJson(ColorOf(obj)),
                ["visible"] = obj.Attributes.Visible,
                ["bounding_box"] = new JArray(ToJson(box.Min), ToJson(box.Max))
            };
        }

        private JObject LayerInfo(Layer layer)
        {
            return new JObject
            {
                ["id"] = layer.Id.ToString(),
                ["name"] = layer.Name,
                ["color"] = ToJson(layer.Color),
                ["parent"] = RhinoDoc.ActiveDoc.Layers.FindId(layer.ParentLayerId)?.Name
            };
        }

        private JArray AllLayers(RhinoDoc doc)
        {
            return new JArray(doc.Layers.Where(layer => !layer.IsDeleted).Select(LayerInfo));
        }

        private Layer LayerOf(RhinoObject obj)
        {
            return RhinoDoc.ActiveDoc.Layers[obj.Attributes.LayerIndex];
        }

        /// <summary>
        /// The object's own colour where it has one, else its layer's
        /// </summary>
        private Color ColorOf(RhinoObject obj)
        {
            return obj.Attributes.ColorSource == ObjectColorSource.ColorFromObject ? obj.Attributes.ObjectColor : LayerOf(obj).Color;
        }

        private T Required<T>(JObject parameters, string key)
        {
            JToken token = parameters[key];
            if (token == null || token.Type == JTokenType.Null)
            {
                throw new ArgumentException($"Missing parameter: {key}");
            }
            return token.ToObject<T>();
        }

        private double[] ToNumbers(JToken token, string key)
        {
            double[] numbers = token.ToObject<double[]>();
            if (numbers.Length != 3)
            {
                throw new ArgumentException($"{key} must be three numbers");
            }
            return numbers;
        }

        private Point3d ToPoint(JObject values, string key)
        {
            double[] p = ToNumbers(Required<JToken>(values, key), key);
            return new Point3d(p[0], p[1], p[2]);
        }

        private List<Point3d> ToPoints(JObject values)
        {
            List<Point3d> points = Required<JArray>(values, "points").Select(p => ToNumbers(p, "points")).Select(p => new Point3d(p[0], p[1], p[2])).ToList();
            if (points.Count < 2)
            {
                throw new ArgumentException("points must hold two or more points");
            }
            return points;
        }

        private Color ToColor(JToken token)
        {
            double[] c = ToNumbers(token, "color");
            return Color.FromArgb((int)c[0], (int)c[1], (int)c[2]);
        }

        private JArray ToJson(Point3d point)
        {
            return new JArray(point.X, point.Y, point.Z);
        }

        private JArray ToJson(Color color)
        {
            return new JArray(color.R, color.G, color.B);
        }
    }
}
