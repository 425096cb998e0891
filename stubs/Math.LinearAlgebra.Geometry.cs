// Stand-in for the maker's LorsaRa.Math.LinearAlgebra.Geometry (no registry serves it): only the members the viewers call.
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Geometry interfaces, channel declarations and mesh types cut down to what the viewers call.
    /// Mesh parameter objects keep only their domains, and SimpleMesher.FixedCount ignores its
    /// arguments. PolygonMesh.Mesh appends the values of each declared channel, taking positions
    /// from Points and other channels by id and skipping missing ones. It fans every polygon into
    /// triangles offset by the target's earlier point count, so the quad 0,1,2,3 gives 0,1,2 and
    /// 0,2,3. The position declaration's id is "Positions", the channel PointMesh.Points reads.
    /// </summary>
    public interface IGeometry
    {
    }

    public interface IGeometry<T> : IGeometry
    {
    }

    public interface IMesh<T>
    {
        IList<T> Points { get; }

        ChannelCollection<T> PointsChannels { get; }

        IList<int[]> ChildrenIndexes { get; }

        void ApplyTransformation();
    }

    public interface IMeshable<TParameters, T>
    {
        void Mesh(IMesh<T> mesh, TParameters parameters);

        IMesh<T> ToTriangles(TParameters parameters);
    }

    public interface IMeshParameters<T>
    {
    }

    public interface ISurfaceMeshParameters<T> : IMeshParameters<T>
    {
        ChannelSetDeclaration<T> SurfaceDomain { get; }
    }

    public interface ICurveMeshParameters<T> : IMeshParameters<T>
    {
        ChannelSetDeclaration<T> CurveDomain { get; }
    }

    public class SimpleMesher
    {
        public static SimpleMesher FixedCount(int count, double tolerance)
        {
            return new SimpleMesher();
        }
    }

    public class SurfaceMeshParameters<T> : ISurfaceMeshParameters<T>, ICurveMeshParameters<T>
    {
        public SurfaceMeshParameters(SimpleMesher curveMesher, SimpleMesher surfaceMesher, ChannelSetDeclaration<T> curveDomain, ChannelSetDeclaration<T> surfaceDomain, double pointSize)
        {
            CurveDomain = curveDomain;
            SurfaceDomain = surfaceDomain;
        }

        public ChannelSetDeclaration<T> CurveDomain { get; }

        public ChannelSetDeclaration<T> SurfaceDomain { get; }
    }
}

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public interface IChannelDeclaration<T>
    {
        string Id { get; }
    }

    public class ChannelDeclaration<T> : IChannelDeclaration<T>
    {
        public ChannelDeclaration(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class ChannelSetDeclaration<T>
    {
        public ChannelSetDeclaration(params IChannelDeclaration<T>[] channels)
        {
            Channels = channels;
        }

        public IList<IChannelDeclaration<T>> Channels { get; }
    }

    public static class CommonChannelsD3
    {
        public static readonly IChannelDeclaration<Vector3> Position = new ChannelDeclaration<Vector3>("Positions");
    }
}

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    public abstract class PointMesh : IMesh<Vector3>
    {
        public IList<Vector3> Points => PointsChannels[CommonChannelsD3.Position.Id].Values;

        public ChannelCollection<Vector3> PointsChannels { get; } = new ChannelCollection<Vector3>();

        public IList<int[]> ChildrenIndexes { get; } = new List<int[]>();

        public IList<int> Indices => ChildrenIndexes.SelectMany(child => child).ToList();

        public void ApplyTransformation()
        {
            // The stand-in meshes carry no transformation of their own.
        }

        internal void AddChannels(ChannelSetDeclaration<Vector3> domain, int points)
        {
            foreach (var declaration in domain.Channels)
            {
                PointsChannels.Add(new Channel<string, Vector3>(declaration.Id, new List<Vector3>(points)));
            }
        }
    }

    public class TriangleMesh : PointMesh
    {
    }

    public class PolylineMesh : PointMesh
    {
    }

    public class PolygonMesh : IGeometry<Vector3>, IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>
    {
        public PolygonMesh(IList<Vector3> points, params int[][] polygons)
        {
            Points = points;
            Polygons = polygons;
        }

        public IList<Vector3> Points { get; }

        public IList<int[]> Polygons { get; }

        public ChannelCollection<Vector3> PointsChannels { get; } = new ChannelCollection<Vector3>();

        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            var offset = mesh.Points.Count;

            foreach (var channel in mesh.PointsChannels)
            {
                var source = channel.Id == CommonChannelsD3.Position.Id ? Points : PointsChannels[channel.Id]?.Values;

                foreach (var value in source ?? new List<Vector3>())
                {
                    channel.Values.Add(value);
                }
            }

            foreach (var polygon in Polygons)
            {
                for (var i = 1; i + 1 < polygon.Length; i++)
                {
                    mesh.ChildrenIndexes.Add(new[] { offset + polygon[0], offset + polygon[i], offset + polygon[i + 1] });
                }
            }
        }

        public IMesh<Vector3> ToTriangles(ISurfaceMeshParameters<Vector3> parameters)
        {
            var mesh = parameters.CreateTriangleMesh();
            Mesh(mesh, parameters);
            return mesh;
        }
    }

    public static class Helper
    {
        public static TriangleMesh CreateTriangleMesh(this ISurfaceMeshParameters<Vector3> parameters, int points = 0, int triangles = 0)
        {
            var mesh = new TriangleMesh();
            mesh.AddChannels(parameters.SurfaceDomain, points);
            return mesh;
        }

        public static PolylineMesh CreatePolylineMesh(this ICurveMeshParameters<Vector3> parameters)
        {
            var mesh = new PolylineMesh();
            mesh.AddChannels(parameters.CurveDomain, 0);
            return mesh;
        }
    }
}
