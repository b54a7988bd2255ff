// Kind of the main texture a mesh bake works on.
public enum TextureType
{
	Diffuse,
	Normal,
	Specular,
	Emission
}
