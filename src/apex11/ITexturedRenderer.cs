using GarvoVan.apex12;

namespace GarvoVan.apex11
{
	/// <summary>
	/// Draws vertex lists with one texture per call.
	/// </summary>
	public interface ITexturedRenderer
	{
		void Reset();

		void DrawTexturedTriangles(TextureImage texture, TexturedColoredVertex[] vertices);

		void DrawTexturedQuads(TextureImage texture, TexturedColoredVertex[] vertices);

		/// <summary>
		/// Only the first count vertices are drawn.
		/// </summary>
		void DrawTexturedStrip(TextureImage texture, TexturedColoredVertex[] vertices, int count);

		void DrawTexturedFan(TextureImage texture, TexturedColoredVertex[] vertices);
	}
}
