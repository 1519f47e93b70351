// Blank placeholder: the SSAO effect's parameters and techniques, without shader code.
texture CameraTexture;
float g_sample_rad;
float g_jitter;
float g_intensity;
float g_scale;
technique SSAO { pass P0 { } }
