using System;
using System.Collections.Generic;

/// <summary>
/// ForEach for any sequence (arrays, query results), called as items.ForEach(...) or
/// EnumerableExtensions.ForEach(items, ...).
/// </summary>
public static class EnumerableExtensions
{
	public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
	{
		foreach (T item in items)
			action(item);
	}

	public static void ForEach<T>(this IEnumerable<T> items, Action<T, int> action)
	{
		int i = 0;
		foreach (T item in items)
			action(item, i++);
	}
}
