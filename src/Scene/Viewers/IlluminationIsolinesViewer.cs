/*
 * Draws isolines of a per-vertex Vector3 channel over a node's illuminated surface, reducing each
 * vector to one scalar by summing its three components. Create and Update follow the same path.
 * They resolve the wire curve material and read the IlluminatedMesh cached by an
 * IlluminatedNodeView. They mesh it into a fresh triangle mesh that has an added Illumination
 * channel, apply the transformation, then trace isolines into a polyline mesh that DoUpdate loads
 * into the DirectX mesh. Create builds and returns a new mesh, disposing it when loading fails,
 * while Update refills an existing one.
 */
using System;
using System.Collections.Generic;

using SharpDX.Direct3D9;

using LorsaRa.Common.Collections;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Functions.Sets;
using LorsaRa.Math.LinearAlgebra.Functions.Conversions;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;

using DXViewer = LorsaRa.Modelling.Sharpdx.Scene;
using DXViews = LorsaRa.Modelling.Sharpdx.Views;

namespace LorsaRa.Lighting.Sharpdx.Scene.Viewers
{
    public class IlluminationIsolinesViewer : DXViewer.D3.Viewers.IsolinesViewer<Vector3>
    {
        /// <summary>
        /// The conversion adds X1, X2 and X3, so a channel value of (0.2, 0.3, 0.5) maps to 1.0 and
        /// lies on the isoline for an iso value of 1.0.
        /// </summary>
        public IlluminationIsolinesViewer(string channelName, params double[] isoValues)
            : base(channelName, v => v.X1 + v.X2 + v.X3, isoValues)
        {
        }

        public override bool IsCompatible(ISceneNodeView<Vector3> sceneNodeView)
        {
            return sceneNodeView is Views.IlluminatedNodeView;
        }

        public override DXViews.Mesh<Vector3> Create(ISceneNodeView<Vector3> view)
        {
            DXViews.Mesh<Vector3> res = null;

            var gv = view as GeometryNodeView<DXViews.Mesh<Vector3>, Vector3>;
            var m = gv.ActualMaterial;
            var wm = default(CurveMaterial<Vector3>);
            // A surface material supplies its Wire material for the lines. Any other material is
            // used only if it is itself a curve material; otherwise wm stays null and the build
            // stops below.
            if (m is SurfaceMaterial<Vector3> sm)
            {
                wm = sm.Wire;
            }
            else
                wm = m as CurveMaterial<Vector3>;

            if (m == null)
                return res;

            var iv = view as Views.IlluminatedNodeView;
            if (iv == null || iv.IlluminatedMesh == null)
                return res;

            var smp = m.MeshParameters();
            if (wm == null || !(smp is ISurfaceMeshParameters<Vector3>))
                return res;
            var cmp = wm.MeshParameters;

            var srcMesh = (smp as ISurfaceMeshParameters<Vector3>).CreateTriangleMesh();
            if (srcMesh.PointsChannels == null)
                return res;
            // The channel starts with an empty list and is added to the fresh mesh before
            // IlluminatedMesh.Mesh is called on it with the same surface parameters.
            srcMesh.PointsChannels.Add(new Channel<String, Vector3>("Illumination", new List<Vector3>()));

            iv.IlluminatedMesh.Mesh(srcMesh, smp as ISurfaceMeshParameters<Vector3>);
            // The transformation is applied before tracing, so the isolines are taken from the
            // transformed points.
            srcMesh.ApplyTransformation();

            var mesh = cmp.CreatePolylineMesh();
            mesh.FromChannelIsolines(srcMesh, cmp, ChannelName, Conversion, IsoValues);

            res = new DXViews.Mesh<Vector3>(wm, view, this, view.SceneViewer, VertexDeclaration);

            // When DoUpdate reports failure, the new mesh is disposed and null is returned,
            // matching every earlier exit of this method.
            if (DoUpdate(mesh, res))
                return res;

            res.Dispose();
            return null;
        }

        public override bool Update(DXViews.Mesh<Vector3> geometryView, ISceneNodeView<Vector3> view)
        {
            var gv = view as GeometryNodeView<DXViews.Mesh<Vector3>, Vector3>;
            var m = gv.ActualMaterial;
            var wm = default(CurveMaterial<Vector3>);
            if (m is SurfaceMaterial<Vector3> sm)
            {
                wm = sm.Wire;
            }
            else
                wm = m as CurveMaterial<Vector3>;

            if (m == null)
                return false;

            var iv = view as Views.IlluminatedNodeView;
            if (iv == null || iv.IlluminatedMesh == null)
                return false;

            var smp = m.MeshParameters();
            if (wm == null || !(smp is ISurfaceMeshParameters<Vector3>))
                return false;
            var cmp = wm.MeshParameters;

            var srcMesh = (smp as ISurfaceMeshParameters<Vector3>).CreateTriangleMesh();
            if (srcMesh.PointsChannels == null)
                return false;
            srcMesh.PointsChannels.Add(new Channel<String, Vector3>("Illumination", new List<Vector3>()));

            iv.IlluminatedMesh.Mesh(srcMesh, smp as ISurfaceMeshParameters<Vector3>);
            srcMesh.ApplyTransformation();

            var mesh = cmp.CreatePolylineMesh();
            mesh.FromChannelIsolines(srcMesh, cmp, ChannelName, Conversion, IsoValues);

            // The existing view takes the currently resolved wire material before its geometry is
            // reloaded.
            geometryView.Material = wm;

            return DoUpdate(mesh, geometryView);
        }
    }
}
