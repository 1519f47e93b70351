// Blank placeholder: the radial blur effect's parameters and techniques, without shader code.
float BlurLength;
technique RadialBlur { pass P0 { } }
