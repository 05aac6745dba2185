/*
 * Stores two values in either order: a pair and its swapped copy compare equal and hash the same.
 */
using UnityEngine;

public struct UnorderedPair<T>
{
	public T Item1;
	public T Item2;

	public UnorderedPair (T item1, T item2)
	{
		Item1 = item1;
		Item2 = item2;
	}

	public override int GetHashCode ()
	{
		// Addition ignores order, so (a, b) and (b, a) get the same hash, and a null item adds 0.
		return (Item1 == null ? 0 : Item1.GetHashCode ()) + (Item2 == null ? 0 : Item2.GetHashCode ());
	}

	public override bool Equals (object other)
	{
		if (other is UnorderedPair<T>)
		{
			return this == (UnorderedPair<T>) other;
		} else
		{
			return false;
		}
	}

	public bool Equals (UnorderedPair<T> other)
	{
		return this == other;
	}

	public static bool operator == (UnorderedPair<T> a, UnorderedPair<T> b)
	{
		// Matches items either in place or crossed over.
		return (Equals(a.Item1, b.Item1) && Equals(a.Item2, b.Item2)) || (Equals(a.Item1, b.Item2) && Equals(a.Item2, b.Item1));
	}

	public static bool operator != (UnorderedPair<T> a, UnorderedPair<T> b)
	{
		return !(a == b);
	}
}
