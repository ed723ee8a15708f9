/*
 * Carries the inherited point, normal and face pools through a frame: it offsets positions,
 * transforms and perspective-projects them, sorts faces into depth buckets and draws positive-area
 * faces as textured triangles. Each step feeds the next. TranslateVertices fills
 * _translatedPoints. TransformAndProject reads it, fills _projectedPoints and rewrites
 * _pointNormals. SortFacesByDepth then builds the bucket lists and face areas that RenderFaces
 * walks. ComputeVertexNormals also reads _projectedPoints, so it belongs after projection. AddFace
 * grows the face list, and BuildRotationFrames fills separate tables of rotation entries and
 * weights. The renderer and texture are static, so all instances share them.
 */
using System;

namespace GarvoVan.apex
{
	public class SurfaceMesh : PointPools
	{
		/// <summary>
		/// Assigning the static Renderer here means the most recently constructed mesh decides
		/// which renderer every instance draws through.
		/// </summary>
		public SurfaceMesh(GarvoVan.apex11.ITexturedRenderer renderer)
		{
			_centroid = new Tuple3f();
			Renderer = renderer;
			_triangle = new GarvoVan.apex12.TexturedColoredVertex[3];
			for (int i = 0; i < _triangle.Length; i++)
			{
				_triangle[i] = new GarvoVan.apex12.TexturedColoredVertex();
			}
		}

		/// <summary>
		/// Only the first _poolCursor points are shifted, and TransformAndProject reads this output
		/// rather than _pointPositions.
		/// </summary>
		public void TranslateVertices()
		{
			for (int i = 0; i < _poolCursor; i++)
			{
				_translatedPoints[i]._x = _pointPositions[i]._x + 0f;
				_translatedPoints[i]._y = _pointPositions[i]._y + -114f;
				_translatedPoints[i]._z = _pointPositions[i]._z + -240f;
			}
		}

		/// <summary>
		/// Normals go through the full matrix including its offset row, and _pointNormals is
		/// overwritten in place, so a second call transforms already transformed normals.
		/// </summary>
		public void TransformAndProject(FlatMatrix matrix, float scale)
		{
			for (int i = 0; i < _poolCursor; i++)
			{
				float x = matrix._m00 * _translatedPoints[i]._x + matrix._m10 * _translatedPoints[i]._y + matrix._m20 * _translatedPoints[i]._z + matrix._m30;
				float y = matrix._m01 * _translatedPoints[i]._x + matrix._m11 * _translatedPoints[i]._y + matrix._m21 * _translatedPoints[i]._z + matrix._m31;
				float z = matrix._m02 * _translatedPoints[i]._x + matrix._m12 * _translatedPoints[i]._y + matrix._m22 * _translatedPoints[i]._z + matrix._m32;
				float normalX = matrix._m00 * _pointNormals[i]._x + matrix._m10 * _pointNormals[i]._y + matrix._m20 * _pointNormals[i]._z + matrix._m30;
				float normalY = matrix._m01 * _pointNormals[i]._x + matrix._m11 * _pointNormals[i]._y + matrix._m21 * _pointNormals[i]._z + matrix._m31;
				float normalZ = matrix._m02 * _pointNormals[i]._x + matrix._m12 * _pointNormals[i]._y + matrix._m22 * _pointNormals[i]._z + matrix._m32;
				// Perspective factor of 1/600; a point with x = 600 gives perspectiveX = 1, so the
				// screen x becomes z + 200 after the depth offset of 100.
				float perspectiveX = x * 0.001666667f;
				float perspectiveY = y * 0.001666667f;
				z += 100f;
				_projectedPoints[i]._x = perspectiveX * z - x + 200f;
				// Screen y is centred on 112 as x is on 200; a point with y = 0 lands at exactly
				// 112 whatever its depth.
				_projectedPoints[i]._y = perspectiveY * z - y + 112f;
				_projectedPoints[i]._z = z;
				_pointNormals[i]._x = normalX;
				_pointNormals[i]._y = normalY;
				// The stored normal z gains the x and y components weighted by the same 1/600
				// perspective factors as the point.
				_pointNormals[i]._z = normalZ + normalY * perspectiveY + normalX * perspectiveX;
			}
		}

		/// <summary>
		/// Uses only the 3x3 part of the matrix, with no offset, and writes _transformedNormals
		/// without touching _pointNormals.
		/// </summary>
		public void TransformNormals(FlatMatrix matrix)
		{
			for (int i = 0; i < _poolCursor; i++)
			{
				_transformedNormals[i]._x = matrix._m00 * _pointNormals[i]._x + matrix._m10 * _pointNormals[i]._y + matrix._m20 * _pointNormals[i]._z;
				_transformedNormals[i]._y = matrix._m01 * _pointNormals[i]._x + matrix._m11 * _pointNormals[i]._y + matrix._m21 * _pointNormals[i]._z;
				_transformedNormals[i]._z = matrix._m02 * _pointNormals[i]._x + matrix._m12 * _pointNormals[i]._y + matrix._m22 * _pointNormals[i]._z;
				// A normal turned away keeps a z of 0 rather than going negative; for example, -5
				// becomes 0.
				if (_transformedNormals[i]._z < 0f)
				{
					_transformedNormals[i]._z = 0f;
				}
			}
		}

		/// <summary>
		/// Recomputes only the z component with no clamping, so x and y keep whatever an earlier
		/// TransformNormals left.
		/// </summary>
		public void TransformNormalZ(FlatMatrix matrix)
		{
			for (int i = 0; i < _poolCursor; i++)
			{
				_transformedNormals[i]._z = matrix._m02 * _pointNormals[i]._x + matrix._m12 * _pointNormals[i]._y + matrix._m22 * _pointNormals[i]._z;
			}
		}

		public void SortFacesByDepth()
		{
			// Every bucket head is reset to the empty marker before faces are inserted.
			for (int i = 0; i < 5000; i++)
			{
				_depthBuckets[i] = -1;
			}
			for (int j = 0; j < _faceCount; j++)
			{
				// Faces are bucketed by average depth offset by 250; buckets outside 0..4999 are
				// dropped, so a face whose average z falls below -250 or reaches 4750 is never
				// drawn. Each bucket is a singly linked list threaded through _nextInBucket with -1 as
				// terminator.
				int bucket = (int)(_projectedPoints[_faces[j]._vertexA]._z + _projectedPoints[_faces[j]._vertexB]._z + _projectedPoints[_faces[j]._vertexC]._z) / 3 + 250;
				// The cast applies to the summed depths before the integer division, which
				// truncates toward zero; depths 10, 20 and 30 give 60 / 3 + 250 = bucket 270.
				if (bucket >= 0 && bucket < 5000)
				{
					// Each face is pushed on the bucket's head, so within a bucket later faces
					// come first when walked.
					_faces[j]._nextInBucket = _depthBuckets[bucket];
					_depthBuckets[bucket] = j;
				}
			}
			// Areas are taken from projected coordinates, so this must run after
			// TransformAndProject fills _projectedPoints.
			ComputeFaceAreas();
		}

		/// <summary>
		/// Stores the z of the cross product of the two screen-space edges, twice the signed area,
		/// truncated to int; A(0,0), B(10,0), C(0,10) gives 100, and swapping B and C gives -100.
		/// </summary>
		public void ComputeFaceAreas()
		{
			for (int i = 0; i < _faceCount; i++)
			{
				float abX = _projectedPoints[_faces[i]._vertexB]._x - _projectedPoints[_faces[i]._vertexA]._x;
				float abY = _projectedPoints[_faces[i]._vertexB]._y - _projectedPoints[_faces[i]._vertexA]._y;
				float acX = _projectedPoints[_faces[i]._vertexC]._x - _projectedPoints[_faces[i]._vertexA]._x;
				float acY = _projectedPoints[_faces[i]._vertexC]._y - _projectedPoints[_faces[i]._vertexA]._y;
				_faceAreas[i] = (int)(abX * acY - abY * acX);
			}
		}

		public static float InverseSqrt(float value)
		{
			// An input of 0 yields positive infinity and a negative input yields NaN.
			return 1f / (float)Math.Sqrt(value);
		}

		/// <summary>
		/// Normals come from model-space positions, not projected ones, and are scaled to length
		/// 64; collinear vertices give zero length, an infinite scale and NaN components.
		/// </summary>
		public void ComputeFaceNormals()
		{
			for (int i = 0; i < _faceCount; i++)
			{
				float abX = _pointPositions[_faces[i]._vertexB]._x - _pointPositions[_faces[i]._vertexA]._x;
				float abY = _pointPositions[_faces[i]._vertexB]._y - _pointPositions[_faces[i]._vertexA]._y;
				float abZ = _pointPositions[_faces[i]._vertexB]._z - _pointPositions[_faces[i]._vertexA]._z;
				float acX = _pointPositions[_faces[i]._vertexC]._x - _pointPositions[_faces[i]._vertexA]._x;
				float acY = _pointPositions[_faces[i]._vertexC]._y - _pointPositions[_faces[i]._vertexA]._y;
				float acZ = _pointPositions[_faces[i]._vertexC]._z - _pointPositions[_faces[i]._vertexA]._z;
				_faceNormals[i]._x = abY * acZ - abZ * acY;
				_faceNormals[i]._y = -(abX * acZ - abZ * acX);
				_faceNormals[i]._z = abX * acY - abY * acX;
				float lengthSquared = _faceNormals[i]._x * _faceNormals[i]._x + _faceNormals[i]._y * _faceNormals[i]._y + _faceNormals[i]._z * _faceNormals[i]._z;
				float scale = 64f * (1f / (float)Math.Sqrt(lengthSquared));
				_faceNormals[i]._x = _faceNormals[i]._x * scale;
				_faceNormals[i]._y = _faceNormals[i]._y * scale;
				_faceNormals[i]._z = _faceNormals[i]._z * scale;
			}
		}

		public static void PlaceholderTriple(int i, int j, int k)
		{
		}

		public static void PlaceholderQuad(int i, int j, int k, int l)
		{
		}

		public void ValidateFaceCounts()
		{
			if (_faceCount <= 255)
			{
				int num = _faceCount;
			}
			for (int i = 0; i < _faceCount; i++)
			{
				if (_slotEndPos[i]._z > 0f)
				{
					float z = _slotEndPos[i]._z;
				}
			}
		}

		/// <summary>
		/// Builds per-vertex normals by summing the length-64 normals of every face using the
		/// vertex, taken from projected coordinates, then rescaling each sum to length 87. Two
		/// faces with normals (0,0,64) and (0,64,0) sum to (0,64,64), length about 90.5, which
		/// rescales to about (0,61.5,61.5). A vertex used by no face keeps a zero sum and becomes
		/// NaN.
		/// </summary>
		public void ComputeVertexNormals()
		{
			// One scratch tuple is reused for every face's normal.
			Tuple3f normal = new Tuple3f();
			for (int i = 0; i < _poolCursor; i++)
			{
				_pointNormals[i]._x = 0f;
				_pointNormals[i]._y = 0f;
				_pointNormals[i]._z = 0f;
			}
			for (int j = 0; j < _faceCount; j++)
			{
				int a = _faces[j]._vertexA;
				int b = _faces[j]._vertexB;
				int c = _faces[j]._vertexC;
				float abX = _projectedPoints[b]._x - _projectedPoints[a]._x;
				float abY = _projectedPoints[b]._y - _projectedPoints[a]._y;
				float abZ = _projectedPoints[b]._z - _projectedPoints[a]._z;
				float acX = _projectedPoints[c]._x - _projectedPoints[a]._x;
				float acY = _projectedPoints[c]._y - _projectedPoints[a]._y;
				float acZ = _projectedPoints[c]._z - _projectedPoints[a]._z;
				normal._x = abY * acZ - abZ * acY;
				normal._y = -(abX * acZ - abZ * acX);
				normal._z = abX * acY - abY * acX;
				float lengthSquared = normal._x * normal._x + normal._y * normal._y + normal._z * normal._z;
				float scale = 64f * (1f / (float)Math.Sqrt(lengthSquared));
				normal._x *= scale;
				normal._y *= scale;
				normal._z *= scale;
				_pointNormals[a]._x += normal._x;
				_pointNormals[b]._x += normal._x;
				_pointNormals[c]._x += normal._x;
				_pointNormals[a]._y += normal._y;
				_pointNormals[b]._y += normal._y;
				_pointNormals[c]._y += normal._y;
				_pointNormals[a]._z += normal._z;
				_pointNormals[b]._z += normal._z;
				_pointNormals[c]._z += normal._z;
			}
			for (int k = 0; k < _poolCursor; k++)
			{
				float lengthSquared = _pointNormals[k]._x * _pointNormals[k]._x + _pointNormals[k]._y * _pointNormals[k]._y + _pointNormals[k]._z * _pointNormals[k]._z;
				float scale = 87f * (1f / (float)Math.Sqrt(lengthSquared));
				_pointNormals[k]._x *= scale;
				_pointNormals[k]._y *= scale;
				_pointNormals[k]._z *= scale;
			}
		}

		/// <summary>
		/// Fills 16 sets of frames with three random per-axis factors each. Layer 1 starts at
		/// identity and rotates by steps that start at 3 times each factor and shrink by 0.96 per
		/// frame. Layer 0 starts at identity at index 63 and works down with negated angles, and
		/// its step sizes grow by about 1/0.96, so they retrace layer 1's steps in reverse order.
		/// </summary>
		public void BuildRotationFrames()
		{
			FlatMatrix flatMatrix = new FlatMatrix();
			for (int i = 0; i < 16; i++)
			{
				float num = Program.MathRandom();
				num = 1f - num / 16384f;
				float num2 = Program.MathRandom();
				num2 = 1f - num2 / 16384f;
				float num3 = Program.MathRandom();
				num3 = 1f - num3 / 16384f;
				FlatMatrix.SetIdentity(flatMatrix);
				float num4 = 3f;
				for (int j = 0; j < 64; j++)
				{
					// Only the six entries that produce x and y in TransformAndProject's
					// convention are kept; the z row and offsets are dropped.
					_cells[1, j, i].M00 = flatMatrix._m00;
					_cells[1, j, i].M10 = flatMatrix._m10;
					_cells[1, j, i].M20 = flatMatrix._m20;
					_cells[1, j, i].M01 = flatMatrix._m01;
					_cells[1, j, i].M11 = flatMatrix._m11;
					_cells[1, j, i].M21 = flatMatrix._m21;
					FlatMatrix.RotateX(flatMatrix, num * num4);
					FlatMatrix.RotateY(flatMatrix, num2 * num4);
					FlatMatrix.RotateZ(flatMatrix, num3 * num4);
					// Skipping the last shrink leaves num4 at the smallest step used, which the
					// reverse loop then starts from.
					if (j < 63)
					{
						num4 *= 0.96f;
					}
				}
				FlatMatrix.SetIdentity(flatMatrix);
				for (int k = 63; k >= 0; k--)
				{
					_cells[0, k, i].M00 = flatMatrix._m00;
					_cells[0, k, i].M10 = flatMatrix._m10;
					_cells[0, k, i].M20 = flatMatrix._m20;
					_cells[0, k, i].M01 = flatMatrix._m01;
					_cells[0, k, i].M11 = flatMatrix._m11;
					_cells[0, k, i].M21 = flatMatrix._m21;
					FlatMatrix.RotateX(flatMatrix, 0f - num * num4);
					FlatMatrix.RotateY(flatMatrix, 0f - num2 * num4);
					FlatMatrix.RotateZ(flatMatrix, 0f - num3 * num4);
					num4 *= 1.041667f;
				}
			}
			// Layer 1 weights are a running sum starting at 0 whose increment begins at 0.07 and
			// shrinks by 0.95 each step: 0, 0.07, 0.1365 and so on.
			float num5 = 0f;
			float num6 = 0.07f;
			int num7;
			for (num7 = 0; num7 < 64; num7++)
			{
				_cellWeights[1, num7] = num5;
				num5 += num6;
				num6 *= 0.95f;
			}
			// The loop leaves num7 at 64, so this reads the last weight, about 1.34; layer 0 then
			// runs from that value down to 0.
			float num8 = _cellWeights[1, num7 - 1];
			for (int l = 0; l < 64; l++)
			{
				_cellWeights[0, l] = num8 - _cellWeights[1, l];
			}
		}

		/// <summary>
		/// Walks buckets from the highest index downward and skips empty ones, so faces with larger
		/// average z are drawn first and nearer-bucket faces cover them.
		/// </summary>
		public void RenderFaces(int fromNormals)
		{
			for (int j = 4999; j > 0; j--)
			{
				while (j > 0 && _depthBuckets[j] == -1)
				{
					j--;
				}
				int idx = _depthBuckets[j];
				while (idx != -1 && j < 5000)
				{
					// Only positive area, meaning one winding direction, is drawn; zero-area and
					// opposite-wound faces are skipped.
					if (_faceAreas[idx] > 0)
					{
						Tuple3f tuple3f = _projectedPoints[_faces[idx]._vertexA];
						Tuple3f tuple3f2 = _projectedPoints[_faces[idx]._vertexB];
						Tuple3f tuple3f3 = _projectedPoints[_faces[idx]._vertexC];
						Tuple3f tuple3f4;
						Tuple3f tuple3f5;
						Tuple3f tuple3f6;
						// A nonzero fromNormals takes texture coordinates from vertex normals; 0
						// uses the translated positions instead.
						if (fromNormals != 0)
						{
							tuple3f4 = _pointNormals[_faces[idx]._vertexA];
							tuple3f5 = _pointNormals[_faces[idx]._vertexB];
							tuple3f6 = _pointNormals[_faces[idx]._vertexC];
						}
						else
						{
							tuple3f4 = _translatedPoints[_faces[idx]._vertexA];
							tuple3f5 = _translatedPoints[_faces[idx]._vertexB];
							tuple3f6 = _translatedPoints[_faces[idx]._vertexC];
						}
						// Screen positions are truncated to int. Texture coordinates are offset by
						// 128, so a length-87 normal component of -87 gives u = 41 and +87 gives
						// 215.
						_triangle[0]._posX = (int)tuple3f._x;
						_triangle[0]._posY = (int)tuple3f._y;
						_triangle[0]._u = (int)tuple3f4._x + 128;
						_triangle[0]._v = (int)tuple3f4._y + 128;
						_triangle[1]._posX = (int)tuple3f2._x;
						_triangle[1]._posY = (int)tuple3f2._y;
						_triangle[1]._u = (int)tuple3f5._x + 128;
						_triangle[1]._v = (int)tuple3f5._y + 128;
						_triangle[2]._posX = (int)tuple3f3._x;
						_triangle[2]._posY = (int)tuple3f3._y;
						_triangle[2]._u = (int)tuple3f6._x + 128;
						_triangle[2]._v = (int)tuple3f6._y + 128;
						// The same three-vertex array is overwritten and passed for every face.
						Renderer.DrawTexturedTriangle(_texture, _triangle);
					}
					idx = _faces[idx]._nextInBucket;
				}
			}
		}

		/// <summary>
		/// Averages projected points into the shared _centroid object, so an earlier returned
		/// reference changes on the next call; with _poolCursor at 0 each component is 0/0, NaN.
		/// </summary>
		public Tuple3f ComputeCentroid()
		{
			float sumX = 0f;
			float sumY = 0f;
			float sumZ = 0f;
			for (int i = 0; i < _poolCursor; i++)
			{
				sumX += _projectedPoints[i]._x;
				sumY += _projectedPoints[i]._y;
				sumZ += _projectedPoints[i]._z;
			}
			_centroid._x = sumX / (float)_poolCursor;
			_centroid._y = sumY / (float)_poolCursor;
			_centroid._z = sumZ / (float)_poolCursor;
			return _centroid;
		}

		/// <summary>
		/// Counts each unordered pair of exactly equal positions once, so three identical points
		/// add 3. The stored maximum only grows across calls.
		/// </summary>
		public void UpdateMaxCoincidentVertices()
		{
			int num = 0;
			for (int i = 0; i < _poolCursor; i++)
			{
				for (int j = i + 1; j < _poolCursor; j++)
				{
					if (_pointPositions[j]._x == _pointPositions[i]._x && _pointPositions[j]._y == _pointPositions[i]._y && _pointPositions[j]._z == _pointPositions[i]._z)
					{
						num++;
					}
				}
			}
			if (_maxCoincidentVertices < num)
			{
				_maxCoincidentVertices = num;
			}
		}

		/// <summary>
		/// Counts how many face corners reference each vertex and keeps the largest count ever
		/// seen.
		/// </summary>
		public void UpdateMaxFacesPerVertex()
		{
			for (int i = 0; i < _poolCursor; i++)
			{
				int num = 0;
				for (int j = 0; j < _faceCount; j++)
				{
					if (_faces[j]._vertexA == i)
					{
						num++;
					}
					if (_faces[j]._vertexB == i)
					{
						num++;
					}
					if (_faces[j]._vertexC == i)
					{
						num++;
					}
				}
				if (_maxFacesPerVertex < num)
				{
					_maxFacesPerVertex = num;
				}
			}
		}

		/// <summary>
		/// Returns 0 for exactly equal positions and 1 otherwise; it is never negative, so it gives
		/// equality only, not an ordering.
		/// </summary>
		public int CompareVertices(int i, int j)
		{
			int result = 1;
			if (_pointPositions[i]._x == _pointPositions[j]._x && _pointPositions[i]._y == _pointPositions[j]._y && _pointPositions[i]._z == _pointPositions[j]._z)
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Faces repeating a vertex index are dropped without notice. The alpha value keeps only
		/// its low eight bits, so 300 is stored as 44.
		/// </summary>
		public void AddFace(int swap, int a, int b, int c, int alpha)
		{
			if (a != b && b != c && a != c)
			{
				// A nonzero swap exchanges the first two vertices, which reverses the winding
				// and the sign of the face area.
				if (swap != 0)
				{
					_faces[_faceCount]._vertexA = b;
					_faces[_faceCount]._vertexB = a;
				}
				else
				{
					_faces[_faceCount]._vertexA = a;
					_faces[_faceCount]._vertexB = b;
				}
				_faces[_faceCount]._vertexC = c;
				_faces[_faceCount]._slotAlpha = (byte)alpha;
				_faceCount++;
			}
		}

		public static int IndexFirst = 0;

		public static int IndexSecond = 1;

		public static int IndexThird = 2;

		/// <summary>
		/// Only ever raised, by UpdateMaxFacesPerVertex.
		/// </summary>
		private int _maxFacesPerVertex;

		/// <summary>
		/// Only ever raised, by UpdateMaxCoincidentVertices.
		/// </summary>
		private int _maxCoincidentVertices;

		/// <summary>
		/// Reused as the return value of every ComputeCentroid call.
		/// </summary>
		private Tuple3f _centroid;

		public static GarvoVan.apex11.ITexturedRenderer Renderer;

		/// <summary>
		/// Scratch triangle that RenderFaces refills for each face before the draw call.
		/// </summary>
		private GarvoVan.apex12.TexturedColoredVertex[] _triangle;

		/// <summary>
		/// Static, so every instance draws its faces with this same texture.
		/// </summary>
		public static GarvoVan.apex12.TextureImage _texture;
	}
}
