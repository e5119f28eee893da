/*
 * A list over a reusable array, where size counts the live items at the front of the array.
 * Removals reset the freed slots to default, and Clear keeps the array while Release drops it.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A growable list whose storage stays allocated between uses; size is the count of live items.
/// Shuffle draws from MyRandom, so lockstep peers shuffle alike.
/// </summary>
public class MFList<T>
{
	public T[] buffer;
	public int size = 0;

	/// <summary>
	/// There is no check against size: an index between size and the array's length reads a cleared
	/// slot, and before the first Add the array is null.
	/// </summary>
	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Add(T item)
	{
		// The array starts at 32 and doubles when full, so the 33rd Add copies the items into a
		// new array of 64.
		if (buffer == null || size == buffer.Length)
		{
			T[] newBuffer = new T[buffer == null ? 32 : buffer.Length * 2];
			if (buffer != null) System.Array.Copy(buffer, newBuffer, size);
			buffer = newBuffer;
		}
		buffer[size++] = item;
	}

	public void Insert(int index, T item)
	{
		// Add grows the array and raises size, then the tail shifts one place right; index must
		// lie within 0 to size-1 of the count before the call.
		Add(item);
		System.Array.Copy(buffer, index, buffer, index + 1, size - 1 - index);
		buffer[index] = item;
	}

	public int IndexOf(T item)
	{
		return buffer == null ? -1 : System.Array.IndexOf(buffer, item, 0, size);
	}

	public bool Contains(T item)
	{
		return IndexOf(item) >= 0;
	}

	public bool Remove(T item)
	{
		int index = IndexOf(item);
		if (index < 0) return false;
		RemoveAt(index);
		return true;
	}

	public void RemoveAt(int index)
	{
		if (index < 0 || index >= size) return;
		size--;
		System.Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	// Removes without keeping the order: the last item takes the removed one's place.
	public bool FastRemove(T item)
	{
		int index = IndexOf(item);
		if (index < 0) return false;
		FastRemoveAt(index);
		return true;
	}

	public void FastRemoveAt(int index)
	{
		if (index < 0 || index >= size) return;
		size--;
		buffer[index] = buffer[size];
		buffer[size] = default(T);
	}

	public T Pop()
	{
		if (size == 0) return default(T);
		T item = buffer[--size];
		buffer[size] = default(T);
		return item;
	}

	public void Clear()
	{
		if (buffer != null) System.Array.Clear(buffer, 0, size);
		size = 0;
	}

	public void Release()
	{
		size = 0;
		buffer = null;
	}

	public void Shuffle()
	{
		Shuffle(1);
	}

	public void Shuffle(int times)
	{
		for (int t = 0; t < times; t++)
		{
			// Each pass walks from the last item down, swapping it with the item at an index drawn
			// by MyRandom.Range(0, i), so every pass makes size-1 draws.
			for (int i = size - 1; i > 0; i--)
			{
				int j = MyRandom.Range(0, i);
				T tmp = buffer[i];
				buffer[i] = buffer[j];
				buffer[j] = tmp;
			}
		}
	}

	public ArrayList ToArrayList()
	{
		ArrayList result = new ArrayList();
		for (int i = 0; i < size; i++) result.Add(buffer[i]);
		return result;
	}
}
