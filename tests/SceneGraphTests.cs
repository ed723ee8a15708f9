/*
 * Checks SceneGraphNode's child-list linking, the world positions RenderScene computes for a node
 * and its child, and LookAt on an already rotated node. QuarterTurn builds a rotation of 1.570796
 * radians about an axis, and AssertNear compares vectors to three decimal places.
 */
using GarvoVan.apex10;
using GarvoVan.apex4;
using GarvoVan.apex8;
using Xunit;

namespace GarvoVan.Tests
{
    public class SceneGraphTests
    {
        private static Quaternion QuarterTurn(Vector3 axis)
        {
            var rotation = new Quaternion();
            rotation.FromAngleAxis(axis, 1.570796f);
            return rotation;
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected._x, actual._x, 3);
            Assert.Equal(expected._y, actual._y, 3);
            Assert.Equal(expected._z, actual._z, 3);
        }

        [Fact]
        public void AddToListFront_MovedNodeCanBeRemovedFromItsNewList()
        {
            SceneGraphNode oldOwner = new SceneGraphNode(), newOwner = new SceneGraphNode();
            SceneGraphNode moved = new SceneGraphNode(), stays = new SceneGraphNode();
            oldOwner.AddToListFront(moved);
            oldOwner.AddToListFront(stays);

            // moved is still linked into oldOwner's list here. The asserts require that, after its
            // removal, neither list still reaches it.
            newOwner.AddToListFront(moved);
            moved.RemoveFromList();

            Assert.Null(newOwner.GetFirstChild());
            Assert.Same(stays, oldOwner.GetFirstChild());
            Assert.Null(stays.GetNextSibling());
        }

        [Fact]
        public void ProcessNode_PlacesNodesWhereTheirOwnersPutThem()
        {
            var stage = new DemoStage();
            var turn = QuarterTurn(new Vector3(0f, 0f, 1f));
            var mesh = new MeshNode(new Vector3(10f, 0f, 0f), turn, new TriMeshData("data/objects/apextorus.tmd", 5, new ImagePixelBuffer(256, 256), null, null, null, 1));
            var child = new SceneGraphNode(new Vector3(5f, 0f, 0f), turn);
            mesh.AddToListFront(child);

            // The camera stands at the origin, so view space is world space. A node's own
            // rotation turns what it holds, not where it stands.
            stage.SceneGraph.ActiveViewport.RenderScene(mesh);

            AssertNear(new Vector3(10f, 0f, 0f), mesh.worldPosition);
            // A quarter turn about z takes the child's (5, 0, 0) to (0, 5, 0), which is added to
            // the mesh's (10, 0, 0).
            AssertNear(new Vector3(10f, 5f, 0f), child.worldPosition);
        }

        [Fact]
        public void LookAt_TurnsARotatedNodeToFaceTheTarget()
        {
            var node = new SceneGraphNode(new Vector3(), QuarterTurn(new Vector3(0f, 1f, 0f)));

            node.LookAt(new Vector3(0f, 3f, 4f));

            var forward = new Vector3(0f, 0f, 1f);
            forward.RotateByQuaternion(node.GetLocalRotation());
            // The target lies 5 away, so the unit direction is (0, 3/5, 4/5), and the starting
            // turn about y must not survive.
            AssertNear(new Vector3(0f, 0.6f, 0.8f), forward);
        }
    }
}
