/*
 * Owns a pool of 4000 particles. On each Render call it advances them by one Program.Delta(30)
 * step and passes the shared back buffer array to each particle's Render. Render first builds a
 * rotation from three growing axis angles and a position offset from three phase-driven
 * cos/sin/tan curves, writing both into the caller's camera quaternion and vector. From these it
 * derives a world position, rotation and matrix. Each particle moves along its direction, gains
 * gravity on its vertical component, and is restarted through Restart(this) when its Render
 * reports it dead. Gravity and the view and rotation matrices are static, so each new instance
 * overwrites them.
 */
using GarvoVan.apex4;
using System;

namespace GarvoVan.apex
{
    public class ParticleSystem
    {
        private int _particleCount;
        private Vector3 _localPosition;
        private Quaternion _localRotation;
        private Vector3 _worldPosition;
        private Quaternion _worldRotation;
        public Matrix44f _worldMatrix;
        /// <summary>
        /// Each axis of the camera offset has a curve code (cos, sin or tan), a phase, an amplitude
        /// and a phase step per Program.Delta(30) unit.
        /// </summary>
        private int _cameraXMovement;
        private float _cameraMoveXPhase;
        private float _cameraOfsXAmp;
        private float _cameraMoveXPhaseInc;
        private int _cameraYMovement;
        private float _cameraMoveYPhase;
        private float _cameraOfsYAmp;
        private float _cameraMoveYPhaseInc;
        private int _cameraZMovement;
        private float _cameraMoveZPhase;
        private float _cameraOfsZAmp;
        private float _cameraMoveZPhaseInc;
        /// <summary>
        /// Spawn settings reachable by particles through Restart(this). The constructor sets centre
        /// -0.5 with extent 1 on each axis, and speed 1 plus a range of 2.
        /// </summary>
        public float _centerX;
        public float _extentX;
        public float _jitterX;
        public float _centerY;
        public float _extentY;
        public float _jitterY;
        public float _centerZ;
        public float _extentZ;
        public float _jitterZ;
        public float _speedMin;
        public float _speedRange;
        public float _speedJitter;
        public int _ageStart;
        public int _ageRange;
        /// <summary>
        /// Static, so the value is shared by all instances and reset by each constructor.
        /// </summary>
        private static float _gravity;
        /// <summary>
        /// A Particle.Render result equal to this value marks the particle for restart. The other
        /// three values are the camera curve codes compared in Render.
        /// </summary>
        private static int _particleDead = 0;
        private static int _movementCos = 1;
        private static int _movementSin = 2;
        private static int _movementTan = 3;
        private Particle[] _particles;
        private Quaternion _quatX;
        private Quaternion _quatY;
        private Quaternion _quatZ;
        private Vector3 _tempVector;
        private Vector3 _axisX;
        private Vector3 _axisY;
        private Vector3 _axisZ;
        private float _rotationX;
        private float _rotationY;
        private float _rotationZ;
        private float _nearPlane;
        private float _farPlane;
        private float _focalX;
        private float _focalY;
        private float _nearClip;
        private float _depthScale;
        public float _viewScaleX;
        public float _viewScaleY;
        /// <summary>
        /// The same array as the demo's back buffer, so particles are drawn into it directly.
        /// </summary>
        private int[] _backBuffer;
        public static Matrix44f _viewMatrix;
        public static Matrix44f _rotationMatrix;

        public ParticleSystem(int[] backBuffer)
        {

            _backBuffer = backBuffer;
            this._centerX = -0.5f;
            this._extentX = 1f;
            this._centerY = -0.5f;
            this._extentY = 1f;
            this._centerZ = -0.5f;
            this._extentZ = 1f;
            this._speedMin = 1f;
            this._speedRange = 2f;
            ParticleSystem._gravity = 0.04f;
            this._particleCount = 4000;
            this._ageStart = 75;
            this._ageRange = 75;
            this._cameraMoveXPhaseInc = 0.05f;
            this._cameraOfsXAmp = 20f;
            this._cameraXMovement = ParticleSystem._movementCos;
            this._cameraMoveYPhaseInc = 0.06f;
            this._cameraOfsYAmp = 20f;
            this._cameraYMovement = ParticleSystem._movementSin;
            this._cameraMoveZPhaseInc = 0.07f;
            this._cameraOfsZAmp = 15f;
            this._cameraZMovement = ParticleSystem._movementCos;
            this._localPosition = new Vector3();
            this._localRotation = new Quaternion();
            this._worldPosition = new Vector3();
            this._worldRotation = new Quaternion();
            this._worldMatrix = new Matrix44f();
            ParticleSystem._viewMatrix = new Matrix44f();
            ParticleSystem._rotationMatrix = new Matrix44f();
            this._axisX = new Vector3(1f, 0f, 0f);
            this._axisY = new Vector3(0f, 1f, 0f);
            this._axisZ = new Vector3(0f, 0f, 1f);
            this._tempVector = new Vector3();
            this._quatX = new Quaternion();
            this._quatY = new Quaternion();
            this._quatZ = new Quaternion();
            // The near plane is 1/256. The focal length is near / tan(π/6), about 0.00677, the
            // value for a 60° field of view.
            this._nearPlane = 0.00390625f;
            this._farPlane = 1f;
            this._focalX = this._nearPlane / (float)Math.Tan(0.5235987901687622);
            this._focalY = this._focalX;
            this._nearClip = this._nearPlane;
            // _depthScale is computed while _farPlane is still 1, giving 1 / (1 - 1/256) ≈ 1.0039;
            // the later 0.95 does not change it.
            this._depthScale = 1f / (this._farPlane - this._nearPlane);
            this._farPlane = 0.95f;
            this._particles = new Particle[this._particleCount];
            // Every particle is created and restarted once here, so the whole pool is live before
            // the first Render.
            for (int index = 0; index < this._particleCount; ++index)
            {
                this._particles[index] = new Particle();
                this._particles[index].Restart(this);
                
            }
        }

        public void Render(Vector3 cameraPos, Quaternion cameraRot)
        {
            // Three axis rotations are combined in place into _quatX, in the order X, then Y, then
            // Z.
            this._quatX.FromAngleAxis(this._axisX, this._rotationX);
            this._quatY.FromAngleAxis(this._axisY, this._rotationY);
            this._quatZ.FromAngleAxis(this._axisZ, this._rotationZ);
            this._quatX.Multiply(this._quatY);
            this._quatX.Multiply(this._quatZ);
            // Overwrites the caller's quaternion, so whatever rotation the caller passed in has no
            // effect on the result.
            cameraRot.SetFromQuat(this._quatX);
            this._rotationX += 0.0145f * Program.Delta(30);
            this._rotationY += 0.0135f * Program.Delta(30);
            this._rotationZ += 0.02f * Program.Delta(30);

            
            // 10 is the offset used when a movement code matches none of the three curves.
            float x = 10f;
            float y = 10f;
            float z = 10f;
            if (this._cameraXMovement == ParticleSystem._movementCos)
                x = (float)Math.Cos((double)this._cameraMoveXPhase) * this._cameraOfsXAmp;
            else if (this._cameraXMovement == ParticleSystem._movementSin)
                x = (float)Math.Sin((double)this._cameraMoveXPhase) * this._cameraOfsXAmp;
            else if (this._cameraXMovement == ParticleSystem._movementTan)
                x = (float)Math.Tan((double)this._cameraMoveXPhase) * this._cameraOfsXAmp;
            if (this._cameraYMovement == ParticleSystem._movementCos)
                y = (float)Math.Cos((double)this._cameraMoveYPhase) * this._cameraOfsYAmp;
            else if (this._cameraYMovement == ParticleSystem._movementSin)
                y = (float)Math.Sin((double)this._cameraMoveYPhase) * this._cameraOfsYAmp;
            else if (this._cameraYMovement == ParticleSystem._movementTan)
                y = (float)Math.Tan((double)this._cameraMoveYPhase) * this._cameraOfsYAmp;
            if (this._cameraZMovement == ParticleSystem._movementCos)
                z = (float)Math.Cos((double)this._cameraMoveZPhase) * this._cameraOfsZAmp;
            else if (this._cameraZMovement == ParticleSystem._movementSin)
                z = (float)Math.Sin((double)this._cameraMoveZPhase) * this._cameraOfsZAmp;
            else if (this._cameraZMovement == ParticleSystem._movementTan)
                z = (float)Math.Tan((double)this._cameraMoveZPhase) * this._cameraOfsZAmp;
            // Phases advance after the offsets are read, so the first call uses phase 0: X (cos)
            // gives 20, Y (sin) gives 0 and Z (cos) gives 15.
            this._cameraMoveXPhase += this._cameraMoveXPhaseInc * Program.Delta(30);
            this._cameraMoveYPhase += this._cameraMoveYPhaseInc * Program.Delta(30);
            this._cameraMoveZPhase += this._cameraMoveZPhaseInc * Program.Delta(30);
            // The offset is added into the caller's vector, which is why Part08 rebuilds that
            // vector before each call.
            cameraPos._x += x;
            cameraPos._y += y;
            cameraPos._z += z;
            // World position: the local position is rotated by the camera rotation, then by the
            // local rotation, then moved by the camera position.
            this._worldPosition.SetFromVector(this._localPosition);
            this._worldPosition.RotateByQuaternion(cameraRot);
            this._worldPosition.RotateByQuaternion(this._localRotation);
            this._worldPosition.Add(cameraPos);
            this._worldRotation.SetFromQuat(this._localRotation);
            this._worldRotation.Multiply(cameraRot);
            // Rebuilt from identity each frame, with the rotation applied first and the
            // translation second.
            this._worldMatrix.SetIdentity();
            this._worldMatrix.MultiplyByQuaternion(this._worldRotation);
            this._worldMatrix.Translate(this._worldPosition);
            for (int index = this._particleCount - 1; index >= 0; --index)
            {
                Particle particle = this._particles[index];
                float dirX = particle._directionX;
                float dirY = particle._directionY;
                float dirZ = particle._directionZ;
                // Gravity is added after the old direction is captured, so this frame's move uses
                // the pre-gravity velocity and the change appears from the next frame.
                particle._directionY = particle._directionY + ParticleSystem._gravity * Program.Delta(30);
                particle._particleX = particle._particleX + dirX * Program.Delta(30);
                particle._particleY = particle._particleY + dirY * Program.Delta(30);
                particle._particleZ = particle._particleZ + dirZ * Program.Delta(30);
                // A particle reported dead is restarted at once, keeping all 4000 particles live.
                if (this._particles[index].Render(_backBuffer) == ParticleSystem._particleDead)
                    this._particles[index].Restart(this);
            }
        }

     
    }
}
