// Stand-in for the maker's LorsaRa.Modelling.Sharpdx (no registry serves it): only the members the viewers call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Views;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx
{
    public enum ElementUsage
    {
        Position,
        Color,
        Unknown
    }

    public enum ChannelBind
    {
        Point,
        Vertex
    }

    public enum DisplayType
    {
        Continuous,
        Stepped
    }

    public class VertexElement<T, TRaw> : IVertexElement where TRaw : struct
    {
        private readonly Action<T, byte[]> _write;

        public VertexElement(string name, ElementUsage usage, ChannelBind bind, Action<T, byte[]> write)
        {
            Name = name;
            _write = write;
        }

        public string Name { get; }

        public int Size => Marshal.SizeOf<TRaw>();

        public void Write(object value, byte[] buffer, int offset)
        {
            var bytes = new byte[Size];
            _write((T)value, bytes);
            Buffer.BlockCopy(bytes, 0, buffer, offset, Size);
        }
    }

    public static class Helper
    {
        public static readonly IVertexElement PositionsElement =
            new VertexElement<Vector3, RawVector3>("Positions", ElementUsage.Position, ChannelBind.Point, GetBytes);

        public static void GetBytes(Vector3 value, byte[] buffer)
        {
            GetBytesAsFloats(value, buffer, 0);
        }

        public static void GetBytesAsFloats(Vector3 value, byte[] buffer, int offset)
        {
            MemoryMarshal.Write(buffer.AsSpan(offset), new RawVector3((float)value.X1, (float)value.X2, (float)value.X3));
        }

        public static RawColor4 ToSharpDXColor(this Vector3 value)
        {
            return new RawColor4((float)value.X1, (float)value.X2, (float)value.X3, 1f);
        }

        public static SharpDX.Vector3 ToSharpDXVector(this Vector3 value)
        {
            return new SharpDX.Vector3((float)value.X1, (float)value.X2, (float)value.X3);
        }

        public static bool UpdatePointsMethod(IMesh<Vector3> mesh, VertexDeclaration declaration, byte[] vertices)
        {
            var offset = 0;

            for (var i = 0; i < mesh.Points.Count; i++)
            {
                foreach (var element in declaration.Elements)
                {
                    var channel = mesh.PointsChannels[element.Name];

                    if (channel == null || channel.Values.Count <= i)
                    {
                        return false;
                    }

                    element.Write(channel.Values[i], vertices, offset);
                    offset += element.Size;
                }
            }

            return true;
        }

        public static void FillIndices(IList<int[]> children, out byte[] indices, out int usedIndicesLength, out int singleIndexSize)
        {
            var all = children.SelectMany(child => child).ToArray();
            singleIndexSize = all.DefaultIfEmpty().Max() < ushort.MaxValue ? sizeof(ushort) : sizeof(int);
            indices = singleIndexSize == sizeof(int) ? MemoryMarshal.AsBytes<int>(all).ToArray() : MemoryMarshal.AsBytes<ushort>(all.Select(index => (ushort)index).ToArray()).ToArray();
            usedIndicesLength = indices.Length;
        }

        public static void FillIndices(this IList<int> indices, int count, IndexBuffer indexBuffer)
        {
            MemoryMarshal.AsBytes<int>(indices.Take(count).ToArray()).CopyTo(indexBuffer.Data);
        }

        public static SharpDX.Direct3D9.VertexDeclaration ToSharpDXVertexDeclaration(this VertexDeclaration declaration, Device device)
        {
            return new SharpDX.Direct3D9.VertexDeclaration(device);
        }
    }
}

namespace LorsaRa.Modelling.Sharpdx.Views
{
    public class VerticesStorage
    {
        public VerticesStorage(VertexBuffer vertexBuffer, IndexBuffer indexBuffer, int stride, int verticesCount, int primitivesCount, PrimitiveType primitiveType, SharpDX.Direct3D9.VertexDeclaration declaration)
        {
            VertexBuffer = vertexBuffer;
            IndexBuffer = indexBuffer;
            PrimitiveType = primitiveType;
        }

        public VertexBuffer VertexBuffer { get; }

        public IndexBuffer IndexBuffer { get; }

        public PrimitiveType PrimitiveType { get; }
    }

    public class Mesh<T> : IGeometryView<T>
    {
        public Mesh(IMaterial<T> material, ISceneNodeView<T> view, object viewer, ISceneViewer<T> sceneViewer, VertexDeclaration vertexDeclaration)
        {
            Material = material;
            SceneViewer = sceneViewer as SceneViewer<T>;
            VertexDeclaration = vertexDeclaration;
        }

        public IMaterial<T> Material { get; set; }

        public SceneViewer<T> SceneViewer { get; }

        public VertexDeclaration VertexDeclaration { get; }

        public VerticesStorage VerticesStorage { get; set; }

        public void ClearBuffers()
        {
            VerticesStorage = null;
        }

        public void Dispose()
        {
            ClearBuffers();
        }
    }

    public abstract class Effect<T>
    {
        public virtual void Dispose()
        {
        }
    }
}

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
    public class SharpDXControl
    {
        public Device Device { get; } = new Device();

        public VertexBuffer CreateVertexBuffer(int count, int stride) => new VertexBuffer(count * stride);

        public IndexBuffer CreateIndexBuffer(int count) => new IndexBuffer(count * sizeof(int));
    }

    public class SceneViewer<T> : ISceneViewer<T>
    {
        public SharpDXControl SharpDXControl { get; } = new SharpDXControl();

        public int RedrawCount { get; private set; }

        public void ForceRedraw()
        {
            RedrawCount++;
        }
    }

    public abstract class GeometryViewer<T>
    {
        protected GeometryViewer(VertexDeclaration vertexDeclaration)
        {
            VertexDeclaration = vertexDeclaration;
        }

        public VertexDeclaration VertexDeclaration { get; }

        public abstract bool IsCompatible(ISceneNodeView<T> sceneNodeView);

        public abstract Mesh<T> Create(ISceneNodeView<T> view);

        public abstract bool Update(Mesh<T> mesh, ISceneNodeView<T> view);

        protected bool UpdatePoints(IMesh<Vector3> points, Mesh<T> mesh)
        {
            return Helper.UpdatePointsMethod(points, mesh.VertexDeclaration, mesh.VerticesStorage.VertexBuffer.Data);
        }
    }

    public abstract class FilledGeometryViewer<T> : GeometryViewer<T>
    {
        protected FilledGeometryViewer(VertexDeclaration vertexDeclaration)
            : base(vertexDeclaration)
        {
        }

        protected abstract bool DoUpdate(IMesh<T> mesh, Mesh<T> astraMesh);

        protected abstract IMesh<T> DoCreate(IGeometry<T> geometry, IMeshParameters<T> meshParameters);
    }
}

namespace LorsaRa.Modelling.Sharpdx.Scene.Views
{
    public class GeometryNodeView<T> : Modelling.Scene.Views.GeometryNodeView<Mesh<T>, T>
    {
        public GeometryNodeView(Modelling.Scene.Nodes.IGeometryNode<T> sceneNode, ISceneNodeViewer<T> sceneNodeViewer, ISceneViewer<T> sceneViewer)
            : base(sceneNode, sceneNodeViewer, sceneViewer)
        {
        }
    }
}

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    public abstract class BrushViewer<T>
    {
    }

    public abstract class ValueMeshViewer<T> : BrushViewer<T>
    {
        protected ValueMeshViewer(string channelName, Func<T, T> conversion, DisplayType displayType, bool logDisplay)
        {
        }

        public string EffectFileName { get; set; }

        public T MinValue { get; set; }

        public T MaxValue { get; set; }

        public virtual bool IsCompatible(IGeometryView<T> geometryView) => geometryView.Material?.Brush() != null;

        public virtual bool Update(IGeometryView<T> view, IMaterial<T> material, Effect<T> brushView) => brushView != null;

        protected abstract Effect<T> CreateEffect(IGeometryView<T> view);

        public Effect<T> Create(IGeometryView<T> view)
        {
            var effect = CreateEffect(view);

            if (Update(view, view.Material, effect))
            {
                return effect;
            }

            effect?.Dispose();
            return null;
        }
    }

    public class V3ValueMeshEffect : Effect<Vector3>
    {
        private EffectHandle _minHandle = new EffectHandle("g_MinValue");
        private EffectHandle _maxHandle = new EffectHandle("g_MaxValue");

        public V3ValueMeshEffect(BrushViewer<Vector3> viewer, IGeometryView<Vector3> geometryView, SharpDX.Vector3 minValue, SharpDX.Vector3 maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public SharpDX.Vector3 MinValue { get; }

        public SharpDX.Vector3 MaxValue { get; }

        public override void Dispose()
        {
            _minHandle.Dispose();
            _maxHandle.Dispose();
        }

        public void UpdateParametersBlock(Effect effect, SceneViewer<Vector3> sceneViewer)
        {
            DoUpdateParametersBlock(effect, sceneViewer);
        }

        protected virtual void DoUpdateParametersBlock(Effect effect, SceneViewer<Vector3> sceneViewer)
        {
            effect.SetValue(_minHandle, MinValue);
            effect.SetValue(_maxHandle, MaxValue);
        }
    }

    public abstract class IsolinesViewer<T> : GeometryViewer<T>
    {
        protected IsolinesViewer(string channelName, Func<T, double> conversion, params double[] isoValues)
            : base(new VertexDeclaration(Helper.PositionsElement))
        {
            ChannelName = channelName;
            Conversion = conversion;
            IsoValues = isoValues;
        }

        public string ChannelName { get; }

        public Func<T, double> Conversion { get; }

        public double[] IsoValues { get; }

        protected bool DoUpdate(PolylineMesh polyline, Mesh<T> mesh)
        {
            mesh.ClearBuffers();
            var count = polyline.Points.Count;

            if (count == 0)
            {
                return false;
            }

            var control = mesh.SceneViewer.SharpDXControl;
            var indices = polyline.Indices;
            mesh.VerticesStorage = new VerticesStorage(control.CreateVertexBuffer(count, mesh.VertexDeclaration.Stride), control.CreateIndexBuffer(indices.Count), mesh.VertexDeclaration.Stride, count, polyline.ChildrenIndexes.Count, PrimitiveType.LineList, mesh.VertexDeclaration.ToSharpDXVertexDeclaration(control.Device));
            indices.FillIndices(indices.Count, mesh.VerticesStorage.IndexBuffer);
            return UpdatePoints(polyline, mesh);
        }
    }
}
