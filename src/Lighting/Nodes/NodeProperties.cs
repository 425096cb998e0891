// The dynamic properties under which a scene node carries its lighting data.
using LorsaRa.Common.Collections;

namespace LorsaRa.Lighting.Nodes
{
    public static class NodeProperties
    {
        public static readonly DynamicProperty IlluminatedMesh = new DynamicProperty("IlluminatedMesh");
    }
}
