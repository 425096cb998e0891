/*
 * Keeps, for a geometry node, the illuminated polygon mesh that the illumination isolines viewer
 * reads, fetched through the lighting node helper when the view is built. When the node reports a
 * change to IlluminatedMesh, the view fetches the mesh again, invalidates its geometry views and
 * forces the scene viewer to redraw.
 */
using System;
using System.ComponentModel;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;

using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Views;

namespace LorsaRa.Lighting.Sharpdx.Scene.Views
{
    public class IlluminatedNodeView : GeometryNodeView<Vector3>
    {
        public IlluminatedNodeView(IGeometryNode<Vector3> sceneNode, ISceneNodeViewer<Vector3> sceneNodeViewer, ISceneViewer<Vector3> sceneViewer)
            : base(sceneNode, sceneNodeViewer, sceneViewer)
        {
            IlluminatedMesh = Lighting.Scene.Nodes.Helper.IlluminatedMesh(sceneNode);
        }

        public LorsaRa.Math.LinearAlgebra.Geometry.D3.PolygonMesh IlluminatedMesh { get; private set; }

        protected override void OnSceneNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnSceneNodePropertyChanged(sender, e);

            // Only this property name triggers a refetch. The base handler runs first for every
            // change.
            if (e.PropertyName == "IlluminatedMesh")
            {
                IlluminatedMesh = Lighting.Scene.Nodes.Helper.IlluminatedMesh(SceneNode as IGeometryNode<Vector3>);
                InvalidateGeometryViews();
                SceneViewer.ForceRedraw();
            }
        }

    }
}
