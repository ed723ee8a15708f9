/*
 * Plays two timed metaball scenes into the shared 400x225 back buffer. Init builds the triangle
 * rasterizer over that buffer, resets the point pools and metaball field, and loads each scene's
 * environment, background and overlay images. Each Perform method loops until a cue time measured
 * from the demo start: it copies the background, renders the blob mesh, adds the overlay with
 * saturation and paints. The mesh gets its environment map through the static
 * SurfaceMesh._texture, so each scene sets it before drawing. PerformQuicksilver drops all scene
 * resources when it ends, so Init must run again before either scene is replayed.
 */
using GarvoVan.apex10;
using GarvoVan.apex11;
using GarvoVan.apex12;
using System;
using System.Drawing;

namespace GarvoVan.apex
{
    public class Part05
    {
        private static int ScreenWidth = 400;
        private static int ScreenHeight = 225;
        private static float RotationSpeedX = 0.027f;
        private static float RotationSpeedY = 0.01f;
        private static float RotationSpeedZ = 0.017f;
        private static float DriftSpeed = 0.007f;
        private static float DriftAmount = 0.2f;
        private static int MaxPoints = 700;
        private static float WaveSpeedA = 0.08f;
        private static float WaveSpeedB = 0.045f;
        private float lastUpdate;
        private float limitedTimer;
        private RenderBackBuffer _backBuffer;
        private MetaballField _metaballField;
        private ITexturedRenderer _renderer;
        private TextureImage _imgMetaEnv1;
        private TextureImage _imgMetaBack1;
        private BlendSource _imgMetaTrans1;
        private TextureImage _imgMetaEnv2;
        private TextureImage _imgMetaBack2;
        private BlendSource _imgMetaTrans2;
        private DemoContext _context;
        private Demo _demo;
        private long _partStartTime;
        private int _frameCounter;
        private float _rotationX;
        private float _rotationY;
        private float _rotationZ;
        private float _cameraAngle;
        private float _cameraHeight;
        private float _projectionScale;
        private float _timerCounter;
        private int _sceneIndex;
        private int _sceneStep;
        private float _offsetX;
        private float _offsetY;
        private float _offsetZ;
        private int _maxFaceCount;
        private int _maxPoolCursor;

        public Part05(RenderBackBuffer backBuffer, DemoContext context, Demo demo)
        {
            _rotationY = -0.7f;
            _cameraAngle = -1.55f;
            _cameraHeight = 180f;
            _projectionScale = 250f;
            _backBuffer = backBuffer;
            _context = context;
            _demo = demo;
            Init();
        }

        public void Init()
        {
            _frameCounter = 0;
            TextureImage target = new TextureImage(_backBuffer._imageBuffer, 400, 225);
            _renderer = new TexturedTriangleRasterizer(target);
            // Pools are reset before the field is built. RenderQuicksilver reads their face count
            // and cursor afterwards.
            PointPools.InitPools();
            _metaballField = new MetaballField(_renderer);
            _metaballField.Reset();
            _metaballField.Emitter.BuildRotationFrames();
            _imgMetaEnv1 = new TextureImage(LoadImage("data/meta1env.jpg"));
            _imgMetaEnv2 = new TextureImage(LoadImage("data/meta2env.jpg"));
            SurfaceMesh._texture = _imgMetaEnv1;
            _imgMetaBack1 = new TextureImage(LoadImage("data/meta1back.jpg"));
            _imgMetaBack2 = new TextureImage(LoadImage("data/meta2back.jpg"));
            _imgMetaTrans1 = new BlendSource(new ImagePixelBuffer(LoadImage("data/meta1trans.jpg")));
            _imgMetaTrans2 = new BlendSource(new ImagePixelBuffer(LoadImage("data/meta2trans.jpg")));
        }

        public void PerformFloorBlobs()
        {
            _partStartTime = Program.CurrentTimeMillis();
            SurfaceMesh._texture = _imgMetaEnv1;
            _timerCounter = 0f;
            while (Program.CurrentTimeMillis() < _demo._startTime + Demo._cueTimeMs4)
            {
                // 90000 is 400 * 225, one full frame. Copying the background also wipes the
                // previous frame's mesh.
                Program.ArrayCopy(_imgMetaBack1._buffer, 0L, _backBuffer._imageBuffer, 0L, 90000L);
                RenderFloorBlobs(_timerCounter);
                ImageBlendLibrary.BlendAddSaturated(_imgMetaTrans1, _backBuffer, 0, 0);
                _frameCounter++;
                // Here the blob timer advances by the frame delta on every pass, whereas
                // PerformQuicksilver moves it in whole steps.
                _timerCounter += Program.Delta(30.0f);
                _demo.Paint();
            }
        }

        public void PerformQuicksilver()
        {
            _partStartTime = Program.CurrentTimeMillis();
            SurfaceMesh._texture = _imgMetaEnv2;
            _timerCounter = 0f;
            float frameAccumulator = 0f;
            // Fixed-step loop: a frame is rendered only once the accumulated delta exceeds 1, and
            // one unit is then removed. If Delta returned 0.5 each pass, the accumulator would
            // read 0, 0.5, 1.0 and then 1.5 on the fourth pass, which renders; after that every
            // second pass renders. Paint still runs on every pass.
            while (Program.CurrentTimeMillis() < _demo._startTime + Demo._cueTimeMs10)
            {
                if (frameAccumulator > 1.0f)
                {
                    Program.ArrayCopy(_imgMetaBack2._buffer, 0L, _backBuffer._imageBuffer, 0L, 90000L);
                    RenderQuicksilver(_timerCounter);
                    ImageBlendLibrary.BlendAddSaturated(_imgMetaTrans2, _backBuffer, 0, 0);
                    _frameCounter++;
                    _timerCounter += 1.0f;
                    frameAccumulator -= 1.0f;
                }
                frameAccumulator += Program.Delta(30.0f);
                _demo.Paint();
            }
            _metaballField = null;
            _imgMetaEnv1 = null;
            _imgMetaBack1 = null;
            _imgMetaTrans1 = null;
            _imgMetaEnv2 = null;
            _imgMetaBack2 = null;
            _imgMetaTrans2 = null;
        }

        private void RenderFloorBlobs(float timer)
        {
            FlatMatrix rotation = new FlatMatrix();
            // The sine keeps the X tilt between -1 and 0 radians while _rotationX keeps growing. Z
            // rotation stays fixed at zero in this scene.
            float angleX = (-0.5f + ((float)Math.Sin(_rotationX) * 0.5f));
            float angleY = _rotationY;
            FlatMatrix.SetIdentity(rotation);
            FlatMatrix.RotateX(rotation, angleX);
            FlatMatrix.RotateY(rotation, angleY);
            FlatMatrix.RotateZ(rotation, 0f);
            _rotationX += 0.027f * Program.Delta(30.0f);
            _rotationY += 0.01f * Program.Delta(30.0f);
            // Order matters: blob positions update, the field is rebuilt, vertices are moved and
            // projected, faces are depth-sorted, and the rasterizer is reset just before the faces
            // are drawn.
            _metaballField.UpdateOrbitBlobsSlow(timer);
            _metaballField.CalculateBlobs(timer, 1, 1);
            _metaballField.Emitter.TranslateVertices();
            _metaballField.Emitter.TransformAndProject(rotation, _projectionScale);
            _metaballField.Emitter.SortFacesByDepth();
            _renderer.Reset();
            _metaballField.Emitter.RenderFaces(1);
        }

        private void RenderQuicksilver(float timer)
        {
            FlatMatrix rotation = new FlatMatrix();
            float angleX = _rotationX;
            float angleY = _rotationY;
            float angleZ = _rotationZ;
            FlatMatrix.SetIdentity(rotation);
            FlatMatrix.RotateX(rotation, angleX);
            FlatMatrix.RotateY(rotation, angleY);
            FlatMatrix.RotateZ(rotation, angleZ);
            _rotationX += 0.027f * Program.Delta(30.0f);
            _rotationY += 0.01f * Program.Delta(30.0f);
            _rotationZ += 0.017f * Program.Delta(30.0f);
            // Same pipeline as RenderFloorBlobs, but with rotation on all three axes, a different
            // blob update and different CalculateBlobs arguments.
            _metaballField.UpdateQuicksilverSceneBlobs(timer);
            _metaballField.CalculateBlobs(timer, 3, 4);
            _metaballField.Emitter.TranslateVertices();
            _metaballField.Emitter.TransformAndProject(rotation, _projectionScale);
            _metaballField.Emitter.SortFacesByDepth();
            _renderer.Reset();
            _metaballField.Emitter.RenderFaces(1);
            // Keeps high-water marks of the face count and pool cursor across frames.
            if (_maxFaceCount < PointPools._faceCount)
            {
                _maxFaceCount = PointPools._faceCount;
            }
            if (_maxPoolCursor < PointPools._poolCursor)
            {
                _maxPoolCursor = PointPools._poolCursor;
            }
        }

        /// <summary>
        /// Delegates to the demo, which does the image loading.
        /// </summary>
        public Image LoadImage(string path)
        {
            return _demo.LoadImage(path);
        }
    }
}
