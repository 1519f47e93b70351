// Blank placeholder: the SSAO composite effect's parameters and techniques, without shader code.
texture SSAOTexture;
texture BloomTexture;
technique Composite { pass P0 { } }
