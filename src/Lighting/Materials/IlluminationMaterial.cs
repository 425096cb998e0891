// A surface material with a reflectance spectrum, whose opacity is that of its brush.
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Lighting.Materials
{
    public class IlluminationMaterial : SurfaceMaterial<Vector3>, IIlluminationMaterial
    {
        public IlluminationMaterial(Vector3 reflectanceSpectrum, Brush brush, ISurfaceMeshParameters<Vector3> meshParameters, CurveMaterial<Vector3> wire)
            : base(brush, meshParameters, wire)
        {
            ReflectanceSpectrum = reflectanceSpectrum;
        }

        public Vector3 ReflectanceSpectrum { get; }

        public double Opacity => Brush().Opacity;
    }
}
