// Stand-in for the maker's LorsaRa.Modelling.Sharpdx.Direct3D9 (no registry serves it): only the members the viewers call.
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9
{
    /// <summary>
    /// A byte-buffer mesh record, a node view that reads its geometry from a given dynamic
    /// property, and a value-mesh viewer base. Create gets geometry and material from the subclass
    /// and returns null when there is no geometry; otherwise it wraps the subclass's buffers in a
    /// Mesh. GetTransformation always returns the identity, and the constructor keeps only the
    /// channel name, transparency flag and vertex declaration.
    /// </summary>
    public static class Helper
    {
        public static readonly EffectHandle WorldHandle = new EffectHandle("g_World");

        public static readonly EffectHandle ColorHandle = new EffectHandle("g_Color");
    }
}

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Views
{
    public class Mesh<T>
    {
        public IMaterial<T> Material { get; set; }

        public byte[] Vertices { get; set; }

        public int UsedVerticesLength { get; set; }

        public byte[] Indices { get; set; }

        public int UsedIndicesLength { get; set; }

        public int SingleIndexSize { get; set; }

        public PrimitiveType PrimitiveType { get; set; }
    }

    public class GeometryPropertyNodeView<T> : GeometryNodeView<Mesh<T>, T>
    {
        private readonly DynamicProperty _property;

        public GeometryPropertyNodeView(IGeometryNode<T> sceneNode, ISceneNodeViewer<T> sceneNodeViewer, ISceneViewer<T> sceneViewer, DynamicProperty property)
            : base(sceneNode, sceneNodeViewer, sceneViewer)
        {
            _property = property;
        }

        public IGeometry<T> GeometryMesh => SceneNode?.DP[_property] as IGeometry<T>;
    }
}

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3
{
    public abstract class ValueMeshViewer<T>
    {
        protected ValueMeshViewer(string effectPath, int sortOrder, string channelName, Func<T, T> conversion, DisplayType displayType, bool logDisplay, bool useWithTransparency, VertexDeclaration vertexDeclaration)
        {
            ChannelName = channelName;
            UseWithTransparency = useWithTransparency;
            VertexDeclaration = vertexDeclaration;
        }

        public string ChannelName { get; }

        public bool UseWithTransparency { get; }

        public VertexDeclaration VertexDeclaration { get; }

        public abstract bool IsCompatible(ISceneNodeView<T> sceneNodeView);

        public abstract void UpdateParametersBlock(Mesh<T> mesh, Effect effect);

        public Mesh<T> Create(ISceneNodeView<T> view)
        {
            GetGeometryAndMaterial(view, out var geometry, out var material, out var meshParameters);

            if (geometry == null)
            {
                return null;
            }

            GetGeometryData(geometry, material, meshParameters, view.SceneViewer, out var vertices, out var usedVerticesLength, out var indices, out var usedIndicesLength, out var singleIndexSize, out var primitiveType);

            return new Mesh<T>
            {
                Material = material,
                Vertices = vertices,
                UsedVerticesLength = usedVerticesLength,
                Indices = indices,
                UsedIndicesLength = usedIndicesLength,
                SingleIndexSize = singleIndexSize,
                PrimitiveType = primitiveType
            };
        }

        protected RawMatrix GetTransformation(Mesh<T> mesh)
        {
            return SharpDX.Matrix.Identity;
        }

        protected abstract void GetGeometryAndMaterial(ISceneNodeView<T> view, out IGeometry geometry, out IMaterial<T> material, out IMeshParameters<T> meshParameters);

        protected abstract void GetGeometryData(IGeometry geometry, IMaterial<T> material, IMeshParameters<T> meshParameters, ISceneViewer<T> sceneViewer, out byte[] vertices, out int usedVerticesLength, out byte[] indices, out int usedIndicesLength, out int singleIndexSize, out PrimitiveType primitiveType);
    }
}
