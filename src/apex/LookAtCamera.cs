/*
 * Builds a view matrix from an eye point, a target point and a roll angle. BuildViewMatrix takes
 * yaw from the eye-to-target offset in the X/Z plane and pitch from the horizontal length against
 * Y, then writes into the caller's matrix the product of an inverse eye translation and rotations
 * about Y, X, then Z, with CalcAngle supplying both angles as full-circle values.
 */
namespace GarvoVan.apex {
using System;
using System.Windows.Forms;
    public class LookAtCamera {
	static double PI0_25 = 0.7853981;
       static double PI0_5 = 1.5707963;
       static double PI0_75 = 2.3561945;
       static double PI = 3.1415927;
       static double PI1_25 = 3.9269908;
       static double PI1_5 = 4.712389;
       static double PI1_75 = 5.4977871;
       static double PI2 = 6.2831853;
       static double _radToDeg = 57.29578;
       public double _targetX, _targetY, _targetZ;
       public double _eyeX, _eyeY, _eyeZ;
      public double _rollAngle;
      Matrix44d _rotationMatrix;
      Matrix44d _translationMatrix;

      public LookAtCamera () {
        _rotationMatrix = new Matrix44d();
        _translationMatrix = new Matrix44d();

        _targetX = _targetY = _targetZ = 0;
        _eyeX = _eyeY =  _eyeZ = 0;
        _rollAngle = 0;
      }

      public void BuildViewMatrix ( Matrix44d mat ) {
        double rtargetx = _targetX;
	// Y is negated for both target and eye, so the matrix works in a Y-flipped space.
	double rtargety = -_targetY;
	double rtargetz = _targetZ;
	double reyex = _eyeX;
	double reyey = -_eyeY;
	double reyez = _eyeZ;

        double tempX = (reyex - rtargetx);
        double tempY = (reyey - rtargety);
        double tempZ = (reyez - rtargetz);

	// A zero offset is replaced by 1e-09 so CalcAngle takes its general atan branch rather than
	// the exact-axis cases.
	if (tempX == 0)
	    tempX = 1e-09;
	if (tempZ == 0)
	    tempZ = 1e-09;
	if (tempY == 0)
	    tempY = 1e-09;


        double alpha =  CalcAngle(tempX,tempZ);
        // With alpha equal to the yaw of (tempX, tempZ), this reduces to cos(alpha)*x +
        // sin(alpha)*z, the horizontal length, which is then the adjacent side for the pitch
        // angle.
        double camz = (Math.Cos(PI2-alpha)*tempX-Math.Sin(PI2-alpha)*tempZ);
	double beta = CalcAngle(camz,tempY);

        // Yaw is shifted by -90 degrees through a degree round trip; both angles are negated into
        // the radian rotations below.
        alpha = (alpha*_radToDeg-90);
        beta = (beta*_radToDeg);


        double fRotationY = -alpha/_radToDeg;
        double fRotationX = -beta/_radToDeg;
        double fRotationZ = _rollAngle/_radToDeg;

        _rotationMatrix.SetIdentity();
        _translationMatrix.SetIdentity();
	_translationMatrix.TranslateInverse(reyex,reyey,reyez);

	_rotationMatrix.RotateY(fRotationY);
	_rotationMatrix.RotateX(fRotationX);
	_rotationMatrix.RotateZ(fRotationZ);


        mat.Multiply(_translationMatrix,_rotationMatrix);

      }

      /// <summary>
      /// Returns the angle of (x, y) in [0, 2π), like atan2 but never negative; for x=-1, y=1, atan
      /// gives -0.785 and adding PI gives 2.356.
      /// </summary>
      double CalcAngle ( double x, double y ) {
	if(x==0) {
	    if (y == 0)
		return 0;
	    if (y < 0)
		return PI1_5;
	    else
		return PI0_5;
	}
	if(y==0) {
	    if(x<0)
		return PI;
	    else
		return 0;
	}
	double angle;
	angle = (Math.Atan(y/x));
	if (x<0)
	    angle+=PI;

	while (angle<0)
	    angle+=PI2;
	while (angle>=PI2)
	    angle-=PI2;
	return angle;
      }
    }
}
