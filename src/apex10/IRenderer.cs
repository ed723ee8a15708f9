/*
 * Declares what a face renderer offers: a readiness check, clears for the span buffer and the
 * image blender, and a call that draws the blender's contents. It also has one draw method per
 * style, each taking a Face. Most styles come in a pair, one for a true-colour ImagePixelBuffer
 * and one for a PalettedImage. The bumped styles also take a NormalMapImage, and the two
 * solid-face methods take no image.
 */
using GarvoVan.apex8;

namespace GarvoVan.apex10
{
    public interface IRenderer
    {
        bool IsReady();

        void ClearSpanBuffer();

        void ClearImageBlender();

        void RenderImageBlenderToBuffer();

        void RenderPalettedFlat(Face face, PalettedImage image);

        void RenderBufferFlat(Face face, ImagePixelBuffer image);

        void RenderBufferBlended(Face face, ImagePixelBuffer image);

        void RenderPalettedBlended(Face face, PalettedImage image);

        void RenderBufferMapped(Face face, ImagePixelBuffer image, ImagePixelBuffer map);

        void RenderPalettedMapped(Face face, PalettedImage image, PalettedImage map);

        void RenderBufferBumped(Face face, ImagePixelBuffer image, NormalMapImage normalMap);

        void RenderPalettedBumped(Face face, PalettedImage image, NormalMapImage normalMap);

        void RenderBufferBumpedBlended(Face face, ImagePixelBuffer image, ImagePixelBuffer map, NormalMapImage normalMap);

        void RenderPalettedBumpedBlended(Face face, PalettedImage image, PalettedImage map, NormalMapImage normalMap);

        void RenderBufferPerspective(Face face, ImagePixelBuffer image);

        void RenderPalettedLit(Face face, PalettedImage image);

        void RenderBufferLit(Face face, ImagePixelBuffer image);

        void RenderSolidFace(Face face);

        void RenderSolidFaceBlended(Face face);

        void RenderBufferAlpha(Face face, ImagePixelBuffer image);

        void RenderPalettedAlpha(Face face, PalettedImage image);

        void RenderBufferGlow(Face face, ImagePixelBuffer image);

        void RenderPalettedGlow(Face face, PalettedImage image);
    }
}
