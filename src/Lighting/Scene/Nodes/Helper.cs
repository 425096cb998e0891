// Reads a scene node's illuminated mesh from its "IlluminatedMesh" property.
using LorsaRa.Lighting.Nodes;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Lighting.Scene.Nodes
{
    public static class Helper
    {
        public static PolygonMesh IlluminatedMesh(IGeometryNode<Vector3> node)
        {
            return node?.DP[NodeProperties.IlluminatedMesh] as PolygonMesh;
        }
    }
}
