/*
 * Plays a timed section around a mesh seen from an orbiting, rotating camera. Perform runs the
 * segments in order, and each segment loops until its time is up. Every frame calls RenderScene,
 * adds layers on top, counts the frame and calls _demo.Paint. RenderScene owns the per-frame
 * state: camera angle, rotation angles, overlay position and scroller position. Each of these
 * advances by amounts scaled by Program.Delta(30f). Init loads all images and the mesh, and
 * Perform drops the image references when it finishes.
 */
using System;

namespace GarvoVan.apex
{
	public class Part02
	{
		public Part02(GarvoVan.apex10.RenderBackBuffer backBuffer, GarvoVan.apex10.IRenderer renderer, GarvoVan.apex8.SceneGraph sceneGraph, DemoContext context, GarvoVan.apex8.ProjectionInfo projection, Demo demo)
		{
			_backBuffer = backBuffer;
			_renderer = renderer;
			_sceneGraph = sceneGraph;
			_imageBlender = context;
			_camera = projection;
			_demo = demo;
			Init();
		}

		public void Init()
		{
			_frameCounter = 0;
			_axisX = new GarvoVan.apex4.Vector3(1, 0, 0);
			_axisY = new GarvoVan.apex4.Vector3(0, 1, 0);
			_axisZ = new GarvoVan.apex4.Vector3(0, 0, 1);
			_tempVector = new GarvoVan.apex4.Vector3();
			_quatX = new GarvoVan.apex4.Quaternion();
			_quatY = new GarvoVan.apex4.Quaternion();
			_quatZ = new GarvoVan.apex4.Quaternion();
			_cameraPosition = new GarvoVan.apex4.Vector3(0f, 0f, -150f);
			_cameraRotation = new GarvoVan.apex4.Quaternion();
			// Images wrapped in BlendSource are drawn through ImageBlendLibrary; plain
			// ImagePixelBuffers are drawn through _imageBlender.DrawImage.
			_imgProgramming = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/programming.gif"));
			_imgGraphics = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/graphics.gif"));
			_imgSoundtrack = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/soundtrack.gif"));
			_imgAdditional = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/additional.gif"));
			_imgProduction = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/production.gif"));
			_imgAtTheParty = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/apex.gif"));
			_imgFlimmer = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/flimmer.gif"));
			_imgTrans = new BlendSource(new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/trans.jpg")));
			_imgScroll = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/scroll.jpg"));
			_imgBigApexOverlay = new BlendSource(new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/apex1.gif")));
			_imgApexTorus = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/textures/apextorus.jpg"));
			GarvoVan.apex8.TriMeshData data = new GarvoVan.apex8.TriMeshData("data/objects/apextorus.tmd", 5, _imgApexTorus, null, null, null, 1);
			_torusNode = new GarvoVan.apex8.MeshNode(data);
			// 400 places the overlay just past the right edge of the 400-wide frame.
			_bigApexOverlayX = 400f;
			_cameraAngle = 0f;
		}

		/// <summary>
		/// Each segment polls the clock, so how many frames it draws depends on drawing speed, not
		/// on a fixed count.
		/// </summary>
		public void Perform()
		{
			_sceneStartTime = Program.CurrentTimeMillis();
			_camera.SetLocalPosition(_cameraPosition);
			_camera.SetLocalRotation(_cameraRotation);
			_sceneGraph.SetRootNode(_torusNode);
			PerformFadeIn(2000);
			PerformScene(3000);
			PerformSceneWithOverlay(3000, _imgProgramming);
			PerformScene(3000);
			PerformSceneWithOverlay(3000, _imgGraphics);
			PerformScene(3000);
			PerformSceneWithOverlay(3000, _imgSoundtrack);
			PerformScene(3000);
			PerformSceneWithOverlay(3000, _imgAdditional);
			PerformScene(3000);
			PerformSceneWithOverlay(3000, _imgProduction);
			PerformScene(3000);
			PerformSceneWithOverlay(3000, _imgAtTheParty);
			PerformScene(3000);
			// The fade-out lasts whatever time is left until the cue. If earlier segments ran past
			// it, the duration is zero or negative and no frame is drawn.
			PerformFadeOut((int)(_demo._startTime + Demo._cueTimeMs1 - Program.CurrentTimeMillis()));
			// The render methods read these fields, so Perform cannot run again until Init reloads
			// them.
			_imgApexTorus = null;
			_imgExtra = null;
			_imgBigApexOverlay = null;
			_imgProgramming = null;
			_imgGraphics = null;
			_imgSoundtrack = null;
			_imgAdditional = null;
			_imgProduction = null;
			_imgAtTheParty = null;
			_imgFlimmer = null;
			_imgScroll = null;
			_imgTrans = null;
		}

		/// <summary>
		/// The level is inverted, so Fade gets white first and black last. Example with 2000 ms:
		/// after 1000 ms the level is 127, inverted to 128, and sent as 0x808080.
		/// </summary>
		private void PerformFadeIn(int duration)
		{
			long startTime = Program.CurrentTimeMillis();
			long now = startTime;
			float rate = 255f / duration;
			while (startTime + duration > now)
			{
				RenderScene();
				RenderNoiseLines();
				int level = (int)((now - startTime) * rate);
				level = Math.Max(0, Math.Min(255, level));
				level = 255 - level;
				level = (level << 16) + (level << 8) + level;
				_imageBlender.Fade(level);
				_frameCounter++;
				_demo.Paint();
				now = Program.CurrentTimeMillis();
			}
		}

		/// <summary>
		/// Same as the fade-in, except the level rises from 0 to 255.
		/// </summary>
		private void PerformFadeOut(int duration)
		{
			long startTime = Program.CurrentTimeMillis();
			long now = startTime;
			float rate = 255f / duration;
			while (startTime + duration > now)
			{
				RenderScene();
				RenderNoiseLines();
				int level = (int)((now - startTime) * rate);
				level = Math.Max(0, Math.Min(255, level));
				level = (level << 16) + (level << 8) + level;
				_imageBlender.Fade(level);
				_frameCounter++;
				_demo.Paint();
				now = Program.CurrentTimeMillis();
			}
		}

		/// <summary>
		/// Random is reseeded from noiseSeed * 30, truncated, so the same lines repeat until
		/// noiseSeed crosses the next 1/30 step. Between 0 and 54 copies of _imgFlimmer are drawn
		/// at random heights 0 to 224. Their x runs from 0 down to -(width - 400), which shows a
		/// random 400-wide slice of the image.
		/// </summary>
		private void RenderNoiseLines()
		{
			Random random = new Random((int)(noiseSeed * 30f));
			noiseSeed += Program.Delta(30f);
			int count = (int)(random.NextDouble() * 55.0);
			double maxOffset = _imgFlimmer._width - 400;
			for (int i = 0; i < count; i++)
			{
				int x = -(int)(random.NextDouble() * maxOffset);
				int y = (int)(random.NextDouble() * 225.0);
				_imageBlender.DrawImage(x, y, _imgFlimmer);
			}
		}

		private void PerformSceneWithOverlay(int duration, GarvoVan.apex10.ImagePixelBuffer img)
		{
			long startTime = Program.CurrentTimeMillis();
			for (long now = startTime; startTime + duration > now; now = Program.CurrentTimeMillis())
			{
				RenderScene();
				// Centers the image; a 200-wide image lands at x = (400 - 200) / 2 = 100.
				_imageBlender.DrawImage((400 - img._width) / 2, (225 - img._height) / 2, img);
				RenderNoiseLines();
				_frameCounter++;
				_demo.Paint();
			}
		}

		private void PerformScene(int duration)
		{
			long startTime = Program.CurrentTimeMillis();
			for (long now = startTime; startTime + duration > now; now = Program.CurrentTimeMillis())
			{
				RenderScene();
				RenderNoiseLines();
				_frameCounter++;
				_demo.Paint();
			}
		}

		/// <summary>
		/// Three copies one width apart keep the strip covering the frame at any offset. Example: a
		/// 300-wide image at x = 450 gives offset 150 and copies at -150, 150 and 450.
		/// </summary>
		private void RenderPinkScroller(GarvoVan.apex10.ImagePixelBuffer img, int x, int y)
		{
			int offset = x % img._width;
			_imageBlender.DrawImage(offset, y, img);
			_imageBlender.DrawImage(offset - img._width, y, img);
			_imageBlender.DrawImage(offset + img._width, y, img);
		}

		private void RenderScene()
		{
			float angle = _cameraAngle;
			float sin = (float) Math.Sin(angle);
			float cos = (float) Math.Cos(angle);
			// Since (cos + sin)^2 + (cos - sin)^2 = 2, the camera circles at radius 290 * sqrt(2),
			// about 410, at a fixed height of 20.
			float x = (cos + sin) * 290f;
			float z = (-sin + cos) * 290f;
			_cameraAngle += 0.0032f * Program.Delta(30f);
			_cameraPosition.Set(x, 20f, z);
			_camera.SetLocalPosition(_cameraPosition);
			_renderer.ClearSpanBuffer();
			_sceneGraph.ActiveViewport.RenderScene(_sceneGraph._rootNode);
			// The overlays are drawn after the scene render, so they are added on top of the
			// rendered frame.
			ImageBlendLibrary.BlendAddSaturated(_imgBigApexOverlay, _backBuffer, (int)_bigApexOverlayX, 0);
			_bigApexOverlayX -= Program.Delta(30f);
			if (_bigApexOverlayX < -_imgBigApexOverlay._width)
			{
				_bigApexOverlayX = 400f;
			}
			ImageBlendLibrary.BlendAddSaturated(_imgTrans, _backBuffer, 0, 0);
			_pinkScrollerX += 6f * Program.Delta(30f);
			RenderPinkScroller(_imgScroll, (int)_pinkScrollerX % _imgScroll._width, 40);
			// _quatX is rebuilt from its axis every frame, so multiplying Y and Z into it does not
			// build up across frames. The rotation is set after this frame's render, so it first
			// shows on the next frame.
			_quatX.FromAngleAxis(_axisX, _rotationX);
			_quatY.FromAngleAxis(_axisY, _rotationY);
			_quatZ.FromAngleAxis(_axisZ, _rotationZ);
			_quatX.Multiply(_quatY);
			_quatX.Multiply(_quatZ);
			_cameraRotation.SetFromQuat(_quatX);
			_camera.SetLocalRotation(_cameraRotation);
			_rotationX += 0.0085f * Program.Delta(30f);
			_rotationY += 0.0035f * Program.Delta(30f);
			_rotationZ += 0.0023f * Program.Delta(30f);
		}

		private GarvoVan.apex10.RenderBackBuffer _backBuffer;
		private GarvoVan.apex10.IRenderer _renderer;
		private GarvoVan.apex8.SceneGraph _sceneGraph;
		private DemoContext _imageBlender;
		private GarvoVan.apex8.ProjectionInfo _camera;
		private Demo _demo;
		private GarvoVan.apex10.ImagePixelBuffer _imgApexTorus;
		private GarvoVan.apex10.ImagePixelBuffer _imgExtra;
		private BlendSource _imgBigApexOverlay;
		private GarvoVan.apex10.ImagePixelBuffer _imgProgramming;
		private GarvoVan.apex10.ImagePixelBuffer _imgGraphics;
		private GarvoVan.apex10.ImagePixelBuffer _imgSoundtrack;
		private GarvoVan.apex10.ImagePixelBuffer _imgAdditional;
		private GarvoVan.apex10.ImagePixelBuffer _imgProduction;
		private GarvoVan.apex10.ImagePixelBuffer _imgAtTheParty;
		private GarvoVan.apex10.ImagePixelBuffer _imgFlimmer;
		private GarvoVan.apex10.ImagePixelBuffer _imgScroll;
		private BlendSource _imgTrans;
		private GarvoVan.apex4.Quaternion _quatX;
		private GarvoVan.apex4.Quaternion _quatY;
		private GarvoVan.apex4.Quaternion _quatZ;
		private GarvoVan.apex4.Vector3 _tempVector;
		private GarvoVan.apex4.Vector3 _axisX;
		private GarvoVan.apex4.Vector3 _axisY;
		private GarvoVan.apex4.Vector3 _axisZ;
		private float _rotationX;
		private float _rotationY;
		private float _rotationZ;
		private GarvoVan.apex8.MeshNode _torusNode;
		private GarvoVan.apex4.Vector3 _cameraPosition;
		private GarvoVan.apex4.Quaternion _cameraRotation;
		private float _bigApexOverlayX;
		private float _cameraAngle;
		private long _sceneStartTime;
		private int _frameCounter;
		private float noiseSeed;
		private float _pinkScrollerX;

		private static float _scaleFactor = 2f;

		private static float _angleStep = 0.02454369f;

		private static int _screenWidth = 400;

		private static int _screenHeight = 225;
	}
}
