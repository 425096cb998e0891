// A material that carries the surface's reflectance and opacity for the illumination viewers.
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Lighting.Materials
{
    public interface IIlluminationMaterial : IMaterial<Vector3>
    {
        Vector3 ReflectanceSpectrum { get; }

        double Opacity { get; }
    }
}
