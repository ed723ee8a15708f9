/*
 * Draws a flat textured quad facing the viewer at _offset from the node, sized by _size and
 * flagged transparent. ProcessNode updates the world transform, processes the children and
 * projects the quad's center through the shared projection matrix. It then clips the screen
 * rectangle while trimming texture coordinates and submits two triangles to the face buffer. With
 * a frame array, the texture advances by one frame on each call.
 */
using GarvoVan.apex8;
using GarvoVan.apex4;
using GarvoVan.apex10;

namespace GarvoVan.apex7
{
	public class LensFlareQuad : SceneGraphNode
	{
		public LensFlareQuad(ImagePixelBuffer image, float x, float y, float z, float size)
		{
			_size = size;
			// The texture span on both u and v is _halfWidth * 2, so the image width sets the
			// range for both axes.
			_halfWidth = image._width / 2;
			_offset = new Vector3(x, y, z);
			_faces = new Face[2];
			_vertices = new Vertex[4];
			_vertexData = new VertexData[4];
			for (int i = 0; i < 4; i++)
			{
				_vertices[i] = new Vertex();
				_vertexData[i] = new VertexData();
			}
			_material = new Material(5, image, null, null, null);
			// Vertices 0 to 3 are later set to top-left, top-right, bottom-right and bottom-left.
			// Both triangles share objects 0 and 2, so updating the four vertices moves the whole
			// quad.
			_faces[0] = new Face(_vertices[0], _vertices[1], _vertices[2], _vertexData[0], _vertexData[1], _vertexData[2]);
			_faces[1] = new Face(_vertices[0], _vertices[2], _vertices[3], _vertexData[0], _vertexData[2], _vertexData[3]);
			_faces[0].SetMaterial(_material);
			_faces[1].SetMaterial(_material);
			_faces[0].SetFlags(Face.FlagTransparent);
			_faces[1].SetFlags(Face.FlagTransparent);
			_frames = null;
		}

		public LensFlareQuad(ImagePixelBuffer[] frames, float x, float y, float z, float size)
			: this(frames, x, y, z, size, 0)
		{
		}

		public LensFlareQuad(ImagePixelBuffer[] frames, float x, float y, float z, float size, int startFrame)
		{
			_size = size;
			_halfWidth = frames[0]._width / 2;
			_offset = new Vector3(x, y, z);
			_faces = new Face[2];
			_vertices = new Vertex[4];
			_vertexData = new VertexData[4];
			for (int j = 0; j < 4; j++)
			{
				_vertices[j] = new Vertex();
				_vertexData[j] = new VertexData();
			}
			_material = new Material(5, frames[0], null, null, null);
			_faces[0] = new Face(_vertices[0], _vertices[1], _vertices[2], _vertexData[0], _vertexData[1], _vertexData[2]);
			_faces[1] = new Face(_vertices[0], _vertices[2], _vertices[3], _vertexData[0], _vertexData[2], _vertexData[3]);
			_faces[0].SetMaterial(_material);
			_faces[1].SetMaterial(_material);
			_faces[0].SetFlags(Face.FlagTransparent);
			_faces[1].SetFlags(Face.FlagTransparent);
			_frames = frames;
			_frameIndex = startFrame % frames.Length;
		}

		public override void ProcessNode(Vector3 position, Quaternion rotation)
		{
			if (_frames != null)
			{
				_material.SetTexture1(_frames[_frameIndex]);
				_frameIndex++;
				if (_frameIndex >= _frames.Length)
				{
					_frameIndex = 0;
				}
			}
			worldPosition.SetFromVector(localPosition);
			worldPosition.RotateByQuaternion(rotation);
			worldPosition.Add(position);
			// worldRotation becomes rotation × localRotation, following Quaternion.Multiply's
			// order.
			worldRotation.SetFromQuat(localRotation);
			worldRotation.Multiply(rotation);
			// Children run before the shared projection matrix is rebuilt, so whatever they leave
			// in it is replaced below.
			for (SceneGraphNode child = GetFirstChild(); child != null; child = child.GetNextSibling())
			{
				child.ProcessNode(worldPosition, worldRotation);
			}
			ProjectionMatrix projection = RenderContext._projectionMatrix;
			projection.SetDimensions(RenderContext.Current.GetWidth(), RenderContext.Current.GetHeight());
			projection.MultiplyByQuaternion(worldRotation);
			projection.Translate(worldPosition);
			projection.ConvertToProjectionMatrix();
			float centerX = 0f;
			float centerY = 0f;
			float left = 0f;
			float top = 0f;
			float depth = 0f;
			float right = 0f;
			float bottom = 0f;
			float px = _offset._x;
			float py = _offset._y;
			float pz = _offset._z;
			// Only the center is projected, in the row-vector form of Matrix44f; the corners are
			// offset from it by half the size times the projection's scale, keeping the quad
			// square to the view.
			centerX = px * projection.Elements[0, 0] + py * projection.Elements[1, 0] + pz * projection.Elements[2, 0] + projection.Elements[3, 0];
			centerY = px * projection.Elements[0, 1] + py * projection.Elements[1, 1] + pz * projection.Elements[2, 1] + projection.Elements[3, 1];
			float centerZ = px * projection.Elements[0, 2] + py * projection.Elements[1, 2] + pz * projection.Elements[2, 2] + projection.Elements[3, 2];
			left = centerX - _size / 2f * projection.GetScaleX();
			top = centerY - _size / 2f * projection.GetScaleY();
			depth = centerZ;
			// Quads at or beyond the far plane, or at or before the near plane, submit nothing on
			// this call.
			if (depth >= projection.GetClipSpaceFarPlane())
			{
				return;
			}
			if (depth <= projection.GetClipSpaceNearPlane())
			{
				return;
			}
			right = centerX + _size / 2f * projection.GetScaleX();
			bottom = centerY + _size / 2f * projection.GetScaleY();
			// With _halfWidth 32, depth 4 and left −8 on a 320-wide screen, x0 = −64 + 160 = 96.
			float scale = _halfWidth / depth;
			int x0 = (int)(left * scale + RenderContext.Current.GetWidth() / 2);
			int y0 = (int)(top * scale + RenderContext.Current.GetHeight() / 2);
			// These four checks reject a rectangle that lies entirely off one side of the screen.
			if (x0 >= RenderContext.Current.GetWidth())
			{
				return;
			}
			if (y0 >= RenderContext.Current.GetHeight())
			{
				return;
			}
			int x1 = (int)(right * scale + RenderContext.Current.GetWidth() / 2f);
			int y1 = (int)(bottom * scale + RenderContext.Current.GetHeight() / 2f);
			if (x1 < 0)
			{
				return;
			}
			if (y1 < 0)
			{
				return;
			}
			int unclippedX0 = x0;
			// A left edge below 0 is clipped, and u at vertices 0 and 3 starts at the hidden
			// fraction: x0 = −20, x1 = 60 and a span of 64 give 0.25 and u = 16.
			if (x0 < 0)
			{
				float fraction = (float)(-x0) / (float)(x1 - x0);
				_vertexData[0]._u = (int)(fraction * _halfWidth * 2f);
				_vertexData[3]._u = (int)(fraction * _halfWidth * 2f);
				x0 = 0;
			}
			else
			{
				_vertexData[0]._u = 0f;
				_vertexData[3]._u = 0f;
			}
			// With width 320, an unclipped x0 of 200 and x1 of 360, the fraction is 120 / 160 =
			// 0.75, so u at vertices 1 and 2 is 48 and x1 becomes 319.
			if (x1 > RenderContext.Current.GetWidth() - 1)
			{
				// The fraction is taken against the unclipped left edge, so it already includes
				// any u hidden on the left.
				float fraction = (float)(RenderContext.Current.GetWidth() - unclippedX0) / (float)(x1 - unclippedX0);
				_vertexData[1]._u = (int)(fraction * _halfWidth * 2f);
				_vertexData[2]._u = (int)(fraction * _halfWidth * 2f);
				x1 = RenderContext.Current.GetWidth() - 1;
			}
			else
			{
				_vertexData[1]._u = (int)_halfWidth * 2;
				_vertexData[2]._u = (int)_halfWidth * 2;
			}
			int unclippedY0 = y0;
			// Rows are clipped the same way, with v at vertices 0 and 1 for the top edge and at
			// vertices 2 and 3 for the bottom.
			if (y0 < 0)
			{
				float fraction = (float)(-y0) / (float)(y1 - y0);
				_vertexData[0]._v = (int)(fraction * _halfWidth * 2f);
				_vertexData[1]._v = (int)(fraction * _halfWidth * 2f);
				y0 = 0;
			}
			else
			{
				_vertexData[0]._v = 0f;
				_vertexData[1]._v = 0f;
			}
			if (y1 > RenderContext.Current.GetHeight() - 1)
			{
				float fraction = (float)(RenderContext.Current.GetHeight() - unclippedY0) / (float)(y1 - unclippedY0);
				_vertexData[2]._v = (int)(fraction * _halfWidth * 2f);
				_vertexData[3]._v = (int)(fraction * _halfWidth * 2f);
				y1 = RenderContext.Current.GetHeight() - 1;
			}
			else
			{
				_vertexData[2]._v = (int)_halfWidth * 2;
				_vertexData[3]._v = (int)_halfWidth * 2;
			}
			_vertices[0]._projectedX = x0;
			_vertices[0]._projectedY = y0;
			_vertices[1]._projectedX = x1;
			_vertices[1]._projectedY = y0;
			_vertices[2]._projectedX = x1;
			_vertices[2]._projectedY = y1;
			_vertices[3]._projectedX = x0;
			_vertices[3]._projectedY = y1;
			// All four corners share one depth value, since only the center was projected.
			int depth16 = projection.ComputeDepth16(depth);
			_vertices[3]._depth16 = depth16;
			_vertices[2]._depth16 = depth16;
			_vertices[1]._depth16 = depth16;
			_vertices[0]._depth16 = depth16;
			RenderContext.Current.GetFaceBuffer().AddFace(_faces[0]);
			RenderContext.Current.GetFaceBuffer().AddFace(_faces[1]);
		}


		private float _size;

		private float _halfWidth;

		private Vector3 _offset;

		private Face[] _faces;

		private Vertex[] _vertices;

		private VertexData[] _vertexData;

		private Material _material;

		private ImagePixelBuffer[] _frames;

		private int _frameIndex;
	}
}
