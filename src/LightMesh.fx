// Draws an illuminated value mesh: the illumination value is mapped between g_MinValue and g_MaxValue and tinted by g_Color.
float4x4 g_World;
float4x4 g_ViewProjection;
float4 g_Color;
float3 g_MinValue;
float3 g_MaxValue;

struct VertexInput
{
    float3 Position : POSITION;
    float3 Illumination : TEXCOORD0;
};

struct VertexOutput
{
    float4 Position : POSITION;
    float4 Color : COLOR0;
};

VertexOutput MainVS(VertexInput input)
{
    VertexOutput output;
    output.Position = mul(mul(float4(input.Position, 1), g_World), g_ViewProjection);
    float3 value = saturate((input.Illumination - g_MinValue) / max(g_MaxValue - g_MinValue, 1e-6));
    output.Color = float4(value * g_Color.rgb, g_Color.a);
    return output;
}

float4 MainPS(VertexOutput input) : COLOR0
{
    return input.Color;
}

technique LightMesh
{
    pass P0
    {
        VertexShader = compile vs_2_0 MainVS();
        PixelShader = compile ps_2_0 MainPS();
    }
}
