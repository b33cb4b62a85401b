// InstancedModel effect for GeometricPrimitive, GLSL 1.10. tools/make_effect.py turns this file
// into a MonoGame effect: each vertex shader is the file compiled with VERTEX and its technique's
// define, the one pixel shader with FRAGMENT. Every "//! param" becomes a #define that reads the
// stage's uniform array, so the code below uses the plain names. "light" is a struct parameter;
// Renderer.InstancedModelEffect copies its members into the light* parameters before each pass.
// Colour (rgb) and material (w) arrive in the fourth column of World or of the instance matrix.
//! param World matrix
//! param View matrix
//! param Projection matrix
//! param cameraPosition float3
//! struct light position:float4 color:float4=0.502,0.502,0.502,1 falloff:float range:float=3000
//! param Texture texture
//! param NormMapTexture texture
//! param CheckeredTexture texture
//! param RenderStyle float
//! param SpecularPow float=15
//! param SpecularIntensity float=1
//! param DiffuseLight float=0.6
//! param AmbientLight float3=0.502,0.502,0.502
//! param lightPosition float4
//! param lightColor float4
//! param lightFalloff float
//! param lightRange float
//! technique NoInstancing NO_INSTANCING
//! technique NoInstancingModels MODELS
//! technique HardwareInstancing INSTANCING

varying vec3 vWorldPos;
varying vec3 vNormal;
varying vec3 vColor;
varying vec2 vTexCoord;

#ifdef VERTEX
attribute vec4 inPosition; // Position 0
attribute vec4 inNormal; // Normal 0
attribute vec4 inTexCoord; // TextureCoordinate 0
#ifdef MODELS
attribute vec4 inColor; // Color 0
#endif
#ifdef INSTANCING
attribute vec4 inRow0; // BlendWeight 0
attribute vec4 inRow1; // BlendWeight 1
attribute vec4 inRow2; // BlendWeight 2
attribute vec4 inRow3; // BlendWeight 3
#endif
uniform vec4 posFixup;

void main()
{
    // mat4(register 0..3) holds the XNA columns, so "v * m" is XNA's Vector.Transform.
    mat4 world = World;
    vec4 extra = world[3];
    world[3] = vec4(0.0, 0.0, 0.0, 1.0);
    vec4 pos = vec4(inPosition.xyz, 1.0);
    vec3 normal = inNormal.xyz;
#ifdef INSTANCING
    // The instance matrix arrives row by row; its fourth column carries colour and material.
    extra = vec4(inRow0.w, inRow1.w, inRow2.w, inRow3.w);
    pos = vec4(inRow0.xyz * pos.x + inRow1.xyz * pos.y + inRow2.xyz * pos.z + inRow3.xyz, 1.0);
    normal = inRow0.xyz * normal.x + inRow1.xyz * normal.y + inRow2.xyz * normal.z;
#endif
    vColor = extra.rgb;
#ifdef MODELS
    vColor *= inColor.rgb;
#endif
    pos = pos * world;
    vWorldPos = pos.xyz;
    vNormal = (vec4(normal, 0.0) * world).xyz;
    vTexCoord = inTexCoord.xy;
    gl_Position = pos * View * Projection;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#endif

#ifdef FRAGMENT
uniform sampler2D TextureSampler; // Texture

void main()
{
    vec3 normal = normalize(vNormal);
    vec3 toLight = lightPosition.xyz - vWorldPos;
    float dist = length(toLight);
    vec3 l = toLight / max(dist, 0.0001);
    vec3 halfway = normalize(l + normalize(cameraPosition - vWorldPos));
    float atten = 1.0 - clamp(lightFalloff * dist / max(lightRange, 0.0001), 0.0, 1.0);
    float diffuse = max(dot(normal, l), 0.0) * DiffuseLight * atten;
    float specular = pow(max(dot(normal, halfway), 0.0), max(SpecularPow, 1.0)) * SpecularIntensity * atten;
    vec4 tex = texture2D(TextureSampler, vTexCoord);
    vec3 lit = vColor * tex.rgb * (AmbientLight + lightColor.rgb * diffuse) + lightColor.rgb * specular;
    gl_FragColor = vec4(lit, tex.a);
}
#endif
