// Blank placeholder: the fog effect's parameters and techniques, without shader code.
texture DepthTexture;
float4 FogColor;
float FogDepth;
technique Fog { pass P0 { } }
