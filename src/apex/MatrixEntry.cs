/*
 * Plain holder for six public float matrix entries, all starting at zero.
 */
namespace GarvoVan.apex
{
	public class MatrixEntry
	{
		public float M00;

		public float M10;

		public float M20;

		public float M01;

		public float M11;

		public float M21;

		public MatrixEntry()
		{
		}
	}
}
