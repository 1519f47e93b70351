// Blank placeholder: the model effect's parameters and techniques, without shader code.
float4x4 Model;
float4x4 View;
float4x4 Projection;
float4x4 ViewProjection;
float4 CameraPosition;
float4 LightPositions[4];
float4 LightColors[4];
float g_time;
float4x4 Bones[59];
technique Default { pass P0 { } }
technique Skinned { pass P0 { } }
technique spherical { pass P0 { } }
technique spherical2 { pass P0 { } }
technique spherical3 { pass P0 { } }
technique spherical4 { pass P0 { } }
technique ssao { pass P0 { } }
technique ssaoDynamic { pass P0 { } }
technique ssaoDynamic2 { pass P0 { } }
technique ssaoDynamic3 { pass P0 { } }
