/*
 * Holds the render mode and visibility constants and sets up the shared rendering state. The
 * constructor stores the renderer in a static field, resets the SoftBody list head and the three
 * corner light accumulators to zero, places the viewer at (0, 0, 1) and creates the RenderContext
 * used as the active viewport. Because these are statics, building a second SceneGraph replaces
 * them for every existing one.
 */
using GarvoVan.apex10;
namespace GarvoVan.apex8
{
    public class SceneGraph
    {
        public static int ModeWireframe = 1;
        public static int ModeFlat = 2;
        public static int ModeGouraud = 3;
        public static int ModeTextured = 4;
        public static int ModeEnvMapped = 5;
        public static int ModeBumped = 6;
        public static int ModeLit = 7;
        public static int ModeBlend = 8;
        public static int ModeAlpha = 9;
        public static int ModeAdditive = 10;
        public static int ModeSolid = 12;
        public static int ModeOverlay = 13;
        public static int StateVisible = 256;
        public static int StateHidden = 512;
        public static IRenderer _renderer;
        public static apex6.LensFlareRenderer _lensFlareRenderer;
        public ProjectionInfo Projection;
        public RenderContext ActiveViewport;
        public SceneGraphNode _rootNode;

        public SceneGraph(int x, int y, int width, int height, ProjectionInfo projection, IRenderer renderer)
        {
            _renderer = renderer;
            SoftBody._head = new SoftBody();
            SoftBody.AccumulatedCorner0 = new Tuple3(0f, 0f, 0f);
            SoftBody.AccumulatedCorner1 = new Tuple3(0f, 0f, 0f);
            SoftBody.AccumulatedCorner2 = new Tuple3(0f, 0f, 0f);
            SoftBody.ViewerPosition = new apex4.Vector3(0f, 0f, 1f);
            ActiveViewport = new RenderContext(x, y, width, height, projection);
        }

        public void SetRootNode(SceneGraphNode node)
        {
            _rootNode = node;
        }
    }
}
