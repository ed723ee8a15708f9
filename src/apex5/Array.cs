/*
 * Keeps a pool of preallocated objects from the virtual AllocateElement, with _elementCount
 * marking how many are in use. Clear only resets the count, so the pooled objects are reused.
 */
namespace GarvoVan.apex5
{
	public class Array
	{
		public Array(int capacity, int expansionSize)
		{
			// Expansion sizes of 10 or less become 10.
			if (expansionSize <= 10) expansionSize = 10;
			_elementCount = 0;
			_capacity = capacity;
			_expansionSize = expansionSize;
			_elements = new object[capacity];
			for (int index = 0; index < capacity; index++)
			{
				_elements[index] = AllocateElement();
			}
		}

		public int GetElementCount()
		{
			return _elementCount;
		}

		public object GetElement(int i)
		{
			return _elements[i];
		}

		public void Clear()
		{
			_elementCount = 0;
		}

		/// <summary>
		/// When _elementCount equals the old capacity, the copied elements plus the _expansionSize
		/// new ones fill every slot.
		/// </summary>
		protected void Grow()
		{
			_capacity += _expansionSize;
			object[] oldElements = _elements;
			_elements = new object[_capacity];
			for (int j = 0; j < _elementCount; j++)
			{
				_elements[j] = oldElements[j];
			}
			for (int k = 0; k < _expansionSize; k++)
			{
				_elements[_elementCount + k] = AllocateElement();
			}
		}

		public virtual object AllocateElement()
		{
			return new object();
		}

		protected int _elementCount;

		protected int _capacity;

		protected int _expansionSize;

		protected object[] _elements;
	}
}
