/*
 * Draws illuminated geometry through a value mesh viewer that reads the "Illumination" channel and
 * renders with the LightMesh.fx effect. It accepts only geometry whose material is an
 * IIlluminationMaterial. On update, it sets the material's reflectance spectrum as the effect
 * colour before running the base update. Each created effect receives the viewer's current
 * MinValue and MaxValue.
 */
namespace LorsaRa.Lighting.Sharpdx.Scene.Viewers
{
   using LorsaRa.Lighting.Materials;
   using LorsaRa.Lighting.Sharpdx.Scene.Views;
   using LorsaRa.Math.LinearAlgebra;
   using LorsaRa.Modelling.Scene.Materials;
   using LorsaRa.Modelling.Scene.Views;
   using LorsaRa.Modelling.Sharpdx;
   using LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers;
   using LorsaRa.Modelling.Sharpdx.Views;
   using SharpDX.Direct3D9;
   
   
   public class IlluminatedMeshViewer : ValueMeshViewer<Vector3>
   {       
      /// <summary>
      /// The selector v =&gt; v passes each illumination Vector3 through unchanged.
      /// </summary>
      public IlluminatedMeshViewer(  DisplayType displayType,   bool logDisplay)
         : base("Illumination", v => v, displayType,  logDisplay)
      {
         EffectFileName = "LightMesh.fx";
      }

      public override bool IsCompatible(  IGeometryView<Vector3> geometryView)
      {
         return geometryView.Material is IIlluminationMaterial && base.IsCompatible(geometryView);
      }

      public override bool Update(  IGeometryView<Vector3> view,  IMaterial<Vector3> material,
                                    Effect<Vector3> brushView)
      {
         var effectView = brushView as IlluminatedMeshEffect;
         var illuminationMaterial = material as IIlluminationMaterial;

         // The base update is skipped when the effect is not an IlluminatedMeshEffect or the
         // material is not an illumination material.
         if (effectView == null || illuminationMaterial == null) {
            return false;
         }

         effectView.Color = illuminationMaterial.ReflectanceSpectrum.ToSharpDXColor();
         return base.Update(view, material, brushView);
      }

      protected override Effect<Vector3> CreateEffect(  IGeometryView<Vector3> view)
      {
         return new IlluminatedMeshEffect(this, view,
                                           MinValue.ToSharpDXVector(), MaxValue.ToSharpDXVector());
      }
   }
}
