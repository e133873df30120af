/*
 * Serializable pair of public fields with value equality: Equals, == and the hash all compare both
 * items through their default equality comparers.
 */
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Tuple<T1, T2>
{
	public T1 first;
	public T2 second;

	private static readonly IEqualityComparer Item1Comparer = EqualityComparer<T1>.Default;
	private static readonly IEqualityComparer Item2Comparer = EqualityComparer<T2>.Default;

	public Tuple(T1 first, T2 second)
	{
		this.first = first;
		this.second = second;
	}

	public override string ToString()
	{
		return string.Format("<{0}, {1}>", first, second);
	}

	public override int GetHashCode()
	{
		// The hash is (17*23 + h1)*23 + h2, wrapping on overflow in the default unchecked context;
		// with h1 = 1 and h2 = 2 the result is 9018.
		int hash = 17;
		hash = hash * 23 + Item1Comparer.GetHashCode(first);
		hash = hash * 23 + Item2Comparer.GetHashCode(second);
		return hash;
	}

	public override bool Equals(object obj)
	{
		// Null, or any object that is not a Tuple of the same type parameters, compares unequal.
		Tuple<T1, T2> other = obj as Tuple<T1, T2>;
		if (object.ReferenceEquals(other, null))
		{
			return false;
		}
		return Item1Comparer.Equals(first, other.first) && Item2Comparer.Equals(second, other.second);
	}

	private static bool IsNull(object obj)
	{
		return object.ReferenceEquals(obj, null);
	}

	public static bool operator ==(Tuple<T1, T2> a, Tuple<T1, T2> b)
	{
		// Two nulls are equal, one null is unequal, and only two non-null pairs reach the item
		// comparison.
		if (IsNull(a) && !IsNull(b))
		{
			return false;
		}
		if (!IsNull(a) && IsNull(b))
		{
			return false;
		}
		if (IsNull(a) && IsNull(b))
		{
			return true;
		}
		return Item1Comparer.Equals(a.first, b.first) && Item2Comparer.Equals(a.second, b.second);
	}

	public static bool operator !=(Tuple<T1, T2> a, Tuple<T1, T2> b)
	{
		return !(a == b);
	}
}
