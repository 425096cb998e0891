// Tests of the illumination viewers, joined as a renderer joins them.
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
using Xunit;
using D3D9 = LorsaRa.Lighting.Sharpdx.Direct3D9.Viewers;
using SceneViewers = LorsaRa.Lighting.Sharpdx.Scene.Viewers;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

namespace LorsaRa.Lighting.Sharpdx.Tests
{
    /// <summary>
    /// Builds nodes whose illuminated mesh is a unit square plus one triangle, passes them through
    /// the Direct3D9 and scene illumination viewers, and checks the vertex bytes, indices and
    /// effect values those viewers produce. Node and Mesh make the input, D3D9View and SceneView
    /// wrap a node as each viewer family's view, and the mesh viewers read those views.
    /// </summary>
    public class ViewerTests
    {
        /// <summary>
        /// Position only, used as both domains of Parameters and as the domain of CurveParameters.
        /// </summary>
        private static readonly ChannelSetDeclaration<Vector3> Domain = new ChannelSetDeclaration<Vector3>(CommonChannelsD3.Position);
        private static readonly SurfaceMeshParameters<Vector3> Parameters = new SurfaceMeshParameters<Vector3>(SimpleMesher.FixedCount(10, 0.1), SimpleMesher.FixedCount(10, 0.1), Domain, Domain, 1);
        /// <summary>
        /// A curve material that the scene geometry and isoline viewers must refuse, giving null
        /// from Create and false from Update.
        /// </summary>
        private static readonly CurveMaterial<Vector3> Curve = new CurveMaterial<Vector3>(null, new CurveParameters());
        /// <summary>
        /// xUnit makes a new instance per test, so RedrawCount starts at zero and the single redraw
        /// asserted after one change belongs to that test alone.
        /// </summary>
        private readonly SceneViewer<Vector3> _sceneViewer = new SceneViewer<Vector3>();

        /// <summary>
        /// Defaults to an illumination material with reflectance (0.5, 0.4, 0.3) and a brush of the
        /// given opacity; a scale of 0 leaves the node without an illuminated mesh, which the
        /// rejection tests rely on.
        /// </summary>
        private static GeometryNode<Vector3> Node(double scale = 1, double opacity = 1, IMaterial<Vector3> material = null)
        {
            var node = new GeometryNode<Vector3>(null, material ?? new IlluminationMaterial(new Vector3(0.5, 0.4, 0.3), new Brush(opacity), Parameters, new CurveMaterial<Vector3>(null, Parameters)));

            if (scale != 0)
            {
                node.DP[NodeProperties.IlluminatedMesh] = Mesh(scale);
            }

            return node;
        }

        /// <summary>
        /// Points 0-1-2-3 form a square and 1-4-2 a triangle, which the viewers are expected to
        /// index as 0-1-2, 0-2-3 and 1-4-2. Illumination is each point's x and y times scale with z
        /// 0, and CompoundIllumination is the same with z 7.
        /// </summary>
        private static PolygonMesh Mesh(double scale)
        {
            var points = new Vector3[] { new(0, 0, 0), new(1, 0, 0), new(1, 1, 0), new(0, 1, 0), new(2, 0, 0) };
            var mesh = new PolygonMesh(points.ToList(), new[] { 0, 1, 2, 3 }, new[] { 1, 4, 2 });
            var illumination = points.Select(p => new Vector3(p.X1 * scale, p.X2 * scale, 0)).ToList();
            mesh.PointsChannels.Add(new Channel<string, Vector3>("Illumination", illumination));
            mesh.PointsChannels.Add(new Channel<string, Vector3>("CompoundIllumination", illumination.Select(v => new Vector3(v.X1, v.X2, 7)).ToList()));
            return mesh;
        }

        private class CurveParameters : ICurveMeshParameters<Vector3>
        {
            public ChannelSetDeclaration<Vector3> CurveDomain => Domain;
        }

        /// <summary>
        /// Reinterprets the bytes in machine byte order and copies them out, so a 24-byte vertex
        /// reads as six floats.
        /// </summary>
        private static float[] Floats(byte[] bytes) => MemoryMarshal.Cast<byte, float>(bytes).ToArray();

        /// <summary>
        /// Scene viewers are expected to write 32-bit indices, while the Direct3D9 mesh viewer's
        /// indices are read as ushort.
        /// </summary>
        private static int[] Ints(byte[] bytes) => MemoryMarshal.Cast<byte, int>(bytes).ToArray();

        /// <summary>
        /// The Direct3D9 node viewer rejects nodes until IlluminatedMeshProperty names the property
        /// to read.
        /// </summary>
        private LorsaRa.Modelling.Scene.Views.ISceneNodeView<Vector3> D3D9View(GeometryNode<Vector3> node) =>
            new D3D9.IlluminatedNodeViewer { IlluminatedMeshProperty = NodeProperties.IlluminatedMesh }.CreateView(node, _sceneViewer);

        private IlluminatedNodeView SceneView(GeometryNode<Vector3> node) => (IlluminatedNodeView)new SceneViewers.IlluminatedNodeViewer().CreateView(node, _sceneViewer);

        /// <summary>
        /// The last argument chooses between transparent and opaque nodes; in these tests a brush
        /// opacity of 0.5 counts as transparent and 1 as opaque.
        /// </summary>
        private static D3D9.IlluminatedMeshViewer D3D9MeshViewer(bool transparency) => new D3D9.IlluminatedMeshViewer("LightMesh.fx", 0, DisplayType.Continuous, false, transparency);

        [Fact]
        public void Direct3D9NodeViewerSelectsNodesByItsPropertyAndBindsTheView()
        {
            var node = Node();
            var viewer = new D3D9.IlluminatedNodeViewer();

            Assert.False(viewer.IsCompatible(node));
            viewer.IlluminatedMeshProperty = NodeProperties.IlluminatedMesh;
            Assert.True(viewer.IsCompatible(node));
            Assert.False(viewer.IsCompatible(Node(0)));
            var view = (LorsaRa.Modelling.Sharpdx.Direct3D9.Views.GeometryPropertyNodeView<Vector3>)viewer.CreateView(node, _sceneViewer);
            // The bound view must hold the very mesh object stored under the property, not a copy.
            Assert.Same(node.DP[NodeProperties.IlluminatedMesh], view.GeometryMesh);
        }

        [Fact]
        public void Direct3D9MeshViewerPacksPositionsAndCompoundIllumination()
        {
            var mesh = D3D9MeshViewer(false).Create(D3D9View(Node()));

            // Five vertices of 24 bytes: three floats of position, then three of
            // CompoundIllumination. Floats 12 to 17 are vertex 2, position (1, 1, 0) followed by
            // compound (1, 1, 7).
            Assert.Equal(5 * 24, mesh.UsedVerticesLength);
            Assert.Equal(new float[] { 1, 1, 0, 1, 1, 7 }, Floats(mesh.Vertices).Skip(12).Take(6));
            Assert.Equal(new ushort[] { 0, 1, 2, 0, 2, 3, 1, 4, 2 }, MemoryMarshal.Cast<byte, ushort>(mesh.Indices.AsSpan(0, mesh.UsedIndicesLength)).ToArray());
            Assert.Equal(PrimitiveType.TriangleList, mesh.PrimitiveType);
        }

        [Fact]
        public void Direct3D9MeshViewerSetsWorldAndTint()
        {
            var viewer = D3D9MeshViewer(true);
            var mesh = viewer.Create(D3D9View(Node(1, 0.5)));
            var effect = new Effect("");
            Color4 Color() => (RawColor4)effect.Values["g_Color"];

            viewer.ShowLuminanceValues = true;
            viewer.UpdateParametersBlock(mesh, effect);
            Assert.Equal(Matrix.Identity, (Matrix)(RawMatrix)effect.Values["g_World"]);
            // With luminance shown, an illumination material gives its reflectance divided by
            // 3.1415, so red 0.5 becomes about 0.159, with the brush opacity as alpha.
            Assert.Equal(new Color4(0.5f / 3.1415f, 0.4f / 3.1415f, 0.3f / 3.1415f, 0.5f), Color());
            mesh.Material = new SurfaceMaterial<Vector3>(new Brush(0.25), Parameters, null);
            viewer.UpdateParametersBlock(mesh, effect);
            // A plain surface material gives black with luminance shown and white without it, the
            // alpha still following the brush.
            Assert.Equal(new Color4(0, 0, 0, 0.25f), Color());
            viewer.ShowLuminanceValues = false;
            viewer.UpdateParametersBlock(mesh, effect);
            Assert.Equal(new Color4(1, 1, 1, 0.25f), Color());
        }

        [Fact]
        public void SceneNodeViewRefreshesOnIlluminatedMeshChange()
        {
            var node = Node();
            Assert.True(new SceneViewers.IlluminatedNodeViewer().IsCompatible(node));
            var view = SceneView(node);

            // Replacing the property after the view exists must swap the view's mesh, mark its
            // geometry invalid and request exactly one redraw.
            node.DP[NodeProperties.IlluminatedMesh] = Mesh(2);
            Assert.Same(node.DP[NodeProperties.IlluminatedMesh], view.IlluminatedMesh);
            Assert.True(view.GeometryInvalid);
            Assert.Equal(1, _sceneViewer.RedrawCount);
        }

        [Fact]
        public void SceneGeometryViewerFillsBuffersWithPositionsAndIllumination()
        {
            var node = Node();
            var view = SceneView(node);
            var viewer = new SceneViewers.IlluminatedGeometryViewer();

            Assert.True(viewer.IsCompatible(view));
            var mesh = viewer.Create(view);
            // Skipping 24 floats lands on vertex 4 at six floats per vertex: position (2, 0, 0)
            // then Illumination (2, 0, 0), which becomes (6, 0, 0) after the mesh is rebuilt at
            // scale 3.
            Assert.Equal(new float[] { 2, 0, 0, 2, 0, 0 }, Floats(mesh.VerticesStorage.VertexBuffer.Data).Skip(24));
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 1, 4, 2 }, Ints(mesh.VerticesStorage.IndexBuffer.Data));
            node.DP[NodeProperties.IlluminatedMesh] = Mesh(3);
            Assert.True(viewer.Update(mesh, view));
            Assert.Equal(new float[] { 2, 0, 0, 6, 0, 0 }, Floats(mesh.VerticesStorage.VertexBuffer.Data).Skip(24));
            Assert.Null(viewer.Create(SceneView(Node(1, 1, Curve))));
            Assert.False(viewer.Update(mesh, SceneView(Node(1, 1, Curve))));
        }

        [Fact]
        public void SceneMeshViewerSetsTheReflectanceColourAndRefusesOtherMaterials()
        {
            var mesh = new SceneViewers.IlluminatedGeometryViewer().Create(SceneView(Node()));
            var viewer = new SceneViewers.IlluminatedMeshViewer(DisplayType.Continuous, false);

            Assert.True(viewer.IsCompatible(mesh));
            var effectView = (IlluminatedMeshEffect)viewer.Create(mesh);
            // The stub FromFile only reads text, so the viewer's effect file must sit in the test
            // output directory.
            var effect = Effect.FromFile(new Device(), AppContext.BaseDirectory + viewer.EffectFileName);
            effectView.UpdateParametersBlock(effect, _sceneViewer);
            // Here the colour is the raw reflectance, not divided, with alpha 1 from the opaque
            // brush.
            Assert.Equal(new Color4(0.5f, 0.4f, 0.3f, 1), effect.Values["g_Color"]);
            mesh.Material = new SurfaceMaterial<Vector3>(new Brush(1), Parameters, null);
            Assert.False(viewer.IsCompatible(mesh));
            Assert.False(viewer.Update(mesh, mesh.Material, effectView));
        }

        [Fact]
        public void IsolineEndsLieWhereSummedIlluminationEqualsTheIsoValue()
        {
            var viewer = new SceneViewers.IlluminationIsolinesViewer("Illumination", 1.5);
            var mesh = viewer.Create(SceneView(Node()));
            var ends = Floats(mesh.VerticesStorage.VertexBuffer.Data).Chunk(3).ToList();

            Assert.Equal(PrimitiveType.LineList, mesh.VerticesStorage.PrimitiveType);
            // At scale 1 the Illumination x + y is 0, 1, 2, 1, 2 for points 0 to 4, so 1.5 is
            // crossed once in each of 0-1-2, 0-2-3 and 1-4-2, giving three segments and six ends.
            Assert.Equal(6, ends.Count);
            Assert.All(ends, end => Assert.Equal(1.5f, end[0] + end[1], 5));
            // Every end is its own vertex, indexed in order.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, Ints(mesh.VerticesStorage.IndexBuffer.Data));
            foreach (var other in new IMaterial<Vector3>[] { new SurfaceMaterial<Vector3>(null, Parameters, null), Curve })
            {
                Assert.Null(viewer.Create(SceneView(Node(1, 1, other))));
                Assert.False(viewer.Update(mesh, SceneView(Node(1, 1, other))));
            }
        }

        [Fact]
        public void Direct3D9MeshViewerMatchesTransparencyAndNeedsABrush()
        {
            var opaque = D3D9View(Node());
            var transparent = D3D9View(Node(1, 0.5));

            Assert.True(D3D9MeshViewer(false).IsCompatible(opaque));
            Assert.False(D3D9MeshViewer(false).IsCompatible(transparent));
            Assert.True(D3D9MeshViewer(true).IsCompatible(transparent));
            Assert.False(D3D9MeshViewer(true).IsCompatible(opaque));
            // This node has neither a brush nor an illuminated mesh.
            Assert.False(D3D9MeshViewer(false).IsCompatible(D3D9View(Node(0, 1, new SurfaceMaterial<Vector3>(null, Parameters, null)))));
        }

        [Fact]
        public void ViewsWithoutAnIlluminatedMeshGiveNothing()
        {
            var geometryViewer = new SceneViewers.IlluminatedGeometryViewer();
            var isolinesViewer = new SceneViewers.IlluminationIsolinesViewer("Illumination", 1.5);
            var filled = SceneView(Node());
            var view = SceneView(Node(0));

            Assert.Null(D3D9MeshViewer(false).Create(D3D9View(Node(0))));
            Assert.False(new SceneViewers.IlluminatedNodeViewer().IsCompatible(Node(0)));
            Assert.Null(geometryViewer.Create(view));
            // Update fails even for a mesh first built from a node that had an illuminated mesh.
            Assert.False(geometryViewer.Update(geometryViewer.Create(filled), view));
            Assert.Null(isolinesViewer.Create(view));
            Assert.False(isolinesViewer.Update(isolinesViewer.Create(filled), view));
        }
    }
}
