using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xunit;

namespace RhinoPilotHelperTests
{
    /// <summary>
    /// The fifteen command types, each sent in an encrypted packet to the server that rphstart starts.
    /// </summary>
    public class HandlerTests
    {
        private static string Unique(string name)
        {
            return name + Guid.NewGuid().ToString("N");
        }

        private static void AssertBox(JObject info, double[] min, double[] max)
        {
            double[][] box = info["bounding_box"].ToObject<double[][]>();
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(min[i], box[0][i], 6);
                Assert.Equal(max[i], box[1][i], 6);
            }
        }

        private static string[] Names(JToken items)
        {
            return items.Select(o => (string)o["name"]).ToArray();
        }

        [Fact]
        public void GetDocumentInfoListsObjectsAndLayers()
        {
            int before = (int)Host.Result("get_document_info")["object_count"];
            string name = Unique("point");
            Host.Result("create_object", $"{{type: 'POINT', name: '{name}', params: {{point: [1, 2, 3]}}}}");

            JObject info = Host.Result("get_document_info");
            Assert.Equal("Millimeters", (string)info["units"]);
            Assert.Equal(before + 1, (int)info["object_count"]);
            Assert.Equal(before + 1, ((JArray)info["objects"]).Count);
            Assert.Contains(name, Names(info["objects"]));
            Assert.Equal("Default", (string)info["current_layer"]);
            Assert.Contains("Default", Names(info["layers"]));
        }

        [Fact]
        public void CreateObjectMakesEachTypeWithItsTransforms()
        {
            JObject box = Host.Result("create_object", "{type: 'BOX', color: [255, 0, 0], params: {width: 2, length: 3, height: 4}, translation: [10, 0, 0]}");
            Assert.Equal("Brep", (string)box["type"]);
            Assert.Equal("Default", (string)box["layer"]);
            Assert.Equal(new[] { 255, 0, 0 }, box["color"].ToObject<int[]>());
            AssertBox(box, new double[] { 10, 0, 0 }, new double[] { 12, 3, 4 });

            JObject sphere = Host.Result("create_object", "{type: 'sphere', params: {radius: 1}, scale: [2, 1, 1]}");
            Assert.Equal("Brep", (string)sphere["type"]);
            AssertBox(sphere, new double[] { -2, -1, -1 }, new double[] { 2, 1, 1 });

            JObject circle = Host.Result("create_object", $"{{type: 'CIRCLE', params: {{radius: 2}}, rotation: [{Math.PI / 2}, 0, 0]}}");
            Assert.Equal("Curve", (string)circle["type"]);
            AssertBox(circle, new double[] { -2, 0, -2 }, new double[] { 2, 0, 2 });

            Assert.Equal("Point", (string)Host.Result("create_object", "{type: 'POINT', params: {point: [1, 2, 3]}}")["type"]);
            AssertBox(Host.Result("create_object", "{type: 'LINE', params: {start: [0, 0, 0], end: [1, 2, 0]}}"), new double[] { 0, 0, 0 }, new double[] { 1, 2, 0 });
            AssertBox(Host.Result("create_object", "{type: 'POLYLINE', params: {points: [[0, 0, 0], [3, 0, 0], [3, 1, 0]]}}"), new double[] { 0, 0, 0 }, new double[] { 3, 1, 0 });
            Assert.Equal("Curve", (string)Host.Result("create_object", "{type: 'CURVE', params: {points: [[0, 0, 0], [1, 2, 0], [3, 1, 0], [4, 0, 0]], degree: 2}}")["type"]);
        }

        [Fact]
        public void CreateObjectsAddsAllOrNoneNamingTheBadIndex()
        {
            string first = Unique("first");
            JObject created = Host.Result("create_objects", $"{{objects: [{{type: 'POINT', name: '{first}', params: {{point: [0, 0, 0]}}}}, {{type: 'LINE', params: {{start: [0, 0, 0], end: [1, 0, 0]}}}}]}}");
            Assert.Equal(new[] { "Point", "Curve" }, created["objects"].Select(o => (string)o["type"]));

            string kept = Unique("kept");
            Assert.Equal("Object 1: Missing parameter: radius", Host.Error("create_objects", $"{{objects: [{{type: 'POINT', name: '{kept}', params: {{point: [0, 0, 0]}}}}, {{type: 'SPHERE', params: {{}}}}]}}"));
            Assert.DoesNotContain(kept, Names(Host.Result("get_document_info")["objects"]));
        }

        [Fact]
        public void ModifyObjectAndModifyObjectsChangeAttributesAndGeometry()
        {
            string name = Unique("box");
            string id = (string)Host.Result("create_object", $"{{type: 'BOX', name: '{name}', params: {{width: 2, length: 2, height: 2}}}}")["id"];

            JObject modified = Host.Result("modify_object", $"{{name: '{name}', new_name: '{name}2', new_color: [1, 2, 3], scale: [2, 1, 1], rotation: [0, 0, {Math.PI / 2}], translation: [0, 0, 10]}}");
            Assert.Equal(id, (string)modified["id"]);
            Assert.Equal(name + "2", (string)modified["name"]);
            Assert.Equal(new[] { 1, 2, 3 }, modified["color"].ToObject<int[]>());
            AssertBox(modified, new double[] { 0, -1, 10 }, new double[] { 2, 3, 12 });

            string line = (string)Host.Result("create_object", "{type: 'LINE', params: {start: [0, 0, 0], end: [1, 0, 0]}}")["id"];
            JArray both = (JArray)Host.Result("modify_objects", $"{{objects: [{{id: '{id}', visible: false}}, {{id: '{line}', translation: [0, 5, 0]}}]}}")["objects"];
            Assert.False((bool)both[0]["visible"]);
            AssertBox((JObject)both[1], new double[] { 0, 5, 0 }, new double[] { 1, 5, 0 });
        }

        [Fact]
        public void GetObjectInfoFindsByIdOrName()
        {
            string name = Unique("point");
            JObject created = Host.Result("create_object", $"{{type: 'POINT', name: '{name}', params: {{point: [4, 5, 6]}}}}");
            Assert.Equal(created, Host.Result("get_object_info", $"{{id: '{created["id"]}'}}"));
            Assert.Equal(created, Host.Result("get_object_info", $"{{name: '{name}'}}"));
        }

        [Fact]
        public void DeleteObjectRemovesIt()
        {
            string id = (string)Host.Result("create_object", "{type: 'POINT', params: {point: [0, 0, 0]}}")["id"];
            JObject deleted = Host.Result("delete_object", $"{{id: '{id}'}}");
            Assert.Equal(id, (string)deleted["id"]);
            Assert.True((bool)deleted["deleted"]);
            Assert.Equal($"Object not found: {id}", Host.Error("get_object_info", $"{{id: '{id}'}}"));
        }

        [Fact]
        public void SelectObjectsMatchesAllOrAnyFilterAndSkipsHiddenObjects()
        {
            string a = Unique("a"), b = Unique("b"), c = Unique("c");
            Host.Result("create_objects", $"{{objects: [{{type: 'POINT', name: '{a}', color: [11, 22, 33], params: {{point: [0, 0, 0]}}}}, " +
                $"{{type: 'POINT', name: '{b}', color: [44, 55, 66], params: {{point: [0, 0, 0]}}}}, {{type: 'POINT', name: '{c}', color: [44, 55, 66], params: {{point: [0, 0, 0]}}}}]}}");

            Assert.Equal(1, (int)Host.Result("select_objects", $"{{filters: {{name: ['{a}', '{b}'], color: [[11, 22, 33]]}}}}")["count"]);
            Assert.Equal(new[] { a }, Names(Host.Result("get_selected_objects_info")["objects"]));

            Assert.Equal(3, (int)Host.Result("select_objects", $"{{filters: {{name: ['{a}'], color: [[44, 55, 66]]}}, filters_type: 'or'}}")["count"]);
            Host.Result("modify_object", $"{{name: '{c}', visible: false}}");
            Assert.Equal(2, (int)Host.Result("select_objects", $"{{filters: {{name: ['{a}'], color: [[44, 55, 66]]}}, filters_type: 'or'}}")["count"]);
            Assert.Equal(new[] { a, b }, Names(Host.Result("get_selected_objects_info")["objects"]));
        }

        [Fact]
        public void LayerCommandsCreateSetAndDeleteLayers()
        {
            string parent = Unique("Walls"), child = Unique("Inner");
            JObject walls = Host.Result("create_layer", $"{{name: '{parent}', color: [200, 10, 10]}}");
            Assert.Equal(new[] { 200, 10, 10 }, walls["color"].ToObject<int[]>());
            Assert.Equal(parent, (string)Host.Result("create_layer", $"{{name: '{child}', parent: '{parent}'}}")["parent"]);
            Assert.Equal($"Layer already exists: {child}", Host.Error("create_layer", $"{{name: '{child}'}}"));

            Assert.Equal(child, (string)Host.Result("set_current_layer", $"{{name: '{child}'}}")["name"]);
            Assert.Equal(child, (string)Host.Result("get_current_layer")["name"]);
            string point = (string)Host.Result("create_object", "{type: 'POINT', params: {point: [0, 0, 0]}}")["id"];
            Assert.Contains("can't be deleted", Host.Error("delete_layer", $"{{name: '{child}'}}"));

            Host.Result("set_current_layer", "{name: 'Default'}");
            Assert.Contains("can't be deleted", Host.Error("delete_layer", $"{{name: '{child}'}}"));
            Host.Result("delete_object", $"{{id: '{point}'}}");
            Assert.True((bool)Host.Result("delete_layer", $"{{name: '{child}'}}")["deleted"]);

            string[] layers = Names(Host.Result("get_all_layers")["layers"]);
            Assert.Contains(parent, layers);
            Assert.DoesNotContain(child, layers);
        }

        [Fact]
        public void ExecuteRhinoscriptRunsCommands()
        {
            Assert.True((bool)Host.Result("execute_rhinoscript", "{script: '_rphversion'}")["success"]);
            Assert.Equal("Script failed: _NoSuchCommand", Host.Error("execute_rhinoscript", "{script: '_NoSuchCommand'}"));
            Assert.Equal("Missing parameter: script", Host.Error("execute_rhinoscript", "{script: ''}"));
        }

        [Fact]
        public void MistakesInParamsGetPlainErrors()
        {
            Assert.Equal("Unknown object type: POLYGON", Host.Error("create_object", "{type: 'polygon', params: {}}"));
            Assert.Equal("Object not found: nobody", Host.Error("modify_object", "{name: 'nobody', new_name: 'x'}"));
            Assert.Equal("Layer not found: nowhere", Host.Error("set_current_layer", "{name: 'nowhere'}"));
        }
    }
}
