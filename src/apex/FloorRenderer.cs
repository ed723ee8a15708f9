/*
 * Renders a textured, fogged floor made of two horizontal planes into a packed-RGB pixel array,
 * one scanline at a time. RenderFloor moves a look-at camera on sine paths driven by _timer. For
 * each row it casts a ray through the row's left and right screen edges, and FindRayPlaneUV1 and
 * FindRayPlaneUV2 intersect that ray with the planes and leave 16.16 fixed-point texture
 * coordinates in _uv1 and _uv2. The row is then filled by stepping those coordinates linearly
 * between the edges and sampling 256x256 wrapping textures. The shared _ray and hit fields carry
 * results between calls, so for each edge the ray must be set before the plane test and UV step
 * run.
 */
using System;

namespace GarvoVan.apex
{
    public class FloorRenderer
    {
        private static int TextureWidth = 256;
        private static int TextureHeight = 256;
        private static double TextureScaleU = 42.666666666666664;
        private static double TextureScaleV = 42.666666666666664;
        private static double NearDistance = 100.0;
        private static double FarDistance = 1000.0;
        private static double PlaneOffset1 = -1.0;
        private static double PlaneOffset2 = -4.0;

        private int _width;
        private int _height;
        private int[] _texture1;
        private int[] _texture2;
        private int _scroll1X;
        private int _scroll1Y;
        private int _scroll2X;
        private int _scroll2Y;
        private Ray _ray;
        private Ray _secondaryRay;
        private double _hitA1X;
        private double _hitA1Y;
        private double _hitA1Z;
        private double _hitA2X;
        private double _hitA2Y;
        private double _hitA2Z;
        private double _hitB1X;
        private double _hitB1Y;
        private double _hitB1Z;
        private double _hitB2X;
        private double _hitB2Y;
        private double _hitB2Z;
        private int[] _uv1;
        private int[] _uv2;
        private LookAtCamera _camera;
        private Matrix44d _matrix;
        private float _timer;

        /// <summary>
        /// Texture arrays are kept by reference and indexed as 256 rows of 256 packed pixels, so
        /// each needs at least 65536 entries.
        /// </summary>
        public FloorRenderer(int[] texture1, int[] texture2, int width, int height)
        {
            _uv1 = new int[2];
            _uv2 = new int[2];
            _camera = new LookAtCamera();
            _matrix = new Matrix44d();
            _width = width;
            _height = height;
            _texture1 = texture1;
            _texture2 = texture2;
            _ray = new Ray();
        }

        /// <summary>
        /// Draws _height rows of _width pixels into outputBuffer from index 0, then advances both
        /// scroll offsets and _timer by the frame delta. Rows with no plane-1 hit, or with heavy
        /// fog, become solid -1; other rows either blend over what outputBuffer already holds or
        /// overwrite it.
        /// </summary>
        public void RenderFloor(int[] outputBuffer)
        {
            _camera._targetX = Math.Cos(6.282 * _timer / 190.0);
            _camera._targetY = Math.Sin(6.282 * _timer / 180.0) * 0.8 - 1.0;
            _camera._targetZ = Math.Sin(6.282 * _timer / 220.0);
            _camera._eyeX = Math.Cos(6.282 * _timer / 190.0) * 1000.0;
            _camera._eyeY = Math.Sin(6.282 * _timer / 220.0) * 1000.0 * 0.5 + 1000.0;
            _camera._eyeZ = Math.Sin(6.282 * _timer / 210.0) * 1000.0 * 1.4;
            // Rays are cast from the camera target point, and each row's screen directions are
            // rotated by the upper 3x3 of this matrix.
            _camera.BuildViewMatrix(_matrix);
            _ray._eye._x = _camera._targetX;
            _ray._eye._y = _camera._targetY;
            _ray._eye._z = _camera._targetZ;
            for (int row = 0; row < _height; row++)
            {
                // These are reset per row because a plane miss leaves them untouched. A missed
                // left edge then samples from 0, and a missed right edge reuses the left edge's
                // coordinates, giving zero steps.
                _uv1[0] = 0;
                _uv1[1] = 0;
                _uv2[0] = 0;
                _uv2[1] = 0;
                double startDistance = 0.0;
                double distance2 = 0.0;
                double viewY = (row - _height / 2.0) * 64.0;
                // 0.8726646259971648 radians is 50 degrees, so half the screen width subtends that
                // angle. All three view components are scaled by the same 64, which leaves the
                // direction unchanged.
                double viewZ = _width / 2.0 / Math.Tan(0.8726646259971648) * 64.0;
                double viewX = (-_width / 2.0) * 64.0;
                _ray._target._x = _matrix._m[0, 0] * viewX + _matrix._m[0, 1] * viewY + _matrix._m[0, 2] * viewZ;
                _ray._target._y = _matrix._m[1, 0] * viewX + _matrix._m[1, 1] * viewY + _matrix._m[1, 2] * viewZ;
                _ray._target._z = _matrix._m[2, 0] * viewX + _matrix._m[2, 1] * viewY + _matrix._m[2, 2] * viewZ;
                _ray.CalculateVector();
                // Each Find call returns the squared distance to its plane, or 0 on a miss.
                // distance1 ends as the sum over both edges for plane 1, and only it drives the
                // fog.
                double distance1Left = startDistance + FindRayPlaneUV1(_uv1);
                distance2 += FindRayPlaneUV2(_uv2);
                int u1Start = _uv1[0];
                int v1Start = _uv1[1];
                int u2Start = _uv2[0];
                int v2Start = _uv2[1];
                viewX = _width / 2.0 * 64.0;
                _ray._target._x = _matrix._m[0, 0] * viewX + _matrix._m[0, 1] * viewY + _matrix._m[0, 2] * viewZ;
                _ray._target._y = _matrix._m[1, 0] * viewX + _matrix._m[1, 1] * viewY + _matrix._m[1, 2] * viewZ;
                _ray._target._z = _matrix._m[2, 0] * viewX + _matrix._m[2, 1] * viewY + _matrix._m[2, 2] * viewZ;
                _ray.CalculateVector();
                double distance1 = distance1Left + FindRayPlaneUV1(_uv1);
                distance2 += FindRayPlaneUV2(_uv2);
                int u1End = _uv1[0];
                int v1End = _uv1[1];
                int u2End = _uv2[0];
                int v2End = _uv2[1];
                int u1 = u1Start;
                int v1 = v1Start;
                // The integer step per pixel truncates toward zero. With u1Start 0 and u1End 400
                // << 16 on a 400-wide screen, du1 is 65536, one texel per pixel.
                int du1 = (u1End - u1Start) / _width;
                int dv1 = (v1End - v1Start) / _width;
                int u2 = u2Start;
                int v2 = v2Start;
                int du2 = (u2End - u2Start) / _width;
                int dv2 = (v2End - v2Start) / _width;
                double shade = Math.Sqrt(Math.Abs(distance1)) * 5.0;
                distance2 = Math.Sqrt(Math.Abs(distance2)) * 5.0;
                // Example: shade 13.4 gives fog 13. Shade exactly 0 means both edges missed plane
                // 1, and fog 256 or more saturates to the -1 fill.
                int fog = (int)shade;
                int offset = row * _width;
                if (shade == 0.0 || fog >= 256)
                {
                    int[] output = outputBuffer;
                    for (int i = 0; i < _width; i++)
                    {
                        // -1 sets every bit, which is 255 in each colour byte.
                        output[offset++] = -1;
                    }
                }
                else if (fog != 0)
                {
                    // Copies fog into the red, green and blue bytes and clears each byte's lowest
                    // bit, so fog 13 becomes 0x0C0C0C. With those bits clear in both operands,
                    // bits 8, 16 and 24 of a sum can hold only carries.
                    fog = ((fog << 16) + (fog << 8) + fog) & 16711422;
                    int[] texture1 = _texture1;
                    int[] texture2 = _texture2;
                    int[] output = outputBuffer;
                    for (int i = 0; i < _width; i++)
                    {
                        // The texel index comes from 16.16 coordinates: (u >> 16) & 255 is the
                        // column and (v >> 8) & 65280 is the row times 256, so both wrap at 256.
                        // For example, u 0x53000 and v 0xA8000 give column 5, row 10, index 2565.
                        int color = ((texture1[((v1 >> 8) & 65280) + ((u1 >> 16) & 255)] & 16711422) + fog);
                        int carry = color & 16843008;
                        // Saturating add: carry holds the bit that overflowed out of each byte,
                        // and carry - (carry >> 8) spreads each such bit into 0xFF across the byte
                        // below, so the OR clamps that channel at 255.
                        color = carry - (carry >> 8) | color;
                        color = ((texture2[((v2 >> 8) & 65280) + ((u2 >> 16) & 255)] & 16711422) + (color & 16711422));
                        carry = color & 16843008;
                        color = carry - (carry >> 8) | color;
                        carry = output[offset];
                        // Both colours are halved per channel before adding (8355711 keeps seven
                        // bits per byte), giving a 50/50 blend with the existing pixel that cannot
                        // overflow a byte.
                        output[offset++] = ((color >> 1) & 8355711) + ((carry >> 1) & 8355711);
                        u1 += du1;
                        v1 += dv1;
                        u2 += du2;
                        v2 += dv2;
                    }
                }
                else
                {
                    // Fog 0 here means 0 < shade < 1. In that case both coordinate sets read from
                    // _texture1, and the result is written with no fog and no blending.
                    int[] texture = _texture1;
                    int[] output = outputBuffer;
                    for (int i = 0; i < _width; i++)
                    {
                        int color = ((texture[((v1 >> 8) & 65280) + ((u1 >> 16) & 255)] & 16711422) + (texture[((v2 >> 8) & 65280) + ((u2 >> 16) & 255)] & 16711422));
                        int carry = color & 16843008;
                        output[offset++] = carry - (carry >> 8) | color;
                        u1 += du1;
                        v1 += dv1;
                        u2 += du2;
                        v2 += dv2;
                    }
                }
            }
            // 65536 is one texel in 16.16, so at a delta of 1 both layers move one texel in u and
            // two in v.
            _scroll1X += (int)(65536.0f * Program.Delta(30.0f));
            _scroll1Y += (int)(131072.0f * Program.Delta(30.0f));
            _scroll2X += (int)(65536.0f * Program.Delta(30.0f));
            _scroll2Y += (int)(131072.0f * Program.Delta(30.0f));
            _timer += Program.Delta(30.0f);
        }

        public bool TestPlaneHitA(double planeDistance)
        {
            // The plane normal is (0, 1, 0), so only the y components count. A zero direction y
            // means the ray runs parallel to the plane.
            double denominator = ((((0.0 * _ray._direction._x) + _ray._direction._y) + (0.0 * _ray._direction._z)));
            if (denominator == 0.0) return false;
            // Solves origin.y + t * dir.y + planeDistance = 0, so the plane lies at y =
            // -planeDistance. A negative t puts the plane behind the ray, and the hit is rejected.
            double distance = -(((((((0.0 * _ray._origin._x) + _ray._origin._y) + (0.0 * _ray._origin._z)) + planeDistance)) / denominator));
            double distance2 = distance;
            if (distance < 0.0) return false;
            // Stores the hit as an offset from the ray origin, not an absolute point. Both copies
            // use the same t and so are equal.
            _hitA1X = distance * _ray._direction._x;
            _hitA1Y = distance * _ray._direction._y;
            _hitA1Z = distance * _ray._direction._z;
            _hitA2X = distance2 * _ray._direction._x;
            _hitA2Y = distance2 * _ray._direction._y;
            _hitA2Z = distance2 * _ray._direction._z;
            return true;
        }

        /// <summary>
        /// Because the two hit copies are equal, the else branch runs and the return value is the
        /// squared length of the hit offset. On a miss it returns 0 and leaves _uv1 as it was.
        /// </summary>
        public double FindRayPlaneUV1(int[] uv)
        {
            if (TestPlaneHitA(-1.0))
            {
                double lengthA = _hitA1X * _hitA1X + _hitA1Y * _hitA1Y + _hitA1Z * _hitA1Z;
                double lengthB = _hitA2X * _hitA2X + _hitA2Y * _hitA2Y + _hitA2Z * _hitA2Z;
                double hitX, hitZ;
                if (lengthA > lengthB)
                {
                    hitX = _hitA1X;
                    hitZ = _hitA1Z;
                }
                else
                {
                    hitX = _hitA2X;
                    hitZ = _hitA2Z;
                }

                // World x and z are scaled to texels, then to 16.16, and the scroll offset is
                // added so the texture slides.
                _uv1[0] = (int)(hitX * TextureScaleU * 65536.0) + _scroll1X;
                _uv1[1] = (int)(hitZ * TextureScaleV * 65536.0) + _scroll1Y;
                if (lengthA < lengthB) return lengthB;
                return lengthA;
            }
            return 0.0;
        }

        public bool TestPlaneHitB(double planeDistance)
        {
            double denominator = ((((0.0 * _ray._direction._x) + _ray._direction._y) + (0.0 * _ray._direction._z)));
            if (denominator == 0.0) return false;
            double distance = -(((((((0.0 * _ray._origin._x) + _ray._origin._y) + (0.0 * _ray._origin._z)) + planeDistance)) / denominator));
            double distance2 = distance;
            if (distance < 0.0) return false;
            _hitB1X = distance * _ray._direction._x;
            _hitB1Y = distance * _ray._direction._y;
            _hitB1Z = distance * _ray._direction._z;
            _hitB2X = distance2 * _ray._direction._x;
            _hitB2Y = distance2 * _ray._direction._y;
            _hitB2Z = distance2 * _ray._direction._z;
            return true;
        }

        /// <summary>
        /// Works like FindRayPlaneUV1, but for the plane y = 4, writing _uv2 with the second pair
        /// of scroll offsets.
        /// </summary>
        public double FindRayPlaneUV2(int[] uv)
        {
            if (TestPlaneHitB(-4.0))
            {
                double lengthA = _hitB1X * _hitB1X + _hitB1Y * _hitB1Y + _hitB1Z * _hitB1Z;
                double lengthB = _hitB2X * _hitB2X + _hitB2Y * _hitB2Y + _hitB2Z * _hitB2Z;
                double hitX, hitZ;
                if (lengthA > lengthB)
                {
                    hitX = _hitB1X;
                    hitZ = _hitB1Z;
                }
                else
                {
                    hitX = _hitB2X;
                    hitZ = _hitB2Z;
                }

                _uv2[0] = (int)(hitX * TextureScaleU * 65536.0) + _scroll2X;
                _uv2[1] = (int)(hitZ * TextureScaleV * 65536.0) + _scroll2Y;
                if (lengthA < lengthB) return lengthB;
                return lengthA;
            }
            return 0.0;
        }
    }
}
