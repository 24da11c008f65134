// Shared by every brush: places the vertex through world and projection, passes the brush colour,
// and the texture coordinate through uvTransform (texture) and maskUvTransform (mask). The
// matrices map column vectors and arrive row by row (Matrix4.ToArray).
row_major float4x4 world;
row_major float4x4 projection;
row_major float4x4 uvTransform;
row_major float4x4 maskUvTransform;
float3 color;

struct VSOutput
{
    float4 position : POSITION;
    float4 color : COLOR0;
    float2 uv : TEXCOORD0;
    float2 maskUv : TEXCOORD1;
};

VSOutput VSMain(float3 position : POSITION, float2 uv : TEXCOORD0)
{
    VSOutput output;
    output.position = mul(projection, mul(world, float4(position, 1)));
    output.color = float4(color, 1);
    output.uv = mul(uvTransform, float4(uv, 0, 1)).xy;
    output.maskUv = mul(maskUvTransform, float4(uv, 0, 1)).xy;
    return output;
}
