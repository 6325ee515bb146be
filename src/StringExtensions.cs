/*
 * Adds a case-insensitive, culture-independent substring test to strings.
 */
using UnityEngine;
using System;

public static class StringExtensions
{
	public static bool ContainsIgnoreCase(this string source, string toCheck)
	{
		return source.IndexOf(toCheck, StringComparison.OrdinalIgnoreCase) >= 0;
	}
}
