/*
 * Extends the value-mesh effect with one colour uniform. The public Color field is pushed to the
 * shader parameter g_Color each time the parameter block is updated, before the base class sets
 * its own parameters.
 */
using System;
using SharpDX;
using LorsaRa.Math.LinearAlgebra;
using SharpDX.Direct3D9;
using DXViews = LorsaRa.Modelling.Sharpdx.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.D3;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

namespace LorsaRa.Lighting.Sharpdx.Scene.Views
{
    public class IlluminatedMeshEffect : V3ValueMeshEffect
    {
        public Color4 Color;
        EffectHandle _colorHandle;

        public IlluminatedMeshEffect(BrushViewer<Vector3> viewer, IGeometryView<Vector3> geometryView, SharpDX.Vector3 minValue, SharpDX.Vector3 maxValue)
            : base(viewer, geometryView, minValue, maxValue)
        {
            _colorHandle = new EffectHandle("g_Color");
        }

        public override void Dispose()
        {
            base.Dispose();

            // The handle created in the constructor is released after the base effect is disposed,
            // and the field is then cleared.
            _colorHandle.Dispose();
            _colorHandle = null;
        }

        protected override void DoUpdateParametersBlock(Effect effect, SceneViewer<Vector3> sceneViewer)
        {
            effect.SetValue(_colorHandle, Color);
            base.DoUpdateParametersBlock(effect, sceneViewer);
        }

    }
}
