using GarvoVan.apex12;

namespace GarvoVan.apex11
{
	/// <summary>
	/// Draws one textured triangle per call, given as an array of three vertices.
	/// </summary>
	public interface ITexturedRenderer
	{
		void Reset();

		void DrawTexturedTriangle(TextureImage texture, TexturedColoredVertex[] vertices);

		void DrawShadedTriangle(TextureImage texture, TexturedColoredVertex[] vertices);

		/// <summary>
		/// blendMode picks how the texels are combined with the pixels already there.
		/// </summary>
		void DrawBlendedTriangle(TextureImage texture, TexturedColoredVertex[] vertices, int blendMode);

		void DrawFlatTriangle(TextureImage texture, TexturedColoredVertex[] vertices);
	}
}
