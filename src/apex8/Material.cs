/*
 * Bundles the surface settings a face is drawn with: a face type, two textures, a normal map and a
 * gradient palette. TriMeshData creates one Material and assigns it to all its faces, so the
 * object is shared by reference and SetTexture1 changes the first texture for each face holding
 * it. The other fields stay fixed after construction.
 */
using GarvoVan.apex10;
namespace GarvoVan.apex8
{
    public class Material
    {
        private int _faceType;
        private ImagePixelBuffer _texture1;
        private ImagePixelBuffer _texture2;
        private NormalMapImage _normalMap;
        private GradientPalette _palette;

        public void SetTexture1(ImagePixelBuffer texture)
        {
            _texture1 = texture;
        }

        public Material(int faceType, ImagePixelBuffer texture1, ImagePixelBuffer texture2, NormalMapImage normalMap, GradientPalette palette)
        {
            _faceType = faceType;
            _texture1 = texture1;
            _texture2 = texture2;
            _normalMap = normalMap;
            _palette = palette;
        }

        public int GetFaceType()
        {
            return _faceType;
        }

        public ImagePixelBuffer GetTexture1()
        {
            return _texture1;
        }

        public ImagePixelBuffer GetTexture2()
        {
            return _texture2;
        }

        public NormalMapImage GetNormalMap()
        {
            return _normalMap;
        }

        public GradientPalette GetPalette()
        {
            return _palette;
        }
    }
}
