/*
 * Randomizes sequences by ordering on a new Guid per element; picking takes the first count of
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRen.ObjectExtra
{
	public static class IEnumerableExtension
	{
		public static T PickRandom< T >( this IEnumerable< T > value )
		{
			// Single throws when the sequence is empty.
			return value.PickRandom( 1 ).Single();
		}
		public static IEnumerable< T > PickRandom< T >( this IEnumerable< T > value, int count )
		{
			return value.Shuffle().Take( count );
		}
		public static IEnumerable< T > Shuffle< T >( this IEnumerable< T > value )
		{
			return value.OrderBy( x => Guid.NewGuid() );
		}
	}
}
