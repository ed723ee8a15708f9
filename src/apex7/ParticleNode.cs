/*
 * Projects one point-sized particle to a screen rectangle each frame and queues a reused
 * LensFlareSprite for it in the current face buffer. ProcessNode first passes world position and
 * rotation down to the children. It then configures the shared projection matrix in RenderContext
 * and transforms the stored position through it. Points outside the near/far range or wholly off
 * screen are dropped; otherwise the rectangle and a ComputeDepth16 value are written into the
 * sprite. The constructor also builds a transparent two-triangle quad textured with the first
 * image.
 */
using GarvoVan.apex4;
using GarvoVan.apex8;
using GarvoVan.apex10;

namespace GarvoVan.apex7
{
    public class ParticleNode : SceneGraphNode
    {
        private float _size;
        
        private float _halfWidth;
        
        private Vector3 _position;
        
        private Face[] _faces;
        
        private Vertex[] _vertices;
        
        private VertexData[] _vertexData;
        
        private Material _material;
        
        private ImagePixelBuffer[] _images;
        
        private float _depth;
        
        private int _counterA;
        
        private int _counterB;
        
        private int _counterC;
        
        private int _counterD;
        
        private bool _visible;
        
        /// <summary>
        /// There is one sprite instance per particle, and its fields are reassigned each visible
        /// frame instead of a new face being created.
        /// </summary>
        private LensFlareSprite _sprite;
        
        protected static GarvoVan.apex4.Quaternion CameraRotation = new GarvoVan.apex4.Quaternion();
        
        protected static Vector3 CameraDirection = new Vector3();

        public ParticleNode(ImagePixelBuffer[] images, float x, float y, float z, float size)
        {
            _sprite = new LensFlareSprite();
            _size = size;
            // The width is divided as an integer before the conversion to float, so an odd width
            // such as 33 gives 16, not 16.5; an empty images array throws here.
            _halfWidth = images[0]._width / 2;
            _position = new Vector3(x, y, z);
            _faces = new Face[2];
            _vertices = new Vertex[4];
            _vertexData = new VertexData[4];
            for (int i = 0; i < 4; i++)
            {
                _vertices[i] = new Vertex();
                _vertexData[i] = new VertexData();
            }
            _material = new Material(5, images[0], null, null, null);
            // The two triangles share vertices 0 and 2, so together they cover the quad 0-1-2-3.
            _faces[0] = new Face(_vertices[0], _vertices[1], _vertices[2], _vertexData[0], _vertexData[1], _vertexData[2]);
            _faces[1] = new Face(_vertices[0], _vertices[2], _vertices[3], _vertexData[0], _vertexData[2], _vertexData[3]);
            _faces[0].SetMaterial(_material);
            _faces[1].SetMaterial(_material);
            _faces[0].SetFlags(Face.FlagTransparent);
            _faces[1].SetFlags(Face.FlagTransparent);
            _images = images;
            _counterA = _counterB = _counterC = _counterD = 0;
            _visible = true;
        }
        
        public override void ProcessNode(Vector3 parentPosition, GarvoVan.apex4.Quaternion parentRotation)
        {
            _visible = true;
            worldPosition.SetFromVector(localPosition);
            worldPosition.RotateByQuaternion(parentRotation);
            worldPosition.Add(parentPosition);
            worldRotation.SetFromQuat(localRotation);
            worldRotation.Multiply(parentRotation);
            SceneGraphNode child = GetFirstChild();
            for (; child != null; )
            {
                child.ProcessNode(worldPosition, worldRotation);
                child = child.GetNextSibling();
            }
            // The matrix is set up only after the children return, so whatever a child left in the
            // shared RenderContext._projectionMatrix is replaced before it is used here.
            ProjectionMatrix matrix;
            matrix = RenderContext._projectionMatrix;
            matrix.SetDimensions(RenderContext.Current.GetWidth(), RenderContext.Current.GetHeight());
            matrix.MultiplyByQuaternion(worldRotation);
            matrix.Translate(worldPosition);
            matrix.ConvertToProjectionMatrix();
            CameraDirection.SetFromVector(worldPosition);
            worldRotation.GetInverseInto(CameraRotation);
            CameraDirection.RotateByQuaternion(CameraRotation);
            CameraDirection.Negate();
            float cameraX = 0;
            float cameraY = 0;
            float cameraZ = 0;
            float left = 0;
            float top = 0;
            float depth = 0;
            float right = 0;
            float bottom = 0;
            float x = _position._x;
            float y = _position._y;
            float z = _position._z;
            // This is a row-vector transform: x, y and z are multiplied by rows 0 to 2, and row 3
            // supplies the translation, giving camera-space coordinates.
            cameraX = x * matrix.Elements[0, 0] + y * matrix.Elements[1, 0] + z * matrix.Elements[2, 0] + matrix.Elements[3, 0];
            cameraY = x * matrix.Elements[0, 1] + y * matrix.Elements[1, 1] + z * matrix.Elements[2, 1] + matrix.Elements[3, 1];
            cameraZ = x * matrix.Elements[0, 2] + y * matrix.Elements[1, 2] + z * matrix.Elements[2, 2] + matrix.Elements[3, 2];
            left = cameraX - _size / 2 * matrix.GetScaleY();
            top = cameraY - _size / 2 * matrix.GetScaleX();
            depth = cameraZ;
            _depth = cameraZ;
            // Points at or beyond the far plane, or at or before the near plane, are dropped; this
            // check comes before the division by depth below.
            if (depth >= matrix.GetClipSpaceFarPlane())
            {
                return;
            }
            if (depth <= matrix.GetClipSpaceNearPlane())
            {
                return;
            }
            right = cameraX + _size / 2 * matrix.GetScaleY();
            bottom = cameraY + _size / 2 * matrix.GetScaleX();
            float inverseDepth = 1f / depth;
            // Maps x/depth from -1..1 onto the screen. With a width of 320 the half width is 160,
            // so 0 lands on column 160, -1 on column 1 and +1 on column 319.
            int screenLeft = (int) (left * inverseDepth * (RenderContext.Current.GetWidth() / 2 - 1) + RenderContext.Current.GetWidth() / 2);
            int screenTop = (int) (top * inverseDepth * (RenderContext.Current.GetHeight() / 2 - 1) + RenderContext.Current.GetHeight() / 2);
            // Left and top are tested before right and bottom are computed, so a rectangle that
            // starts past the right or bottom edge skips that work. The later tests drop a
            // rectangle that ends before column or row 0.
            if (screenLeft >= RenderContext.Current.GetWidth())
            {
                return;
            }
            if (screenTop >= RenderContext.Current.GetHeight())
            {
                return;
            }
            int screenRight = (int) (right * inverseDepth * (RenderContext.Current.GetWidth() / 2 - 1) + RenderContext.Current.GetWidth() / 2);
            int screenBottom = (int) (bottom * inverseDepth * (RenderContext.Current.GetHeight() / 2 - 1) + RenderContext.Current.GetHeight() / 2);
            if (screenRight < 0)
            {
                return;
            }
            if (screenBottom < 0)
            {
                return;
            }
            _sprite._screenX0 = screenLeft;
            _sprite._screenY0 = screenTop;
            _sprite._screenX1 = screenRight;
            _sprite._screenY1 = screenBottom;
            // The sprite gets the matrix's depth value for the camera z, which it returns from
            // GetFurthestDepth; the raw float stays in _depth.
            _sprite._depth = matrix.ComputeDepth16(cameraZ);
            _sprite._images = _images;
            RenderContext.Current.GetFaceBuffer().AddFace(_sprite);
        }
    }
}
