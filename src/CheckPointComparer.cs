using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Orders check point names numerically by the digits after the first six characters, so "xxxxxx10"
/// sorts after "xxxxxx9".
/// </summary>
internal class CheckPointComparer : IComparer<string>
{
	#region IComparer implementation.
	
	/// <summary>
	/// Compares two check point names by the number that follows their six-character prefix.
	/// </summary>
	/// <returns>
	/// A signed integer that indicates the relative values of x and y, as shown in the following table.
	/// Less than zero x is less than y. Zero x equals y. Greater than zero x is greater than y.
	/// </returns>
	/// <param name='x'>The first object to compare.</param>
	/// <param name='y'>The second object to compare.</param>
	public int Compare (string x, string y)
	{
		// Names shorter than six characters or with a non-numeric suffix throw from Substring or
		// int.Parse.
		int xx = int.Parse(x.Substring(6));
		int yy = int.Parse(y.Substring(6));
		
		return xx.CompareTo(yy);
	}
	
	#endregion
}
