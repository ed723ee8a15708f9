namespace GarvoVan.apex8
{
    /// <summary>
    /// Class: ProjectionInfo
    /// Implements the information on perspective view for the scene
    /// This class is a scene graph node.
    /// </summary>
    public class ProjectionInfo : SceneGraphNode
    {
        //
        // Standard Projection Values
        //
        private float _nearPlane;
        private float _farPlane;
        private float _FOV;

        /// <summary>
        /// Constructor: ProjectionInfo
        /// Creates a <c>ProjectionInfo</c> object describing the projection matrix
        /// </summary>
        /// <param name="nearPlane">near plane</param>
        /// <param name="farPlane">far plane</param>
        /// <param name="FOV">field of view angle</param>
        public ProjectionInfo(float nearPlane, float farPlane, float FOV)
        {
            _nearPlane = nearPlane;
            _farPlane = farPlane;
            _FOV = FOV;
        }

        /// <summary>
        /// Method: GetNearPlane()
        /// </summary>
        /// <returns>Projection near plane.</returns>
        public float GetNearPlane()
        {
            return _nearPlane;
        }

        /// <summary>
        /// Method: GetFarPlane()
        /// </summary>
        /// <returns>Projection far plane.</returns>
        public float GetFarPlane()
        {
            return _farPlane;
        }

        /// <summary>
        /// Method: GetFOV()
        /// </summary>
        /// <returns>Projection FOV</returns>
        public float GetFOV()
        {
            return _FOV;
        }

        /// <summary>
        /// Method: SetNearPlane()
        /// Sets the projection near plane.
        /// </summary>
        public void SetNearPlane(float nearPlane)
        {
            _nearPlane = nearPlane;
        }

        /// <summary>
        /// Method: SetFarPlane()
        /// Sets the projection far plane.
        /// </summary>
        public void SetFarPlane(float farPlane)
        {
            _farPlane = farPlane;
        }

        /// <summary>
        /// Method: SetFOV()
        /// Sets the projection field of view.
        /// </summary>
        public void SetFOV(float FOV)
        {
            _FOV = FOV;
        }
    }
}
