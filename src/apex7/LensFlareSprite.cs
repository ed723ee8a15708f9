/*
 * A face that stands for a screen-space rectangle rather than a triangle. ParticleNode fills its
 * corner and depth fields each frame, and the sprite reports that stored depth and counts as
 * facing any point. Render passes the top-left corner, the absolute width and height, and the
 * images to the scene graph's lens flare renderer.
 */
using GarvoVan.apex4;
using GarvoVan.apex8;
using GarvoVan.apex10;
using System;

namespace GarvoVan.apex7
{
    public class LensFlareSprite : Face
    {
        public int _depth;
        
        public int _screenX0;
        
        public int _screenY0;
        
        public int _screenX1;
        
        public int _screenY1;
        
        public ImagePixelBuffer[] _images;

        public override int GetFurthestDepth()
        {
            return _depth;
        }
        
        public override bool IsFacingPoint(Vector3 v)
        {
            return true;
        }
        
        public override void CalculateFaceNormal()
        {
        }
        
        public override void Render()
        {
            SceneGraph._lensFlareRenderer.AddLensFlares(_screenX0, _screenY0, Math.Abs(_screenX1 - _screenX0), Math.Abs(_screenY1 - _screenY0), _images);
        }
    }
}
