// Stand-in for the maker's LorsaRa.Modelling (no registry serves it): only the members the viewers call.
using System.ComponentModel;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Materials
{
    /// <summary>
    /// Brush, materials, scene nodes, viewers and views with only the members the illumination
    /// viewers use. A node's property bag forwards every assignment as PropertyChanged. A
    /// GeometryNodeView subscribes to that event when given a non-null node, but its handler has an
    /// empty body, and InvalidateGeometryViews only sets GeometryInvalid. SceneNodeViewer accepts
    /// any non-null node, and its default DoCreateView returns null. A vertex declaration's stride
    /// is the sum of its element sizes.
    /// </summary>
    public class Brush
    {
        public Brush(double opacity)
        {
            Opacity = opacity;
        }

        public double Opacity { get; }
    }
}

namespace LorsaRa.Modelling.Scene.Materials
{
    public interface IMaterial<T>
    {
        Brush Brush();

        IMeshParameters<T> MeshParameters();
    }

    public class CurveMaterial<T> : IMaterial<T>
    {
        private readonly Brush _brush;

        public CurveMaterial(Brush brush, ICurveMeshParameters<T> meshParameters)
        {
            _brush = brush;
            MeshParameters = meshParameters;
        }

        public ICurveMeshParameters<T> MeshParameters { get; }

        public Brush Brush() => _brush;

        IMeshParameters<T> IMaterial<T>.MeshParameters() => MeshParameters;
    }

    public class SurfaceMaterial<T> : IMaterial<T>
    {
        private readonly Brush _brush;
        private readonly ISurfaceMeshParameters<T> _meshParameters;

        public SurfaceMaterial(Brush brush, ISurfaceMeshParameters<T> meshParameters, CurveMaterial<T> wire)
        {
            _brush = brush;
            _meshParameters = meshParameters;
            Wire = wire;
        }

        public CurveMaterial<T> Wire { get; }

        public Brush Brush() => _brush;

        public IMeshParameters<T> MeshParameters() => _meshParameters;
    }
}

namespace LorsaRa.Modelling.Scene.Nodes
{
    public interface ISceneNode<T> : INotifyPropertyChanged
    {
        DynamicPropertyBag DP { get; }
    }

    public interface IGeometryNode<T> : ISceneNode<T>
    {
        IGeometry<T> Geometry { get; }

        IMaterial<T> Material { get; }
    }

    public class GeometryNode<T> : IGeometryNode<T>
    {
        public GeometryNode(IGeometry<T> geometry, IMaterial<T> material)
        {
            Geometry = geometry;
            Material = material;
            DP = new DynamicPropertyBag(name => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DynamicPropertyBag DP { get; }

        public IGeometry<T> Geometry { get; }

        public IMaterial<T> Material { get; }
    }
}

namespace LorsaRa.Modelling.Scene.Viewers
{
    public interface ISceneViewer<T>
    {
        void ForceRedraw();
    }

    public interface ISceneNodeViewer<T>
    {
    }

    public class SceneNodeViewer<T> : ISceneNodeViewer<T>
    {
        public virtual bool IsCompatible(ISceneNode<T> sceneNode) => sceneNode != null;

        public virtual Views.ISceneNodeView<T> CreateView(ISceneNode<T> node, ISceneViewer<T> sceneViewer)
        {
            return DoCreateView(node, sceneViewer);
        }

        protected virtual Views.ISceneNodeView<T> DoCreateView(ISceneNode<T> node, ISceneViewer<T> sceneViewer) => null;
    }

    public interface IVertexElement
    {
        string Name { get; }

        int Size { get; }

        void Write(object value, byte[] buffer, int offset);
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(params IVertexElement[] elements)
        {
            Elements = elements;
        }

        public IVertexElement[] Elements { get; }

        public int Stride => Elements.Sum(element => element.Size);
    }
}

namespace LorsaRa.Modelling.Scene.Views
{
    public interface ISceneNodeView<T>
    {
        ISceneViewer<T> SceneViewer { get; }
    }

    public interface IGeometryView<T>
    {
        IMaterial<T> Material { get; }
    }

    public class GeometryNodeView<TMesh, T> : ISceneNodeView<T>
    {
        private readonly IGeometryNode<T> _node;

        public GeometryNodeView(IGeometryNode<T> sceneNode, ISceneNodeViewer<T> sceneNodeViewer, ISceneViewer<T> sceneViewer)
        {
            _node = sceneNode;
            SceneViewer = sceneViewer;

            if (sceneNode != null)
            {
                sceneNode.PropertyChanged += OnSceneNodePropertyChanged;
            }
        }

        public ISceneNode<T> SceneNode => _node;

        public ISceneViewer<T> SceneViewer { get; }

        public IMaterial<T> Material => _node?.Material;

        public IMaterial<T> ActualMaterial => Material;

        public IGeometry<T> Geometry => _node?.Geometry;

        public bool GeometryInvalid { get; set; }

        protected virtual void OnSceneNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected void InvalidateGeometryViews()
        {
            GeometryInvalid = true;
        }
    }
}
