// Does a renderer's part for every illumination viewer and prints what each one computes.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using LorsaRa.Common.Collections;
using LorsaRa.Lighting.Materials;
using LorsaRa.Lighting.Nodes;
using LorsaRa.Lighting.Sharpdx.Scene.Views;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Sharpdx;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using D3D9 = LorsaRa.Lighting.Sharpdx.Direct3D9.Viewers;
using SceneViewers = LorsaRa.Lighting.Sharpdx.Scene.Viewers;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

// The domain declares only the position channel, and the same declaration serves as both the curve
// domain and the surface domain below.
var domain = new ChannelSetDeclaration<Vector3>(CommonChannelsD3.Position);
// The same parameters go to the surface material and to its wire material, so both mesh from the
// one domain.
var parameters = new SurfaceMeshParameters<Vector3>(SimpleMesher.FixedCount(10, 0.1), SimpleMesher.FixedCount(10, 0.1), domain, domain, 1);
// The node gets no geometry of its own; the illuminated mesh is attached through the dynamic
// property instead. The reflectance is (0.5, 0.4, 0.3), the brush opacity is 1, and the wire has
// no brush.
var node = new GeometryNode<Vector3>(null, new IlluminationMaterial(new Vector3(0.5, 0.4, 0.3), new Brush(1), parameters, new CurveMaterial<Vector3>(null, parameters)));
node.DP[NodeProperties.IlluminatedMesh] = Mesh(1);
var sceneViewer = new SceneViewer<Vector3>();

var nodeViewer = new D3D9.IlluminatedNodeViewer();
// Compatibility is printed once before IlluminatedMeshProperty is set and once after, so the two
// results can be compared.
Console.Write($"Direct3D9 node viewer compatible: {nodeViewer.IsCompatible(node)}");
nodeViewer.IlluminatedMeshProperty = NodeProperties.IlluminatedMesh;
var view = nodeViewer.CreateView(node, sceneViewer);
Console.WriteLine($", with the property set: {nodeViewer.IsCompatible(node)}; view: {view.GetType().Name}");
var meshViewer = new D3D9.IlluminatedMeshViewer("LightMesh.fx", 0, DisplayType.Continuous, false, false);
// The second viewer differs only in its last constructor argument, true, so the pair of results
// contrasts compatibility with and without transparency.
Console.WriteLine($"mesh viewer compatible: {meshViewer.IsCompatible(view)}, with transparency: {new D3D9.IlluminatedMeshViewer("LightMesh.fx", 0, DisplayType.Continuous, false, true).IsCompatible(view)}");
var d3dMesh = meshViewer.Create(view);
// The slices stop at the used lengths so that spare capacity at the end of the buffers is not
// printed. Vertices are shown six floats each, and the index bytes are read as 16-bit values.
Console.WriteLine($"vertices {Floats(d3dMesh.Vertices[..d3dMesh.UsedVerticesLength], 6)}, indices {string.Join(" ", MemoryMarshal.Cast<byte, ushort>(d3dMesh.Indices.AsSpan(0, d3dMesh.UsedIndicesLength)).ToArray())}, {d3dMesh.PrimitiveType}");
// This effect only receives the parameters that UpdateParametersBlock writes; they are read back
// through Values by parameter name.
var effect = new Effect("");
// The loop runs with ShowLuminanceValues true and then false, so the two printed g_World and
// g_Color pairs can be compared.
foreach (var show in new[] { true, false })
{
    meshViewer.ShowLuminanceValues = show;
    meshViewer.UpdateParametersBlock(d3dMesh, effect);
    Console.WriteLine($"ShowLuminanceValues {show}: g_World {(Matrix)(RawMatrix)effect.Values["g_World"]}, g_Color {(Color4)(RawColor4)effect.Values["g_Color"]}");
}

var sceneNodeViewer = new SceneViewers.IlluminatedNodeViewer();
// The cast throws InvalidCastException if the created view is not an IlluminatedNodeView.
var nodeView = (IlluminatedNodeView)sceneNodeViewer.CreateView(node, sceneViewer);
Console.WriteLine($"Scene node viewer compatible: {sceneNodeViewer.IsCompatible(node)}; view's illumination {Illumination()}");
var geometryViewer = new SceneViewers.IlluminatedGeometryViewer();
var sceneMesh = geometryViewer.Create(nodeView);
Buffers();
// This replaces the mesh with one whose illumination X1 and X2 are doubled, to see how the view,
// its invalid flag, the redraw count and Update react.
node.DP[NodeProperties.IlluminatedMesh] = Mesh(2);
// The interpolated parts are evaluated left to right, so the illumination, GeometryInvalid and
// RedrawCount are read before Update runs.
Console.WriteLine($"changed: view's illumination {Illumination()}; invalid {nodeView.GeometryInvalid}, redraws {sceneViewer.RedrawCount}, update {geometryViewer.Update(sceneMesh, nodeView)}");
Buffers();

var valueViewer = new SceneViewers.IlluminatedMeshViewer(DisplayType.Continuous, false);
var valueEffect = (IlluminatedMeshEffect)valueViewer.Create(sceneMesh);
// The effect file is loaded from the application base directory under the viewer's EffectFileName,
// on the scene viewer's device.
var fx = Effect.FromFile(sceneViewer.SharpDXControl.Device, AppContext.BaseDirectory + valueViewer.EffectFileName);
valueEffect.UpdateParametersBlock(fx, sceneViewer);
Console.WriteLine($"value mesh compatible: {valueViewer.IsCompatible(sceneMesh)}; {valueViewer.EffectFileName}: {string.Join(", ", fx.Values)}");

var lines = new SceneViewers.IlluminationIsolinesViewer("Illumination", 1.5, 3).Create(nodeView);
// Each vertex holds only a position here, so the floats are grouped three at a time.
Console.WriteLine($"isolines 1.5 and 3, {lines.VerticesStorage.PrimitiveType}: {Floats(lines.VerticesStorage.VertexBuffer.Data, 3)}");

// This reads nodeView's mesh at call time, so each call shows whichever mesh the view holds then.
string Illumination() => string.Join(" ", nodeView.IlluminatedMesh.PointsChannels["Illumination"].Values);

// Unlike the Direct3D9 mesh above, these index bytes are read as 32-bit ints.
void Buffers() => Console.WriteLine($"geometry vertices {Floats(sceneMesh.VerticesStorage.VertexBuffer.Data, 6)}, indices {string.Join(" ", MemoryMarshal.Cast<byte, int>(sceneMesh.VerticesStorage.IndexBuffer.Data).ToArray())}");

// MemoryMarshal.Cast drops any trailing bytes that do not fill a float, and Chunk leaves a shorter
// last group when the float count is not a multiple of size.
static string Floats(byte[] bytes, int size) => string.Join(" ", MemoryMarshal.Cast<byte, float>(bytes).ToArray().Chunk(size).Select(p => $"({string.Join(", ", p)})"));

// Builds a unit square 0-1-2-3 and a triangle 1-4-2 that shares edge 1-2 with it. Each point's
// illumination is (x·scale, y·scale, 0.5); for example, with scale 2 the point (2, 0, 0) gets (4,
// 0, 0.5).
static PolygonMesh Mesh(double scale)
{
    var points = new Vector3[] { new(0, 0, 0), new(1, 0, 0), new(1, 1, 0), new(0, 1, 0), new(2, 0, 0) };
    var mesh = new PolygonMesh(points.ToList(), new[] { 0, 1, 2, 3 }, new[] { 1, 4, 2 });
    var illumination = points.Select(p => new Vector3(p.X1 * scale, p.X2 * scale, 0.5)).ToList();
    mesh.PointsChannels.Add(new Channel<string, Vector3>("Illumination", illumination));
    // Both channels are given the same illumination list.
    mesh.PointsChannels.Add(new Channel<string, Vector3>("CompoundIllumination", illumination));
    return mesh;
}
