/*
 * Light-like scene nodes that register themselves on construction in a static singly linked list,
 * newest first. Before a mesh is drawn, UpdateLights re-expresses each light's position, and a
 * direction derived from the viewer, in that mesh's local frame. ComputeVertexLighting then zeroes
 * three static colour accumulators, lets each light that is attached to a scene tree add to them,
 * clamps them and copies them to the face's three vertices. The static accumulators and
 * ViewerPosition are shared by all meshes and must hold objects before these methods run.
 */
using GarvoVan.apex4;

namespace GarvoVan.apex8
{
    public class SoftBody : SceneGraphNode
    {
        protected Tuple3 Intensity;
        
        protected SoftBody _next;
        
        protected GarvoVan.apex4.Vector3 Direction;
        
        protected GarvoVan.apex4.Vector3 Position;
        
        protected GarvoVan.apex4.Quaternion Rotation;
        
        private GarvoVan.apex4.Quaternion inverseRotation;
        
        public static SoftBody _head;
        
        public static Tuple3 AccumulatedCorner0;
        
        public static Tuple3 AccumulatedCorner1;
        
        public static Tuple3 AccumulatedCorner2;
        
        public static GarvoVan.apex4.Vector3 ViewerPosition;
        
        public SoftBody()
        {
            Intensity = new Tuple3(0f, 0f, 0f);
            Position = new GarvoVan.apex4.Vector3(0f, 0f, 0f);
            Direction = new GarvoVan.apex4.Vector3(0f, 0f, 0f);
            Rotation = new GarvoVan.apex4.Quaternion();
            inverseRotation = new GarvoVan.apex4.Quaternion();
            // Pushes onto the front of the list, so iteration visits lights in reverse order of
            // creation.
            _next = _head;
            _head = this;
        }
        
        public Tuple3 GetIntensity()
        {
            return Intensity;
        }
        
        public void SetIntensity(float red, float green, float blue)
        {
            Intensity._x = red;
            Intensity._y = green;
            Intensity._z = blue;
        }
        
        public void SetPosition(GarvoVan.apex4.Vector3 position)
        {
            // Stores the caller's vector itself, so UpdateLights later overwrites that vector's
            // contents in place; SetDirection behaves the same way.
            Position = position;
        }
        
        public void SetDirection(GarvoVan.apex4.Vector3 direction)
        {
            Direction = direction;
        }
        
        public SoftBody GetNext()
        {
            return _next;
        }
        
        public static void UpdateLights(MeshNode node)
        {
            for (SoftBody light = _head; light != null; light = light._next)
            {
                // The inverse goes into the light's own quaternion and is reused below after being
                // multiplied by the light's world rotation.
                node.worldRotation.GetInverseInto(light.inverseRotation);
                // Position becomes the light's world position minus the mesh's, rotated into the
                // mesh's local frame.
                light.Position.SetFromVector(light.worldPosition);
                light.Position.Subtract(node.worldPosition);
                light.Position.RotateByQuaternion(light.inverseRotation);
                light.Direction.SetFromVector(ViewerPosition);
                light.inverseRotation.Multiply(light.worldRotation);
                light.Direction.RotateByQuaternion(light.inverseRotation);
            }
        }
        
        public void AccumulateLight(GarvoVan.apex8.Face face)
        {
        }
        
        public static void ComputeVertexLighting(GarvoVan.apex8.Face face)
        {
            Tuple3 color;
            (color = AccumulatedCorner0)._x = 0f;
            color._y = 0f;
            color._z = 0f;
            (color = AccumulatedCorner1)._x = 0f;
            color._y = 0f;
            color._z = 0f;
            (color = AccumulatedCorner2)._x = 0f;
            color._y = 0f;
            color._z = 0f;
            for (SoftBody light = _head; light != null; light = light._next)
            {
                // Lights that are not linked into any scene tree contribute nothing.
                if (light.GetParent() != null || light.GetFirstChild() != null || light.GetPreviousSibling() != null || light.GetNextSibling() != null)
                {
                    light.AccumulateLight(face);
                }
            }
            AccumulatedCorner0.ClampToOne();
            AccumulatedCorner1.ClampToOne();
            AccumulatedCorner2.ClampToOne();
            // AccumulatedCorner0 goes to vertex 0, AccumulatedCorner1 to vertex 1 and
            // AccumulatedCorner2 to vertex 2.
            face._vertexData[0]._lightColor.CopyFrom(AccumulatedCorner0);
            face._vertexData[1]._lightColor.CopyFrom(AccumulatedCorner1);
            face._vertexData[2]._lightColor.CopyFrom(AccumulatedCorner2);
        }
    }
}
