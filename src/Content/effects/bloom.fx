// Blank placeholder: the bloom effect's parameters and techniques, without shader code.
float BloomThreshold;
technique BloomExtract { pass P0 { } }
