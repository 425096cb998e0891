namespace LorsaRa.Lighting.Sharpdx.Scene.Viewers
{
   using LorsaRa.Lighting.Materials;
   using LorsaRa.Modelling.Sharpdx;
   using SharpDX.Direct3D9;
   
   
   public class IlluminatedMeshViewer : LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers.ValueMeshViewer<LorsaRa.Math.LinearAlgebra.Vector3>
   {       
      public IlluminatedMeshViewer(  DisplayType displayType,   bool logDisplay)
         : base("Illumination", v => v, displayType,  logDisplay)
      {
         EffectFileName = "LightMesh.fx";
      }

      public override bool IsCompatible(  LorsaRa.Modelling.Scene.Views.IGeometryView<LorsaRa.Math.LinearAlgebra.Vector3> geometryView)
      {
         return (geometryView.Material as LorsaRa.Lighting.Materials.IIlluminationMaterial) != null && base.IsCompatible(geometryView);
      }

      public override bool Update(  LorsaRa.Modelling.Scene.Views.IGeometryView<LorsaRa.Math.LinearAlgebra.Vector3> view,  LorsaRa.Modelling.Scene.Materials.IMaterial<LorsaRa.Math.LinearAlgebra.Vector3> material,
                                    LorsaRa.Modelling.Sharpdx.Views.Effect<LorsaRa.Math.LinearAlgebra.Vector3> brushView)
      {
         var effectView = (brushView as LorsaRa.Lighting.Sharpdx.Scene.Views.IlluminatedMeshEffect);
         var illuminationMaterial = (material as LorsaRa.Lighting.Materials.IIlluminationMaterial);

         if (effectView == null || illuminationMaterial == null) {
            return false;
         }

         effectView.Color = illuminationMaterial.ReflectanceSpectrum.ToSharpDXColor();
         return base.Update(view, material, brushView);
      }

      protected override LorsaRa.Modelling.Sharpdx.Views.Effect<LorsaRa.Math.LinearAlgebra.Vector3> CreateEffect(  LorsaRa.Modelling.Scene.Views.IGeometryView<LorsaRa.Math.LinearAlgebra.Vector3> view)
      {
         return new LorsaRa.Lighting.Sharpdx.Scene.Views.IlluminatedMeshEffect(this, view,
                                                                               MinValue.ToSharpDXVector(), MaxValue.ToSharpDXVector());
      }
   }
}
