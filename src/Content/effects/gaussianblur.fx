// Blank placeholder: the Gaussian blur effect's parameters and techniques, without shader code.
float SampleWeights[15];
float2 SampleOffsets[15];
technique GaussianBlur { pass P0 { } }
