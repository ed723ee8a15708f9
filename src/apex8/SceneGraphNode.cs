using System;
using GarvoVan.apex4;

namespace GarvoVan.apex8
{
    /// <summary>
    /// Class : SceneGraphNode
    /// Scene graph node object for storing objects in the scene graph 
    /// of the 3D world.
    /// </summary>
    public class SceneGraphNode
    {
        /// <summary>
        /// The local placement is relative to the owning node. The world values are derived from it
        /// and are overwritten on every ProcessNode.
        /// </summary>
        protected Vector3 localPosition;
        protected Quaternion localRotation;

        // These TWO values are calculated by ProcessNode()
        public Vector3 worldPosition;
        public Quaternion worldRotation;

        // Scene graph data
        private SceneGraphNode _parent;
        private SceneGraphNode _firstChild;
        private SceneGraphNode _nextSibling;
        private SceneGraphNode _previousSibling;

        /// <summary>
        /// Constructor: SceneGraphNode
        /// Creates the object.
        /// </summary>
        public SceneGraphNode()
        {
            localPosition = new Vector3();
            localRotation = new Quaternion();
            worldPosition = new Vector3();
            worldRotation = new Quaternion();
            _parent = null;
            _firstChild = null;
            _nextSibling = null;
            _previousSibling = null;
        }

        /// <summary>
        /// Constructor: SceneGraphNode
        /// Creates the object with the initial location and orientation.
        /// </summary>
        public SceneGraphNode(Vector3 position, Quaternion rotation)
        {
            localPosition = new Vector3();
            localRotation = new Quaternion();
            worldPosition = new Vector3();
            worldRotation = new Quaternion();
            // Values are copied into the node's own objects, so later changes to the arguments do
            // not move the node.
            localPosition.SetFromVector(position);
            localRotation.SetFromQuat(rotation);
            _parent = null;
            _firstChild = null;
            _nextSibling = null;
            _previousSibling = null;
        }

        /// <summary>
        /// Method: OnUpdated
        /// Does nothing in the base node.
        /// </summary>
        public void OnUpdated()
        {
        }

        /// <summary>
        /// Method: GetLocalPosition
        /// Gets the node's position in its parent's coordinate space.
        /// </summary>
        /// <returns>translation</returns>
        public Vector3 GetLocalPosition()
        {
            return localPosition;
        }

        /// <summary>
        /// Method: GetLocalRotation
        /// Gets the node's orientation in its parent's coordinate space.
        /// </summary>
        /// <returns>orientation</returns>
        public Quaternion GetLocalRotation()
        {
            return localRotation;
        }

        /// <summary>
        /// Method: GetWorldPosition
        /// Gets the node's position in world coordinates.
        /// </summary>
        protected Vector3 GetWorldPosition()
        {
            return worldPosition;
        }

        /// <summary>
        /// Method: GetWorldRotation
        /// Gets the node's orientation in world coordinates.
        /// </summary>
        protected Quaternion GetWorldRotation()
        {
            return worldRotation;
        }

        /// <summary>
        /// Method: SetLocalPosition
        /// Sets the node's translation.
        /// </summary>
        /// <param name="position">new translation</param>
        public void SetLocalPosition(Vector3 position)
        {
            localPosition.SetFromVector(position);
        }

        /// <summary>
        /// Method: SetLocalPosition
        /// Sets the node's translation.
        /// </summary>
        /// <param name="x">new X component</param>
        /// <param name="y">new Y component</param>
        /// <param name="z">new Z component</param>
        public void SetLocalPosition(float x, float y, float z)
        {
            localPosition.Set(x, y, z);
        }

        /// <summary>
        /// Method: SetLocalRotation
        /// Sets the node's orientation.
        /// </summary>
        /// <param name="rotation">new orientation</param>
        public void SetLocalRotation(Quaternion rotation)
        {
            localRotation.SetFromQuat(rotation);
        }

        /// <summary>
        /// Method: GetParent
        /// Gets the node's parent.
        /// </summary>
        /// <returns>node's parent</returns>
        public SceneGraphNode GetParent()
        {
            return _parent;
        }

        /// <summary>
        /// Method: GetFirstChild
        /// Gets the node's first child.
        /// </summary>
        /// <returns>first child</returns>
        public SceneGraphNode GetFirstChild()
        {
            return _firstChild;
        }

        /// <summary>
        /// Method: GetNextSibling
        /// Gets the node's next sibling.
        /// </summary>
        /// <returns>next sibling</returns>
        public SceneGraphNode GetNextSibling()
        {
            return _nextSibling;
        }

        /// <summary>
        /// Method: GetPreviousSibling
        /// Gets the node's previous sibling.
        /// </summary>
        /// <returns>previous sibling</returns>
        public SceneGraphNode GetPreviousSibling()
        {
            return _previousSibling;
        }

        /// <summary>
        /// Method: AddToListFront
        /// Adds a node to list as first child of parent node.
        /// </summary>
        /// <param name="node">node to add to list</param>
        public void AddToListFront(SceneGraphNode node)
        {
            node.RemoveFromList();
            node._previousSibling = null;
            if (_firstChild != null)
            {
                _firstChild._previousSibling = node;
            }
            node._nextSibling = _firstChild;
            node._parent = this;
            _firstChild = node;
        }

        /// <summary>
        /// Method: RemoveFromList
        /// Removes this node from the list.
        /// </summary>
        public void RemoveFromList()
        {
            // A null back link means this is a first child, so the owner's first-child pointer is
            // moved on. Otherwise the sibling before it is relinked past this node.
            if (_previousSibling == null)
            {
                if (_parent != null)
                {
                    _parent._firstChild = _nextSibling;
                    if (_nextSibling != null)
                    {
                        _nextSibling._previousSibling = null;
                        return;
                    }
                }
            }
            else
            {
                if (_nextSibling != null)
                {
                    _nextSibling._previousSibling = _previousSibling;
                }
                _previousSibling._nextSibling = _nextSibling;
            }
        }

        /// <summary>
        /// Method: ProcessNode
        /// Recurses the scene graph starting with this node and recursively
        /// processing all members of the tree from top to bottom.
        /// </summary>
        /// <param name="parentPosition">parent's translation</param>
        /// <param name="parentRotation">parent's orientation</param>
        public virtual void ProcessNode(Vector3 parentPosition, Quaternion parentRotation)
        {
            // Local position is rotated by the owner's rotation before the owner's world position
            // is added; the node's own rotation turns only what it holds.
            worldPosition.SetFromVector(localPosition);
            worldPosition.RotateByQuaternion(parentRotation);
            worldPosition.Add(parentPosition);
            worldRotation.SetFromQuat(localRotation);
            // The world rotation must be complete before the children run, because they receive it
            // as their parent orientation.
            worldRotation.Multiply(parentRotation);
            for (SceneGraphNode sceneGraphNode = _firstChild; sceneGraphNode != null; sceneGraphNode = sceneGraphNode._nextSibling)
            {
                sceneGraphNode.ProcessNode(worldPosition, worldRotation);
            }
            // Faces are emitted after all children, so children reach the face buffer before their
            // owner.
            TransformFacesToBuffer(RenderContext.Current.GetFaceBuffer(), RenderContext._projectionMatrix, 0);
        }

        /// <summary>
        /// Method: TransformFacesToBuffer
        /// Overridden in derived classes to handle object data transformations
        /// and rendering.
        /// </summary>
        public virtual void TransformFacesToBuffer(FaceBuffer faceBuffer, ProjectionMatrix matrix, int clipStatus)
        {
        }

        /// <summary>
        /// Method: LookAt
        /// Rotates the node so that its forward axis faces the given point.
        /// </summary>
        /// <param name="target">point in world coordinates to face</param>
        public void LookAt(Vector3 target)
        {
            // Works on a copy of the local rotation so that the forward and up axes come from the
            // orientation before the change.
            Quaternion quaternion = new Quaternion();
            quaternion.SetFromQuat(localRotation);
            Vector3 forward = new Vector3(0f, 0f, 1f);
            forward.RotateByQuaternion(quaternion);
            forward.Normalize();
            Vector3 up = new Vector3(0f, 1f, 0f);
            up.RotateByQuaternion(quaternion);
            Vector3 direction = new Vector3();
            GetAccumulatedPosition(direction);
            // The target argument is modified in place, so callers get back the normalised
            // direction instead of the point they passed in.
            target.Subtract(direction);
            target.Normalize();
            direction.SetFromVector(target);
            // The rotation from the current forward axis to the target direction is applied on top
            // of the local rotation.
            quaternion.SetFromVectors(forward, direction);
            localRotation.Multiply(quaternion);
        }

        /// <summary>
        /// Method: GetAccumulatedPosition
        /// Gets the node's position in world coordinates.
        /// </summary>
        public void GetAccumulatedPosition(Vector3 v)
        {
            v.SetFromVector(localPosition);
            // Walks the owner chain through _parent, applying each owner's local rotation
            // and then adding its position.
            for (SceneGraphNode sceneGraphNode = _parent; sceneGraphNode != null; sceneGraphNode = sceneGraphNode._parent)
            {
                v.RotateByQuaternion(sceneGraphNode.localRotation);
                v.Add(sceneGraphNode.localPosition);
            }
        }

        /// <summary>
        /// Method: GetAccumulatedRotation
        /// Gets the node's orientation in world coordinates.
        /// </summary>
        public void GetAccumulatedRotation(Quaternion q)
        {
            // Combines the local rotation with each owner's rotation in the same upward order as
            // GetAccumulatedPosition.
            q.SetFromQuat(localRotation);
            for (SceneGraphNode sceneGraphNode = _parent; sceneGraphNode != null; sceneGraphNode = sceneGraphNode._parent)
            {
                q.Multiply(sceneGraphNode.localRotation);
            }
        }
    }
}
