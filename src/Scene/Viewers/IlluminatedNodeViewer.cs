/*
 * Decides which scene nodes get an IlluminatedNodeView and creates those views. A node qualifies
 * only when it is a geometry node for which Lighting's Helper.IlluminatedMesh returns a non-null
 * value. The views created here are the type IlluminatedGeometryViewer accepts.
 */
namespace LorsaRa.Lighting.Sharpdx.Scene.Viewers
{
   using LorsaRa.Lighting.Scene.Nodes;
   using LorsaRa.Lighting.Sharpdx.Scene.Views;
   using LorsaRa.Modelling.Scene.Nodes;
   using LorsaRa.Modelling.Scene.Viewers;
   using LorsaRa.Modelling.Scene.Views;
   using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
   using LorsaRa.Modelling.Sharpdx.Views;
   using LorsaRa.Math.LinearAlgebra;
    
   
   /// <summary>
   /// IlluminatedNodeViewer
   /// </summary>
   public class IlluminatedNodeViewer : SceneNodeViewer<Vector3>
   {
      #region Methods: Public

      #region Methods: Public - IViewer<IMeshNodeView<Vector3>, ISceneNode<Vector3>>
      
      public override bool IsCompatible(  ISceneNode<Vector3> sceneNode)
      {
         var geometryNode = sceneNode as IGeometryNode<Vector3>;
         
         // Nodes that are not geometry nodes are rejected before the illuminated mesh lookup.
         if (geometryNode == null)
         {
            return false;
         }
         
         return LorsaRa.Lighting.Scene.Nodes.Helper.IlluminatedMesh(geometryNode)!=null;
      }

      #endregion
      #region Methods: Protected - ViewerTemplate<IMeshNodeView<Vector3>, ISceneNode<Vector3>>

      protected override ISceneNodeView<Vector3> DoCreateView(  ISceneNode<Vector3> node,
                                                                ISceneViewer<Vector3> sceneViewer)
      {
         // The cast to IGeometryNode relies on IsCompatible having accepted only geometry nodes.
         return new IlluminatedNodeView(node as IGeometryNode<Vector3>, this,sceneViewer);
      }
      #endregion
      #endregion
   }
}
