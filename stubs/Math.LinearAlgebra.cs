// Stand-in for the maker's LorsaRa.Math.LinearAlgebra (no registry serves it): only the members the viewers call.
using System;
using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra.Functions.Conversions;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Math.LinearAlgebra
{
    /// <summary>
    /// A double-precision three-component vector, linear interpolation, and an isoline tracer. For
    /// each triangle and iso-value, the tracer interpolates crossings on edges whose converted
    /// values lie on opposite sides and adds a segment only when exactly two are found.
    /// </summary>
    public struct Vector3
    {
        public double X1;
        public double X2;
        public double X3;

        public Vector3(double x1, double x2, double x3)
        {
            X1 = x1;
            X2 = x2;
            X3 = x3;
        }

        public static Vector3 Zero => new Vector3(0, 0, 0);

        public static Vector3 One => new Vector3(1, 1, 1);

        public override string ToString() => $"({X1}, {X2}, {X3})";
    }
}

namespace LorsaRa.Math.LinearAlgebra.Functions.Conversions
{
    public static class Interpolation
    {
        public static Vector3 Lerp(Vector3 a, Vector3 b, double t)
        {
            return new Vector3(a.X1 + (b.X1 - a.X1) * t, a.X2 + (b.X2 - a.X2) * t, a.X3 + (b.X3 - a.X3) * t);
        }
    }
}

namespace LorsaRa.Math.LinearAlgebra.Functions.Sets
{
    public static class Isolines
    {
        public static void FromChannelIsolines(this PolylineMesh mesh, TriangleMesh source, ICurveMeshParameters<Vector3> parameters, string channelName, Func<Vector3, double> conversion, IList<double> isoValues)
        {
            var values = source.PointsChannels[channelName].Values;
            var points = mesh.Points;

            foreach (var triangle in source.ChildrenIndexes)
            {
                foreach (var isoValue in isoValues)
                {
                    var crossings = new List<Vector3>();

                    for (var i = 0; i < 3; i++)
                    {
                        var a = triangle[i];
                        var b = triangle[(i + 1) % 3];
                        var va = conversion(values[a]) - isoValue;
                        var vb = conversion(values[b]) - isoValue;

                        if ((va < 0) != (vb < 0))
                        {
                            crossings.Add(Interpolation.Lerp(source.Points[a], source.Points[b], va / (va - vb)));
                        }
                    }

                    if (crossings.Count == 2)
                    {
                        mesh.ChildrenIndexes.Add(new[] { points.Count, points.Count + 1 });
                        points.Add(crossings[0]);
                        points.Add(crossings[1]);
                    }
                }
            }
        }
    }
}
