/*
 * Holds a 15 by 15 grid of MarchingCube objects, all created by the constructor.
 */
namespace GarvoVan.apex
{
	public class CubeGrid
	{
		public CubeGrid()
		{
			_cubes = new MarchingCube[15, 15];
			for (int i = 0; i < 15; i++)
			{
				for (int j = 0; j < 15; j++)
				{
					_cubes[i, j] = new MarchingCube();
				}
			}
		}

		public MarchingCube[,] _cubes;
	}
}
