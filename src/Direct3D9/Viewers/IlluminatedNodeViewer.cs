/*
 * Selects scene nodes that carry a configured dynamic property and gives each a geometry-property
 * view bound to that property.
 */
using LorsaRa.Lighting.Nodes;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using LorsaRa.Common.Collections;
using System;

namespace LorsaRa.Lighting.Sharpdx.Direct3D9.Viewers
{
    public class IlluminatedNodeViewer : SceneNodeViewer<Vector3>
    {
        public DynamicProperty IlluminatedMeshProperty { get; set; }

        public IlluminatedNodeViewer()
        {
        }

        public override bool IsCompatible(ISceneNode<Vector3> sceneNode)
        {
            // Until IlluminatedMeshProperty is set, no node is compatible, even one the base check
            // accepts.
            if (!base.IsCompatible(sceneNode) || IlluminatedMeshProperty == null)
            {
                return false;
            }

            return sceneNode.DP.Contains(IlluminatedMeshProperty);
        }

        public override ISceneNodeView<Vector3> CreateView(ISceneNode<Vector3> node, ISceneViewer<Vector3> sceneViewer)
        {
            // The view reads its mesh through the same property used for the compatibility check.
            return new GeometryPropertyNodeView<Vector3>(node as IGeometryNode<Vector3>, this, sceneViewer, IlluminatedMeshProperty);
        }
    }
}
