/*
 * Builds one textured scene under its own root node when constructed: it loads the textures, the
 * .tmd meshes, one environment-mapped mesh and two lens flare particle nodes. Perform installs
 * that root in the shared scene graph and places the camera. It then loops until _cueTimeMs5 after
 * the demo's start time, with the camera circling and drifting around the scene while the
 * environment-mapped mesh spins. Each frame it renders the scene, draws the lens flares, adds an
 * overlay image on top and paints. Afterwards it drops its texture references.
 */
using System;
using GarvoVan.apex10;
using GarvoVan.apex4;
using GarvoVan.apex6;
using GarvoVan.apex7;
using GarvoVan.apex8;

namespace GarvoVan.apex
{

public class Part10
{
    public Part10(RenderBackBuffer backBuffer, IRenderer renderer, ProjectionInfo camera, SceneGraph sceneGraph, DemoContext context, Demo demo)
    {
        // The root node belongs to this part only and is installed in the shared scene graph at
        // the start of Perform.
        _rootNode = new SceneGraphNode(new Vector3(), new Quaternion());
        _backBuffer = backBuffer;
        _renderer = renderer;
        _camera = camera;
        _sceneGraph = sceneGraph;
        _demoContext = context;
        _demo = demo;
        Initialize();
    }

    public void Initialize()
    {
        _frameCounter = 0;
        _axisX = new Vector3(1.0f, 0.0f, 0.0f);
        _axisY = new Vector3(0.0f, 1.0f, 0.0f);
        _axisZ = new Vector3(0.0f, 0.0f, 1.0f);
        _tempVector = new Vector3();
        _quatX = new Quaternion();
        _quatY = new Quaternion();
        _quatTemp = new Quaternion();
        _cameraPosition = new Vector3(0.0f, 0.0f, 0.0f);
        _cameraRotation = new Quaternion();
        // The camera here is the shared ProjectionInfo. Initialize resets it to the origin, and
        // Perform sets it again before rendering.
        _camera.SetLocalPosition(_cameraPosition);
        _camera.SetLocalRotation(_cameraRotation);
        _imgTexFloorLight = new ImagePixelBuffer(_demo.LoadImage("data/textures/floor_light.jpg"));
        _imgTexFloorShadow = new ImagePixelBuffer(_demo.LoadImage("data/textures/floor_shadow3.jpg"));
        _imgTexLoft = new ImagePixelBuffer(_demo.LoadImage("data/textures/loft.jpg"));
        _imgTexPillar1 = new ImagePixelBuffer(_demo.LoadImage("data/textures/pillar1.jpg"));
        _imgTexPillar3 = new ImagePixelBuffer(_demo.LoadImage("data/textures/pillar3_front.jpg"));
        _imgTexPillarBack = new ImagePixelBuffer(_demo.LoadImage("data/textures/pillars-back.jpg"));
        _imgTexPool = new ImagePixelBuffer(_demo.LoadImage("data/textures/pool.jpg"));
        _imgTexSideDark = new ImagePixelBuffer(_demo.LoadImage("data/textures/side_dark2.jpg"));
        _imgTexSideLight1 = new ImagePixelBuffer(_demo.LoadImage("data/textures/side_light1.jpg"));
        _imgTexSideLight2 = new ImagePixelBuffer(_demo.LoadImage("data/textures/side_light2.jpg"));
        _imgTexSideLight12 = new ImagePixelBuffer(_demo.LoadImage("data/textures/side_light1_2.jpg"));
        _imgTexSky = new ImagePixelBuffer(_demo.LoadImage("data/textures/sky.jpg"));
        _imgTexEnv = new ImagePixelBuffer(_demo.LoadImage("data/textures/env.jpg"));
        // The overlay is wrapped in a BlendSource because Perform applies it with
        // BlendAddSaturated each frame.
        _imgTexMega = new BlendSource(new ImagePixelBuffer(_demo.LoadImage("data/mega_trans.jpg")));
        ImagePixelBuffer[] texArray1 = {new ImagePixelBuffer(_demo.LoadImage("data/textures/lensflare.jpg")), new ImagePixelBuffer(_demo.LoadImage("data/textures/lensflareA.jpg")), new ImagePixelBuffer(_demo.LoadImage("data/textures/lensflareB.jpg")), new ImagePixelBuffer(_demo.LoadImage("data/textures/lensflareC.jpg")), new ImagePixelBuffer(_demo.LoadImage("data/textures/lensflareD.jpg")), new ImagePixelBuffer(_demo.LoadImage("data/textures/lensflareE.jpg"))};
        // Two flare sets of six textures each. The second set mirrors the first set's position
        // values (−20, −172 against 20, 172).
        _lensFlareNode1 = new ParticleNode(texArray1, -20f, -172.0f, 5.0f, 40f);
        ImagePixelBuffer[] texArray2 = {new ImagePixelBuffer(_demo.LoadImage("data/textures/Ylensflare.jpg")), new ImagePixelBuffer(_demo.LoadImage("data/textures/YlensflareA.jpg")), new ImagePixelBuffer(_demo.LoadImage("data/textures/YlensflareB.jpg")), new ImagePixelBuffer(_demo.LoadImage("data/textures/YlensflareC.jpg")), new ImagePixelBuffer(_demo.LoadImage("data/textures/YlensflareD.jpg")), new ImagePixelBuffer(_demo.LoadImage("data/textures/YlensflareE.jpg"))};
        _lensFlareNode2 = new ParticleNode(texArray2, 20f, 172.0f, 5.0f, 40f);
        // Several meshes share one texture object; for example, side_light1, side_light3, light01
        // and light02 all use _imgTexSideLight1.
        LoadMeshWithFlag("floor2", _imgTexFloorShadow, true);
        LoadMeshWithFlag("floor3", _imgTexFloorLight, true);
        LoadMeshWithFlag("light01", _imgTexSideLight1, false);
        LoadMeshWithFlag("light02", _imgTexSideLight1, false);
        LoadMeshWithFlag("loft", _imgTexLoft, true);
        LoadMeshWithFlag("pilar2", _imgTexPillarBack, false);
        LoadMeshWithFlag("pillar1", _imgTexPillarBack, false);
        LoadMeshWithFlag("pillar1_side_front1", _imgTexPillar1, false);
        LoadMeshWithFlag("pillar2_side_front1", _imgTexPillar1, false);
        LoadMeshWithFlag("pillar3_back01", _imgTexPillarBack, false);
        LoadMeshWithFlag("pillar3_front", _imgTexPillar3, false);
        LoadMeshWithFlag("pool01", _imgTexPool, false);
        LoadMeshWithFlag("side_dark1", _imgTexSideLight12, false);
        LoadMeshWithFlag("side_dark2", _imgTexSideDark, false);
        LoadMeshWithFlag("side_dark3", _imgTexSideLight12, false);
        LoadMeshWithFlag("side_light1", _imgTexSideLight1, false);
        LoadMeshWithFlag("side_light2", _imgTexSideLight2, false);
        LoadMeshWithFlag("side_light3", _imgTexSideLight1, false);
        LoadMeshWithFlag("sky", _imgTexSky, false);
        LoadEnvMappedMesh("hmm", _imgTexEnv);
        // The flare nodes are added after every mesh and the environment-mapped mesh.
        _rootNode.AddToListFront(_lensFlareNode2);
        _rootNode.AddToListFront(_lensFlareNode1);
        _startAngle = 0.0f;
    }

    /// <summary>
    /// Both branches differ only in the last TriMeshData argument: 1 when flag is true, 0 when
    /// false. Both pass 5 as the second argument.
    /// </summary>
    private void LoadMeshWithFlag(string filename, ImagePixelBuffer texture, bool flag)
    {
        if (flag)
        {
            var meshNode = new MeshNode(new TriMeshData("data/objects/" + filename + ".tmd", 5, texture, null, null, null, 1));
            _rootNode.AddToListFront(meshNode);
        }
        else
        {
            var meshNode = new MeshNode(new TriMeshData("data/objects/" + filename + ".tmd", 5, texture, null, null, null, 0));
            _rootNode.AddToListFront(meshNode);
        }
    }

    private void LoadEnvMappedMesh(string filename, ImagePixelBuffer texture)
    {
        // Passes 9 instead of 5 as the second TriMeshData argument. The node is also kept in
        // _envMapMesh so Perform can rotate it each frame.
        var envMapMeshNode = new EnvMapMeshNode(new TriMeshData("data/objects/" + filename + ".tmd", 9, texture, null, null, null, 0));
        _rootNode.AddToListFront(envMapMeshNode);
        _envMapMesh = envMapMeshNode;
    }

    public void Perform()
    {
        _partStartTime = Program.CurrentTimeMillis();
        _sceneGraph.SetRootNode(_rootNode);
        // Sets the starting orientation as a quarter turn (π/2) about X times the current camera
        // rotation, times a half turn (π) about Y. The loop rebuilds this same base rotation every
        // frame.
        _quatX.FromAngleAxis(_axisX, 1.570796f);
        _quatX.Multiply(_cameraRotation);
        _quatY.FromAngleAxis(_axisY, 3.141593f);
        _quatX.Multiply(_quatY);
        _cameraRotation.SetFromQuat(_quatX);
        _camera.SetLocalRotation(_cameraRotation);
        _cameraPosition.Set(0.0f, 26f, 25f);
        _camera.SetLocalPosition(_cameraPosition);
        var wobblePhase = 0.0f;
        var orbitAngle = _startAngle;
        var meshAngle = 0.0f;
        // The loop ends on absolute demo time, not on frame count, so the part's length does not
        // depend on how fast frames render.
        while (Program.CurrentTimeMillis() < _demo._startTime + Demo._cueTimeMs5)
        {
            var sinAngle = (float)Math.Sin(orbitAngle);
            var cosAngle = (float)Math.Cos(orbitAngle);
            // The camera orbits at a radius of 85·√2 ≈ 120.2. At orbitAngle = 0 the offset is
            // (85, 85); at orbitAngle = π/2 it is (85, −85).
            var orbitX = (cosAngle + sinAngle) * 85f;
            // The orbit values come from the angle before this frame's increment, so the first
            // frame uses _startAngle.
            var orbitY = -sinAngle + cosAngle;
            orbitY *= 85f;
            // Each per-frame increment is multiplied by Program.Delta(30), so every motion here
            // scales with whatever step that call returns.
            orbitAngle += 0.0232f * Program.Delta(30);
            meshAngle += 0.05f * Program.Delta(30);
            // The mesh turns about Z by the accumulated meshAngle.
            _quatX.FromAngleAxis(_axisZ, meshAngle);
            _quatY.SetFromQuat(_envMapMesh.GetLocalRotation());
            _envMapMesh.SetLocalRotation(_quatX);
            // wobble swings between 0 and 24. It is added to both X and Y, so the orbit centre
            // slides along the diagonal.
            var wobble = (float)Math.Sin(wobblePhase) * 12f + 12f;
            wobblePhase += 0.03f * Program.Delta(30);
            // Height stays fixed at 25 while X and Y follow the orbit plus the wobble. At
            // orbitAngle = 0 and wobblePhase = 0, the position is (97, 97, 25).
            _cameraPosition.Set(orbitX + 0 + wobble, orbitY + 0 + wobble, 25f);
            _camera.SetLocalPosition(_cameraPosition);
            // Yaw about Y is orbitAngle + π/4, so at orbitAngle = 0 the camera is turned by 45°.
            // The base X and Y turns are then applied, as at the start of Perform.
            _quatX.FromAngleAxis(_axisY, orbitAngle + 0.7853982f);
            _quatY.FromAngleAxis(_axisX, 1.570796f);
            _quatTemp.FromAngleAxis(_axisY, 3.141593f);
            _quatY.Multiply(_quatTemp);
            _quatX.Multiply(_quatY);
            // Pitch is sin(orbitAngle)/3, at most about ±0.33 rad (≈19°).
            _quatY.FromAngleAxis(_axisX, sinAngle / 3f);
            _quatX.Multiply(_quatY);
            _cameraRotation.SetFromQuat(_quatX);
            _camera.SetLocalRotation(_cameraRotation);
            _phase1 += 0.0085f * Program.Delta(30);
            _phase2 += 0.0035f * Program.Delta(30);
            _phase3 += 0.0023f * Program.Delta(30);
            // Order per frame: clear the spans, reset the flares, render the scene, draw the
            // flares over it, add the overlay, then paint. Moving Draw or the blend earlier would
            // let later drawing cover them.
            _renderer.ClearSpanBuffer();
            SceneGraph._lensFlareRenderer.Reset();
            // Renders from the scene graph's root, which Perform set to this part's _rootNode.
            _sceneGraph.ActiveViewport.RenderScene(_sceneGraph._rootNode);
            SceneGraph._lensFlareRenderer.Draw(_backBuffer);
            ImageBlendLibrary.BlendAddSaturated(_imgTexMega, _backBuffer, 0, 0);
            _frameCounter++;
            _demo.Paint();
        }

        // Drops this part's references to its textures once its time is over. The part does not
        // play again in Demo's sequence, so nothing here reloads them.
        _imgTexFloorLight = null;
        _imgTexFloorShadow = null;
        _imgTexLoft = null;
        _imgTexPillar1 = null;
        _imgTexPillar3 = null;
        _imgTexPillarBack = null;
        _imgTexPool = null;
        _imgTexSideDark = null;
        _imgTexSideLight1 = null;
        _imgTexSideLight2 = null;
        _imgTexSideLight12 = null;
        _imgTexSky = null;
        _imgTexEnv = null;
        _imgTexMega = null;
    }

    private RenderBackBuffer _backBuffer;
    private IRenderer _renderer;
    private ImagePixelBuffer _imgTexFloorLight;
    private ImagePixelBuffer _imgTexFloorShadow;
    private ImagePixelBuffer _imgTexLoft;
    private ImagePixelBuffer _imgTexPillar1;
    private ImagePixelBuffer _imgTexPillar3;
    private ImagePixelBuffer _imgTexPillarBack;
    private ImagePixelBuffer _imgTexPool;
    private ImagePixelBuffer _imgTexSideDark;
    private ImagePixelBuffer _imgTexSideLight1;
    private ImagePixelBuffer _imgTexSideLight2;
    private ImagePixelBuffer _imgTexSideLight12;
    private ImagePixelBuffer _imgTexSky;
    private ImagePixelBuffer _imgTexEnv;
    private SceneGraph _sceneGraph;
    private DemoContext _demoContext;
    private BlendSource _imgTexMega;
    private ParticleNode _lensFlareNode1;
    private ParticleNode _lensFlareNode2;
    private Quaternion _quatX;
    private Quaternion _quatY;
    private Quaternion _quatTemp;
    private Vector3 _tempVector;
    private Vector3 _axisX;
    private Vector3 _axisY;
    private Vector3 _axisZ;
    private float _phase1;
    private float _phase2;
    private float _phase3;
    private ProjectionInfo _camera;
    private MeshNode _envMapMesh;
    private Vector3 _cameraPosition;
    private Quaternion _cameraRotation;
    private float _startAngle;
    private SceneGraphNode _rootNode;
    private long _partStartTime;
    private int _frameCounter;
    private Demo _demo;
}

}
