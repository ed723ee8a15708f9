/*
 * Renders two scrolling textured horizontal planes into a pixel array. Each call moves a look-at
 * camera along time-based curves, casts one ray through each end of every output row, intersects
 * it with a water plane and a floor plane to get 16.16 fixed-point texture coordinates, and
 * interpolates those linearly across the row. Water and floor texels are added per channel with
 * saturation; textures are indexed as 256x256 arrays, and the output needs width*height entries.
 */
using System;

namespace GarvoVan.apex {

    public class WaterRenderer {
      private int _width;
      private int _height;
      private const double EYE_DISTANCE = 1000.0;
      private int[] _waterTexture;
      private int[] _floorTexture;
      private int _scroll1X;
      private int _scroll1Y;
      private int _scroll2X;
      private int _scroll2Y;
      private Ray _ray;
      private Ray _aray;
      private double _hitPos1X;
      private double _hitPos1Y;
      private double _hitPos1Z;
      private double _hitPos2X;
      private double _hitPos2Y;
      private double _hitPos2Z;
      private double _otherHitPos1X;
      private double _otherHitPos1Y;
      private double _otherHitPos1Z;
      private double _otherHitPos2X;
      private double _otherHitPos2Y;
      private double _otherHitPos2Z;
      /// <summary>
      /// Results of the UV methods for the current ray in 16.16 fixed point: water in _uv1, floor
      /// in _uv2.
      /// </summary>
      private int[] _uv1 =new int[2], _uv2 = new int[2];
      private int _textureWidth = 256;
      private int _textureHeight = 256;
      private double _rayScale = 256.0/6;
      private double _uvScale = 256.0/6;
      private double _fieldOfView = 60.0;
      private double _viewDistance = 1000.0;
      private double _waterPlaneOffset = -1.0;
      private double _floorPlaneOffset = -4.0;
      private LookAtCamera _camera ;
      private Matrix44d _matrix;
      /// <summary>
      /// Drives the camera curves; advanced by Program.Delta(30) at the end of each Render.
      /// </summary>
      private float _timer;

    public WaterRenderer ( int[] waterTexture, int[] floorTexture, int width, int height ) {
      _camera = new LookAtCamera();
      _matrix = new Matrix44d();
      _width = width;
      _height = height;
      _waterTexture = waterTexture;
      _floorTexture = floorTexture;
      _ray = new Ray();
    }

    public void Render ( int[] outputTexture ) {
        // Target and eye follow sinusoids with periods of 180 to 220 timer units, so the path does
        // not repeat quickly; eye height stays between 800 and 1200 before the Y flip.
        _camera._targetX = Math.Cos(2*3.141*_timer/190) ;
	_camera._targetY = Math.Sin(2*3.141*_timer/180)*0.8-1;
	_camera._targetZ = Math.Sin(2*3.141*_timer/220);
	_camera._eyeX = Math.Cos(2*3.141*_timer/190)*EYE_DISTANCE;
	_camera._eyeY = Math.Sin(2*3.141*_timer/220)*EYE_DISTANCE*0.2+EYE_DISTANCE;
	_camera._eyeZ = Math.Sin(2*3.141*_timer/210)*EYE_DISTANCE*1.4;
	_camera.BuildViewMatrix ( _matrix );
	// Rays start at the camera target, and only the 3x3 rotation part of the view matrix is
	// applied to the ray targets below.
	_ray._eye._x = _camera._targetX;
	_ray._eye._y = _camera._targetY;
	_ray._eye._z = _camera._targetZ;
	for ( int y=0;y<_height;y++) {
	    // Reset per row: when a ray misses a plane its coordinates stay 0 for the left edge, or
	    // keep the left edge's values for the right edge.
	    _uv1[0]=_uv1[1]=0;
	    _uv2[0]=_uv2[1]=0;
	    double waterDistance = 0;
	    double floorDistance = 0;
	    double viewY = (((double)y)-((double)_height/2))*64;
	    // A depth of (width/2)/tan(30°) makes the left and right edge rays span 60 degrees
	    // horizontally.
	    double viewZ = (_width/2.0)/Math.Tan(Math.PI/6)*64;
	    double viewX = -(_width/2.0)*64;
	    _ray._target._x = _matrix._m[0, 0] * viewX + _matrix._m[0, 1] * viewY + _matrix._m[0, 2] * viewZ;
	    _ray._target._y = _matrix._m[1, 0] * viewX + _matrix._m[1, 1] * viewY + _matrix._m[1, 2] * viewZ;
	    _ray._target._z = _matrix._m[2, 0] * viewX + _matrix._m[2, 1] * viewY + _matrix._m[2, 2] * viewZ;
	    _ray.CalculateVector();
	    waterDistance += FindRayPlaneUVWater(_uv1);
	    floorDistance += FindRayPlaneUVFloor(_uv2);
	    int leftWaterU = _uv1[0];
	    int leftWaterV = _uv1[1];
	    int leftFloorU = _uv2[0];
	    int leftFloorV = _uv2[1];

	    viewX = ((double)_width) / 2 * 64;
	    _ray._target._x = _matrix._m[0, 0] * viewX + _matrix._m[0, 1] * viewY + _matrix._m[0, 2] * viewZ;
	    _ray._target._y = _matrix._m[1, 0] * viewX + _matrix._m[1, 1] * viewY + _matrix._m[1, 2] * viewZ;
	    _ray._target._z = _matrix._m[2, 0] * viewX + _matrix._m[2, 1] * viewY + _matrix._m[2, 2] * viewZ;
	    _ray.CalculateVector();
	    FindRayPlaneUVWater(_uv1);
	    floorDistance += FindRayPlaneUVFloor(_uv2);
	    int rightWaterU = _uv1[0];
	    int rightWaterV = _uv1[1];
	    int rightFloorU = _uv2[0];
	    int rightFloorV = _uv2[1];
	    int waterU = leftWaterU;
	    int waterV = leftWaterV;
	    // Integer division spreads the edge-to-edge difference over the row; the truncated step
	    // reaches the right edge only approximately.
	    int waterStepU = (rightWaterU - leftWaterU) / _width;
	    int waterStepV = (rightWaterV - leftWaterV) / _width;
	    int floorU = leftFloorU;
	    int floorV = leftFloorV;
	    int floorStepU = (rightFloorU - leftFloorU) / _width;
	    int floorStepV = (rightFloorV - leftFloorV) / _width;
	    int offset = y * _width;
	    int[] water = _waterTexture;
	    int[] floor = _floorTexture;
	    int[] output = outputTexture;
	    for (int x=0;x<_width;x++) {
		// Each index takes the integer texel of a 16.16 coordinate: V>>8 & 0xff00 is row*256 and
		// U>>16 & 0xff the column, both wrapping at 256; e.g. V = 0x50000 gives offset 0x500.
		// Masking with 0xfefefe clears each channel's low bit, so one channel's overflow lands in
		// the cleared bit above it.
		int sum = (floor[(floorV>>8&0xff00)+(floorU>>16&0xff)] & 0xfefeFE)+
		    (water[(waterV>>8&0xff00)+(waterU>>16&0xff)] & 0xfefeFE);
		// carry keeps one overflow bit per channel; carry - (carry>>8) turns each into 0xff in
		// that channel and OR saturates it, e.g. 0xc0 + 0x80 = 0x140 gives 0xff.
		int carry = sum & 0x01010100;
		output[offset++] = (carry - (carry>>8)) | sum;


		waterU += waterStepU;
		waterV += waterStepV;
		floorU += floorStepU;
		floorV += floorStepV;
	    }
	}
	// Scroll offsets are 16.16: per Delta unit, one texel in U and two in V for both planes.
	_scroll1X += (int)(0x10000*Program.Delta(30));
	_scroll1Y += (int)(0x20000*Program.Delta(30));
	_scroll2X += (int)(0x10000*Program.Delta(30));
	_scroll2Y += (int)(0x20000*Program.Delta(30));
	_timer += Program.Delta(30);
    }

    /// <summary>
    /// Intersects the ray with the plane y = -planeOffset: t = -(origin.y + planeOffset) / dir.y,
    /// failing when the ray is parallel (dir.y == 0) or the plane is behind (t &lt; 0); hits are
    /// stored as t times the direction.
    /// </summary>
    public bool FindRayPlaneIntersectionWater ( double planeOffset ) {
	double denominator = 0 * _ray._direction._x + _ray._direction._y + 0 * _ray._direction._z;
	if (denominator == 0)
	    return false;
	double t1 = -((0 * _ray._origin._x + _ray._origin._y + 0 * _ray._origin._z +planeOffset) / denominator);

	double t2 = t1;
	if (t1<0)
	    return false;
	_hitPos1X = t1 * _ray._direction._x;
	_hitPos1Y = t1 * _ray._direction._y;
	_hitPos1Z = t1 * _ray._direction._z;
	_hitPos2X = t2 * _ray._direction._x;
	_hitPos2Y = t2 * _ray._direction._y;
	_hitPos2Z = t2 * _ray._direction._z;
	return true;
    }

    /// <summary>
    /// Returns the squared distance to the hit, or 0 on a miss; U and V are the hit's X and Z
    /// scaled by _uvScale (256/6 texels per unit) into 16.16 and offset by the first scroll pair.
    /// </summary>
    public double FindRayPlaneUVWater ( int[] uv ) {
	if (FindRayPlaneIntersectionWater(_waterPlaneOffset)) {
	    double dist1 = _hitPos1X * _hitPos1X +
		_hitPos1Y * _hitPos1Y +
		_hitPos1Z * _hitPos1Z;
	    double dist2 = _hitPos2X * _hitPos2X +
		_hitPos2Y * _hitPos2Y +
		_hitPos2Z * _hitPos2Z;
	    double u;
	    double v;
	    if (dist1 > dist2) {
		u = _hitPos1X;
		v = _hitPos1Z;
	    } else {
		u = _hitPos2X;
		v = _hitPos2Z;
	    }
	    _uv1[0] = (int)(u * _uvScale * 65536) + _scroll1X;
	    _uv1[1] = (int)(v * _uvScale * 65536) + _scroll1Y;
	    if (dist1<dist2)
		return dist2;
	    else
		return dist1;
	}
	else return 0;
    }

    /// <summary>
    /// Same intersection as the water version, writing its own hit fields so the water hit is not
    /// overwritten; the floor offset of -4 puts the plane at y = 4.
    /// </summary>
    public bool FindRayPlaneIntersectionFloor ( double planeOffset ) {
	double denominator = 0 * _ray._direction._x + _ray._direction._y + 0 * _ray._direction._z;
	if (denominator == 0)
	    return false;
	double t1 = -((0 * _ray._origin._x + _ray._origin._y + 0 * _ray._origin._z +planeOffset) / denominator);
	double t2 = t1;
	if (t1<0)
	    return false;
	_otherHitPos1X = t1 * _ray._direction._x;
	_otherHitPos1Y = t1 * _ray._direction._y;
	_otherHitPos1Z = t1 * _ray._direction._z;
	_otherHitPos2X = t2 * _ray._direction._x;
	_otherHitPos2Y = t2 * _ray._direction._y;
	_otherHitPos2Z = t2 * _ray._direction._z;
	return true;
    }

    /// <summary>
    /// Floor counterpart of FindRayPlaneUVWater: results go to _uv2 with the second scroll pair.
    /// </summary>
    public double FindRayPlaneUVFloor ( int[] uv ) {
	if (FindRayPlaneIntersectionFloor(_floorPlaneOffset)) {
	    double dist1 = _otherHitPos1X * _otherHitPos1X + _otherHitPos2Y * _otherHitPos1Y + _otherHitPos1Z * _otherHitPos1Z;
	    double dist2 = _otherHitPos2X * _otherHitPos2X + _otherHitPos2Y * _otherHitPos2Y + _otherHitPos2Z * _otherHitPos2Z;
	    double u;
	    double v;
	    if (dist1 > dist2) {
		u = _otherHitPos1X;
		v = _otherHitPos1Z;
	    } else {
		u = _otherHitPos2X;
		v = _otherHitPos2Z;
	    }
	    _uv2[0] = (int)(u * _uvScale * 65536) + _scroll2X;
	    _uv2[1] = (int)(v * _uvScale * 65536) + _scroll2Y;
	    if (dist1<dist2)
		return dist2;
	    else
		return dist1;
	}
	else return 0;
    }
    }
}
