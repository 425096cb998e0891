/*
 * Turns illuminated surface geometry into Direct3D 9 vertex and index buffers and sets per-mesh
 * shader parameters for drawing it. GetGeometryAndMaterial pulls the mesh and material from a
 * geometry-property view. GetGeometryData meshes it through ToTriangleMesh and packs positions
 * plus per-vertex illumination into pooled byte arrays. UpdateParametersBlock sets the world
 * transform and a tint colour before drawing. The vertex element and the surface mesh settings are
 * static and shared by every instance.
 */
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using System;
using LorsaRa.Lighting.Materials;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx;
using LorsaRa.Modelling.Sharpdx.Direct3D9;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using Helper = LorsaRa.Modelling.Sharpdx.Helper;

namespace LorsaRa.Lighting.Sharpdx.Direct3D9.Viewers
{
    public class IlluminatedMeshViewer : ValueMeshViewer<Vector3>
    {
        /// <summary>
        /// Shared meshing settings used by ToTriangleMesh for every mesh, whatever mesh parameters
        /// the material supplies.
        /// </summary>
        private static SurfaceMeshParameters<Vector3> _meshParameters;
        private static IVertexElement _illuminationValuesElement;

        /// <summary>
        /// Runs before any instance constructor, which matters because the constructor hands
        /// _illuminationValuesElement to the base class.
        /// </summary>
        static IlluminatedMeshViewer()
        {
            // Declares the per-vertex illumination as a colour-usage element whose Vector3 value
            // is written into the vertex buffer as floats.
            _illuminationValuesElement =
                new VertexElement<Vector3, RawVector3>(
                    "CompoundIllumination",
                    ElementUsage.Color,
                    ChannelBind.Vertex,
                    (v, buffer) => { Helper.GetBytesAsFloats(v, buffer, 0); }
                );

            var mesher = SimpleMesher.FixedCount(50, 0.1);

            // Curves and surfaces share one mesher, and both domains carry only the position
            // channel.
            _meshParameters = new SurfaceMeshParameters<Vector3>(
                curveMesher: mesher,
                surfaceMesher: mesher,
                curveDomain: new ChannelSetDeclaration<Vector3>(CommonChannelsD3.Position),
                surfaceDomain: new ChannelSetDeclaration<Vector3>(CommonChannelsD3.Position),
                pointSize: 100
                );
        }

        public bool ShowLuminanceValues { get; set; }

        /// <summary>
        /// The vertex layout is position followed by illumination, and illumination values pass
        /// through unchanged via the identity mapping.
        /// </summary>
        public IlluminatedMeshViewer(
            string effectPath,
            int sortOrder,
            DisplayType displayType,
            bool logDisplay,
            bool useWithTransparency)
            : base(
                effectPath,
                sortOrder,
                "CompoundIllumination",
                v => v,
                displayType,
                logDisplay,
                useWithTransparency,
                new Modelling.Scene.Viewers.VertexDeclaration(Helper.PositionsElement, _illuminationValuesElement)
                )
        {
        }

        public override void UpdateParametersBlock(Mesh<Vector3> mesh, Effect effect)
        {
            effect.SetValue(Modelling.Sharpdx.Direct3D9.Helper.WorldHandle, GetTransformation(mesh));

            // Three cases choose the tint: an illumination material when luminance is shown, any
            // other material when luminance is shown, and plain white when it is not.
            if (ShowLuminanceValues)
            {
                var illuminatedMaterial = mesh.Material as IIlluminationMaterial;
                if (illuminatedMaterial != null)
                {
                    var color = illuminatedMaterial.ReflectanceSpectrum.ToSharpDXColor();
                    // Each channel is divided by 3.1415, so a reflectance of 0.5 becomes about
                    // 0.159; alpha is then replaced by the material opacity.
                    color.R /= 3.1415f;
                    color.G /= 3.1415f;
                    color.B /= 3.1415f;
                    color.A = Convert.ToSingle(illuminatedMaterial.Opacity);
                    effect.SetValue(Modelling.Sharpdx.Direct3D9.Helper.ColorHandle, color);
                }
                else
                {
                    // Black tint, whose alpha takes the brush opacity only when the material has a
                    // brush.
                    var color = Vector3.Zero.ToSharpDXColor();
                    var brush = mesh.Material?.Brush();

                    if (brush != null)
                    {
                        color.A = (float)brush.Opacity;
                    }

                    effect.SetValue(Modelling.Sharpdx.Direct3D9.Helper.ColorHandle, color);
                }
            }
            else
            {
                var color = Vector3.One.ToSharpDXColor();
                var brush = mesh.Material?.Brush();

                if (brush != null)
                {
                    color.A = (float)brush.Opacity;
                }

                effect.SetValue(Modelling.Sharpdx.Direct3D9.Helper.ColorHandle, color);
            }
        }

        public override bool IsCompatible(ISceneNodeView<Vector3> sceneNodeView)
        {
            if (sceneNodeView is not GeometryPropertyNodeView<Vector3> geometry)
            {
                return false;
            }

            var brush = geometry.Material?.Brush();
            
            // Views without a brush are rejected; otherwise the brush's transparency must match
            // UseWithTransparency, so opacity 0.5 is accepted only when UseWithTransparency is
            // true and opacity 1 only when it is false.
            return brush is not null && (brush.Opacity != 1) == UseWithTransparency;
        }

        protected override void GetGeometryAndMaterial(
            ISceneNodeView<Vector3> view,
            out IGeometry geometry,
            out IMaterial<Vector3> material,
            out IMeshParameters<Vector3> meshParameters)
        {
            var geometryPropertyView = view as GeometryPropertyNodeView<Vector3>;

            var illuminatedMesh = geometryPropertyView?.GeometryMesh;

            if (illuminatedMesh != null)
            {
                material = geometryPropertyView.Material;
                meshParameters = material.MeshParameters();

                geometry = illuminatedMesh;
            }
            else
            {
                // A view that is not a geometry-property view, or that has no mesh, yields
                // all-null outputs.
                geometry = null;
                material = null;
                meshParameters = null;
            }
        }

        protected override void GetGeometryData(
            IGeometry geometry,
            IMaterial<Vector3> material,
            IMeshParameters<Vector3> meshParameters,
            ISceneViewer<Vector3> sceneViewer,
            out byte[] vertices,
            out int usedVerticesLength,
            out byte[] indices,
            out int usedIndicesLength,
            out int singleIndexSize,
            out PrimitiveType primitiveType
            )
        {
            var triangleMesh = ToTriangleMesh(meshParameters, geometry as IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>);

            // Byte count of the vertex data, for example 100 points at a 24-byte stride give 2400
            // bytes.
            usedVerticesLength = triangleMesh.Points.Count * VertexDeclaration.Stride;
            // ArrayPool may hand back a larger array, so only the first usedVerticesLength bytes
            // hold vertex data.
            vertices = System.Buffers.ArrayPool<byte>.Shared.Rent(usedVerticesLength);
            Helper.UpdatePointsMethod(triangleMesh, VertexDeclaration, vertices);
            Helper.FillIndices(
                triangleMesh.ChildrenIndexes,
                out indices,
                out usedIndicesLength,
                out singleIndexSize);
            primitiveType = PrimitiveType.TriangleList;
        }

        private TriangleMesh ToTriangleMesh(IMeshParameters<Vector3> meshParameters, IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> illuminatedMesh)
        {
            // The meshParameters argument only builds the empty mesh; the meshing itself uses the
            // static settings.
            var triangleMesh = (meshParameters as ISurfaceMeshParameters<Vector3>).CreateTriangleMesh(0, 0);

            // Drops every point channel except positions, so only positions and the illumination
            // values get filled.
            triangleMesh.PointsChannels.Remove(channel => channel.Id != "Positions");

            var illuminatedPointsList = new System.Collections.Generic.List<Vector3>();
            var illuminationChannel = new Common.Collections.Channel<string, Vector3>(ChannelName, illuminatedPointsList); 
            var dummyChannel = new Common.Collections.Channel<string, Vector3>(ChannelName, illuminatedPointsList); 

            triangleMesh.PointsChannels.Add(illuminationChannel);

            illuminatedMesh.Mesh(triangleMesh, _meshParameters);
            
            // After meshing, the channel object used during meshing is swapped for a second one
            // over the same list and name, so the filled values remain on the returned mesh.
            triangleMesh.PointsChannels.Remove(illuminationChannel);

            triangleMesh.PointsChannels.Add(dummyChannel);

            return triangleMesh;
        }
    }
}
