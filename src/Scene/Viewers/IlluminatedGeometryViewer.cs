/*
 * Builds Direct3D 9 vertex and index buffers for IlluminatedNodeView scene nodes, where each
 * vertex holds a position plus an "Illumination" Vector3. Create and Update follow the same path:
 * they triangulate the material's surface mesh parameters, add an empty "Illumination" point
 * channel, pass the triangle mesh to the node's IlluminatedMesh.Mesh, and then go through DoUpdate
 * to UpdateMesh. UpdateMesh sizes the buffers from the point and triangle counts, attaches them to
 * the mesh's VerticesStorage, and writes points before indices. When filling fails, Create
 * disposes the new mesh and returns null, while Update returns false.
 */
namespace LorsaRa.Lighting.Sharpdx.Scene.Viewers
{
   using System.Linq;

   using LorsaRa.Modelling.Sharpdx;
   using LorsaRa.Modelling.Sharpdx.Scene;
   using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
   using LorsaRa.Modelling.Scene.Materials;
   using LorsaRa.Modelling.Scene.Viewers;
   using LorsaRa.Modelling.Scene.Views;
   using LorsaRa.Modelling.Sharpdx.Views;
   using LorsaRa.Lighting.Sharpdx.Scene.Views;
   using LorsaRa.Math.LinearAlgebra;
   using LorsaRa.Math.LinearAlgebra.Geometry;
   using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
   using LorsaRa.Math.LinearAlgebra.Geometry.D3;
   using D3D = SharpDX.Direct3D9;
   
   
   /// <summary>
   /// IlluminatedGeometryViewer
   /// </summary>
   public class IlluminatedGeometryViewer : FilledGeometryViewer<Vector3>
   {
      /// <summary>
      /// The vertex layout pairs the shared position element with a point-bound "Illumination"
      /// element, converted from Vector3 to SharpDX Vector3 through Helper.GetBytes. It uses the
      /// same name as the channel added to the triangle mesh in Create and Update.
      /// </summary>
      public IlluminatedGeometryViewer()
         : base(new VertexDeclaration(LorsaRa.Modelling.Sharpdx.Helper.PositionsElement, new VertexElement<Vector3, SharpDX.Vector3>("Illumination", ElementUsage.Unknown, ChannelBind.Point, LorsaRa.Modelling.Sharpdx.Helper.GetBytes)))
      { }

      /// <summary>
      /// Only IlluminatedNodeView instances are accepted, which is the type Create and Update cast
      /// the view to.
      /// </summary>
      public override bool IsCompatible(  ISceneNodeView<Vector3> sceneNodeView)
      {
         return sceneNodeView is IlluminatedNodeView;
      }

      public override Mesh<Vector3> Create(  ISceneNodeView<Vector3> view)
      {
         var node = view as IlluminatedNodeView;
         var material = node.Material;
         var originalMeshParameters = material.MeshParameters();

         // No mesh is produced when the view is not an IlluminatedNodeView, when it has no
         // illuminated mesh, or when the material's parameters are not surface parameters.
         if (node == null || node.IlluminatedMesh == null || !(originalMeshParameters is ISurfaceMeshParameters<Vector3>)) {
            return null;
         }

         // meshParameters -> triangleMesh
         var triangleMesh = Math.LinearAlgebra.Geometry.D3.Helper.CreateTriangleMesh(originalMeshParameters as ISurfaceMeshParameters<Vector3>);
         // The "Illumination" channel starts empty and is added before the triangle mesh and the
         // same surface parameters are passed to node.IlluminatedMesh.Mesh.
         triangleMesh.PointsChannels.Add(new LorsaRa.Common.Collections.Channel<string, Vector3>("Illumination", new System.Collections.Generic.List<Vector3>()));
         node.IlluminatedMesh.Mesh(
            triangleMesh, originalMeshParameters as ISurfaceMeshParameters<Vector3>);

         var mesh =
            new Mesh<Vector3>(material, view, this, view.SceneViewer, base.VertexDeclaration);

         // If UpdateMesh cannot fill buffers, for example for a mesh with zero points, the new GPU
         // mesh is disposed before null is returned.
         if(DoUpdate(triangleMesh, mesh)) {
            return mesh;
         }

         mesh.Dispose();
         return null;
         
      }

      /// <summary>
      /// Repeats the pipeline from Create on an existing mesh, reporting failure as false instead
      /// of disposing anything.
      /// </summary>
      public override bool Update(  Mesh<Vector3> mesh,  ISceneNodeView<Vector3> nodeView)
      {
         var node = nodeView as IlluminatedNodeView;

         var material = node.Material;
         var meshParameters = material.MeshParameters();

         if (node == null || node.IlluminatedMesh == null || !(meshParameters is ISurfaceMeshParameters<Vector3>)) {
            return false;
         }

         // meshParameters -> triangleMesh
         var triangleMesh = Math.LinearAlgebra.Geometry.D3.Helper.CreateTriangleMesh(meshParameters as ISurfaceMeshParameters<Vector3>);
         triangleMesh.PointsChannels.Add(new LorsaRa.Common.Collections.Channel<string, Vector3>("Illumination", new System.Collections.Generic.List<Vector3>()));
         node.IlluminatedMesh.Mesh(
            triangleMesh, meshParameters as ISurfaceMeshParameters<Vector3>);

         return DoUpdate(triangleMesh, mesh);
      }

      /// <summary>
      /// The mesh is cast to TriangleMesh, which is the type that both CreateTriangleMesh and
      /// DoCreate yield.
      /// </summary>
      protected override bool DoUpdate(  IMesh<Vector3> mesh,  Mesh<Vector3> astraMesh)
      {
         return UpdateMesh(mesh as TriangleMesh, astraMesh);
      }

      /// <summary>
      /// Triangulates the geometry with the surface parameters and calls ApplyTransformation on the
      /// result before returning it.
      /// </summary>
      protected override IMesh<Vector3> DoCreate(IGeometry<Vector3> geometry, IMeshParameters<Vector3> meshParameters)
      {
         var m = geometry as IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>;
         var triangleMesh = m.ToTriangles(meshParameters as ISurfaceMeshParameters<Vector3>);
         triangleMesh.ApplyTransformation();
         return triangleMesh;
      }

      private bool UpdateMesh(  TriangleMesh triangleMesh,  Mesh<Vector3> mesh)
      {
         mesh.ClearBuffers();
         var count = triangleMesh.Points.Count;

         // With zero points, no buffers are created and false is returned, which makes Create
         // dispose its mesh and return null.
         if(count == 0) {
            return false;
         }

         // Each entry of ChildrenIndexes is a triangle of three indices, so 4 triangles give 12
         // indices.
         var indicesCount = 3 * triangleMesh.ChildrenIndexes.Count;
         var declaration = mesh.VertexDeclaration.ToSharpDXVertexDeclaration(
            mesh.SceneViewer.SharpDXControl.Device);

         mesh.ClearBuffers();
         var vertexBuffer = mesh.SceneViewer.SharpDXControl.CreateVertexBuffer(
            count, mesh.VertexDeclaration.Stride);

         var indexBuffer = mesh.SceneViewer.SharpDXControl.CreateIndexBuffer(indicesCount);

         // The primitive count passed here is the triangle count, matching the TriangleList
         // topology.
         mesh.VerticesStorage = new VerticesStorage(vertexBuffer, indexBuffer,
            mesh.VertexDeclaration.Stride, count, triangleMesh.ChildrenIndexes.Count, D3D.PrimitiveType.TriangleList, declaration);

         // Points are written before indices. If writing points fails, false is returned with the
         // new buffers already attached to the mesh.
         if(!UpdatePoints(triangleMesh, mesh)) {
            return false;
         }

         triangleMesh.Indices.FillIndices(indicesCount, mesh.VerticesStorage.IndexBuffer);
         return true;
      }
   }
}
