/*
 * Runs one timed scene: a group of textured meshes seen by an orbiting camera, where one mesh is
 * textured with a 256x256 buffer that a sector-based map renderer fills each frame while its
 * camera moves along a fixed waypoint path. Init loads textures, meshes and the map and fills the
 * shared static RenderState tables. Perform then links the meshes under one root and loops until
 * the demo's cue time, each frame rendering the map into that buffer, advancing the path through
 * UpdatePath, drawing the scene and additively blending an overlay onto the back buffer. The
 * constructor runs Init before Perform can be called.
 */
using GarvoVan.apex10;
using GarvoVan.apex8;
using GarvoVan.apex4;
using System;
using System.Windows.Forms;
using System.Drawing;
namespace GarvoVan.apex {
public class Part06 {
    const float _zoom = 2;
    const float _angleStep = 0.02454369f;
    /// <summary>
    /// Waypoint tables walked in order by UpdatePath: map X and Y, eye height, and view angle in
    /// units of 2048 per full turn; the index bound comes from _waypointX, so the other tables need
    /// at least as many entries.
    /// </summary>
    static float[] _waypointX = {1600,1600,1635,1697,1820,1814,1656,1593,1621,
			       1790,1856,1842,1711,1585,1602,1760,1850,1889,1959,
			       2004,2049,2111,2397,2641,2706,2671,2501,2081,1874,1740 };
    static float[] _waypointY = {3100,3130,3195,3260,3315,3457,3617,3784,3945,
			       4008,4100,4785,4871,4824,4557,4356,4184,4038,3962,
			       3922,3374,3195,3031,3009,3042,3187,3240,3134,3046,3038};
    static float[] _waypointHeight = { 90,90,90,90,90,90,90,90,90,90,90,90,90,90,90,90,
			    90,90,90,90,90,90,90,110,120,130,140,140,180,195,195 };
    static float[] _waypointAngle = { 0,80,208,304,256,1904,1856,2032,256,320,64,1904,
			      1616,1232,864,912,1024,832,704,848,1040,768,624,480,256,
			      1936,1584,1424,1456,1504 };
    const int _viewWidth = 400;
    const int _viewHeight =  225;
    RenderBackBuffer _backBuffer;
    IRenderer _renderer;
    ImagePixelBuffer _imgDoomTex1, _imgDoomTex2, _imgDoomTex3;
    SceneGraph _sceneGraph;
    DemoContext _demoContext;
    ImagePixelBuffer _cubeRenderTarget;
    BlendSource _overlay;
    Quaternion _rotation1, _rotation2, _rotation3;
    Vector3 _tempVector, _axisX, _axisY, _axisZ;
    float _phase1, _phase2, _phase3;
    ProjectionInfo _camera;
    MeshNode _doomNode1, _doomNode2, _doomNode3;
    MeshNode _doomNode4, _doomNode5, _doomNode6;
    Vector3 _cameraPosition;
    Quaternion _cameraRotation;
    int _reserved ;
    float _startAngle;
    Map _map;
    SectorRenderer _sectorRenderer ;
    int _waypointIndex;
    /// <summary>
    /// Current interpolated path position, height and angle, their per-step increments, and the
    /// steps remaining before the next waypoint is loaded.
    /// </summary>
    float _pathX, _pathY, _pathHeight, _pathAngle, _stepX,
    _stepY, _stepHeight, _stepAngle, _stepsLeft;
    long _startTime;
    int _frameCount;
    Demo _demo;

    public Part06 ( RenderBackBuffer backBuffer, IRenderer renderer, SceneGraph sceneGraph, DemoContext demoContext, ProjectionInfo projection, Demo demo ) {
	_backBuffer = backBuffer;
	_renderer = renderer ;
	_sceneGraph = sceneGraph;
	_demoContext = demoContext;
	_camera = projection;
	_demo = demo;
	Init();
    }

    public  void Init() {
	_frameCount = 0;
	_axisX = new Vector3 ( 1, 0, 0 );
	_axisY = new Vector3 ( 0, 1, 0 );
	_axisZ = new Vector3 ( 0, 0, 1 );
	_tempVector = new Vector3();
	_rotation1 = new Quaternion();
	_rotation2 = new Quaternion();
	_rotation3 = new Quaternion();
	_cameraPosition = new Vector3 ( 0, 0, -150 );
	_cameraRotation = new Quaternion();
	_camera.SetLocalPosition ( _cameraPosition );
	_camera.SetLocalRotation ( _cameraRotation );

          _imgDoomTex1 = new ImagePixelBuffer(LoadImage ( "data/textures/doom1.jpg" ));
	_imgDoomTex2 = new ImagePixelBuffer(LoadImage ( "data/textures/doom2.jpg" ));
	_imgDoomTex3 = new ImagePixelBuffer(LoadImage ( "data/textures/doom3.jpg" ));

	_overlay = new BlendSource(new ImagePixelBuffer(LoadImage ( "data/doom_trans.jpg" )));
	// Shared by two consumers: _doomNode2 samples it as its texture, and RenderState._renderTarget
	// points at its pixels so the sector renderer draws into it.
	_cubeRenderTarget = new ImagePixelBuffer ( 256, 256 );

	TriMeshData triMeshData = new TriMeshData ( "data/objects/doom1.tmd", 5, _imgDoomTex1, null, null, null, 1 );
	_doomNode1 = new MeshNode ( triMeshData ); 
	TriMeshData triMeshData1 = new TriMeshData ( "data/objects/doom2.tmd", 5, _cubeRenderTarget, null, null, null, 1 );
	_doomNode2 = new MeshNode ( triMeshData1 ); 
	TriMeshData triMeshData2 = new TriMeshData ( "data/objects/doom3.tmd", 5, _imgDoomTex1, null, null, null, 1 );
	_doomNode3 = new MeshNode ( triMeshData2 ); 
	TriMeshData triMeshData3 = new TriMeshData ( "data/objects/doom4.tmd", 5, _imgDoomTex3, null, null, null, 1 );
	_doomNode4 = new MeshNode ( triMeshData3 ); 
	TriMeshData triMeshData4 = new TriMeshData ( "data/objects/doom5.tmd", 5, _imgDoomTex3, null, null, null, 1 );
	_doomNode5 = new MeshNode ( triMeshData4 ); 
	TriMeshData triMeshData5 = new TriMeshData ( "data/objects/doom6.tmd", 5, _imgDoomTex2, null, null, null, 1 );
	_doomNode6 = new MeshNode ( triMeshData5 ); 
	_startAngle = 0;

	// RenderState is configured through static fields, so these settings reach every user of it
	// and must match the 256x256 render target.
	RenderState.defaultHeight = 256;
	RenderState.defaultWidth = 256;
	new RenderState();
	double d = Math.Atan(1);
	RenderState.halfWidth = RenderState.defaultWidth/2;
	RenderState.bufferWidth = RenderState.defaultWidth;
	RenderState.bufferHeight = RenderState.defaultHeight;
	RenderState.centreX = RenderState.defaultWidth/2;
	RenderState.centreY = RenderState.defaultHeight/2;
	// Atan(1) is π/4, so i*8*d/2048 equals i*2π/2048: the tables cover one full turn in 2048
	// entries, matching the 2048-unit angles of the waypoint table.
	for (int i=0;i<2048;i++) {
	    RenderState.sinTable[i] = (float)Math.Sin ( (i*8)*d/2048 );
	    RenderState.cosTable[i] = (float)Math.Cos ( (i*8)*d/2048 );
	}
	for (int row=0;row<RenderState.defaultHeight;row++) {
	    RenderState.rowOffsets[row] = row * RenderState.defaultWidth;
	}
	_map = new Map(this);
	// A failed map read is only logged; Init carries on.
	if ( !_map.ReadMap ( "data/level1.bsp" ) )
	    Console.WriteLine ( "Map.readMap() Error!" );
	_sectorRenderer = new SectorRenderer();
	// Set after the render target buffer exists, pointing the map renderer's output at the mesh
	// texture.
	RenderState._renderTarget = _cubeRenderTarget._pixels;
    }

    public void Perform () {
	_startTime = Program.CurrentTimeMillis();
	_sceneGraph.SetRootNode ( _doomNode1 );
	_doomNode1.AddToListFront ( _doomNode2 );
	_doomNode1.AddToListFront ( _doomNode3 );
	_doomNode1.AddToListFront ( _doomNode4 );
	_doomNode1.AddToListFront ( _doomNode5 );
	_doomNode1.AddToListFront ( _doomNode6 );
	// Starting orientation: a quarter turn about X combined with the current camera rotation, then
	// a half turn about Y.
	_rotation1.FromAngleAxis ( _axisX, (float)((0.5f)*Math.PI) );
	_rotation1.Multiply ( _cameraRotation );
	_rotation2.FromAngleAxis ( _axisY, (float)Math.PI );
	_rotation1.Multiply ( _rotation2 );
	_cameraRotation.SetFromQuat ( _rotation1 );
	_camera.SetLocalRotation ( _cameraRotation );
	_cameraPosition.Set ( 0, 26, 25 );
	_camera.SetLocalPosition ( _cameraPosition );
	float wobblePhase = 0;
	float orbitAngle = _startAngle;
	// Runs until the demo's start time plus its cue offset; time is checked once per iteration, so
	// the last frame can end past the cue.
	while ( Program.CurrentTimeMillis() < _demo._startTime+Demo._cueTimeMs8 ) {
	    float sinAngle = (float)Math.Sin ( orbitAngle );
	    float cosAngle = (float)Math.Cos ( orbitAngle );
	    // Both terms mix sin and cos, so (orbitX, orbitY) traces a circle of radius 50·√2, about
	    // 70.7, turned by 45 degrees; at angle 0 the point is (50, 50).
	    float orbitX = ( cosAngle + sinAngle)*50;
	    float orbitY = ( -sinAngle+cosAngle )*50;
	    orbitAngle += 0.0232f * Program.Delta(30);
	    // wobble swings between 0 and 24 and is added to X and Y alike, sliding the orbit centre
	    // along the diagonal.
	    float wobble = (float)Math.Sin ( wobblePhase )*12+12;
	    wobblePhase += 0.03f * Program.Delta(30);
	    _cameraPosition.Set ( orbitX+0+wobble, orbitY+0+wobble, 25 );
	    _camera.SetLocalPosition ( _cameraPosition );
	    // Yaw follows the orbit angle plus π/4 over the fixed quarter-turn X and half-turn Y base,
	    // then a small tilt of sinAngle/3 radians, at most about 0.33, about X.
	    _rotation1.FromAngleAxis ( _axisY, orbitAngle+(float)(0.25*Math.PI) );
	    _rotation2.FromAngleAxis ( _axisX, (float)((0.5f)*Math.PI) );
	    _rotation3.FromAngleAxis ( _axisY, (float)Math.PI );
	    _rotation2.Multiply ( _rotation3 );
	    _rotation1.Multiply ( _rotation2 );
	    _rotation2.FromAngleAxis ( _axisX, sinAngle/3 );
	    _rotation1.Multiply ( _rotation2 );
	    _cameraRotation.SetFromQuat ( _rotation1 );
	    _camera.SetLocalRotation ( _cameraRotation );
	    _phase1 += 0.0085f* Program.Delta(30);
	    _phase2 += 0.0035f* Program.Delta(30);
	    _phase3 += 0.0023f* Program.Delta(30);
	    // The map is drawn into the mesh texture with the path position set by the previous
	    // UpdatePath call, before the mesh that samples it is rendered.
	    _sectorRenderer.Render();
	    UpdatePath();
	    _renderer.ClearSpanBuffer();
	    _sceneGraph.ActiveViewport.RenderScene(_sceneGraph._rootNode);
          // Overlay is added with per-channel saturation over the finished frame, at the top-left
          // corner.
          ImageBlendLibrary.BlendAddSaturated ( _overlay, _backBuffer, 0, 0 );
          _frameCount++;
	    _demo.Paint();
	}
	// Image references are dropped once the scene's time is over.
	_imgDoomTex1 = null;
	_imgDoomTex2 = null;
	_imgDoomTex3 = null;
	_cubeRenderTarget = null;
	_overlay = null;
    }

    /// <summary>
    /// Moves the map camera along the waypoints: when the steps run out it loads the current
    /// waypoint and computes increments toward the next one, one step per 5 map units; every call
    /// publishes the current values to RenderState, then advances them by the increments times
    /// Program.Delta(30).
    /// </summary>
    void UpdatePath() {
	// Wraps before index+1 could pass the table end; the path then jumps back to the first
	// waypoint instead of interpolating from the last.
	if ( _waypointIndex >= _waypointX.Length-1 )
	    _waypointIndex = 0;
	if ( _stepsLeft<=0 ) {
	    _pathX = _waypointX[_waypointIndex];
	    _pathY = _waypointY[_waypointIndex];
	    _pathHeight = _waypointHeight[_waypointIndex];
	    _pathAngle = _waypointAngle[_waypointIndex];
	    float steps = (float)Math.Sqrt(( _pathX-_waypointX[_waypointIndex+1])*( _pathX-_waypointX[_waypointIndex+1])+( _pathY-_waypointY[_waypointIndex+1])*( _pathY-_waypointY[_waypointIndex+1]));
	    // Example: waypoint 0 to 1 runs from (1600,3100) to (1600,3130), distance 30, so 6 steps
	    // of 5 units in Y.
	    steps/=5;
	    _stepX = (_waypointX[_waypointIndex+1]-_pathX)/steps;
	    _stepY = (_waypointY[_waypointIndex+1]-_pathY)/steps;
	    _stepHeight = (_waypointHeight[_waypointIndex+1]-_pathHeight)/steps;
	    _stepAngle = (_waypointAngle[_waypointIndex+1]-_pathAngle)/steps;
	    // Angles wrap at 2048, so a gap over half a turn (1024) is taken the other way round; from
	    // 256 to 1904 the raw gap is 1648, so the step uses 1904-2304 = -400 spread over about
	    // 28.4 steps.
	    if ( _waypointAngle[_waypointIndex+1] > _pathAngle ) {
		if ( _waypointAngle[_waypointIndex+1]-_pathAngle > 1024 )
		    _stepAngle = (_waypointAngle[_waypointIndex+1]-(_pathAngle+2048))/steps;
	    }
	    else {
		if ( Math.Abs(_waypointAngle[_waypointIndex+1]-_pathAngle) > 1024 )
		    _stepAngle = (_waypointAngle[_waypointIndex+1]-(_pathAngle-2048))/steps;
	    }
	    // Truncation drops the fractional step, e.g. 28.4 becomes 28; the next waypoint is then
	    // loaded exactly, absorbing the remainder.
	    _stepsLeft = (int)steps;
	    _waypointIndex++;
	}
	RenderState.cameraX = _pathX;
	RenderState.cameraY = _pathY;
	RenderState.eyeHeight = (int)_pathHeight;
	// The accumulated angle can leave 0..2047 after a wrapped step; masking with 2047 brings it
	// back, e.g. -5 becomes 2043.
	RenderState.viewAngle = (int)_pathAngle & 2047;
	_pathX += _stepX* Program.Delta(30);
	_pathY += _stepY* Program.Delta(30);
	_pathHeight += _stepHeight* Program.Delta(30);
	_pathAngle += _stepAngle* Program.Delta(30);
	_stepsLeft -= Program.Delta(30);
    }
    
    public Image LoadImage ( string path ) {
	return _demo.LoadImage ( path );
    }
}
}
