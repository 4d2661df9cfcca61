// Stand-in for Java.Util.IEnumeration of Mono.Android: a one-way walk over Java objects.
using System;
using System.Collections.Generic;

namespace Java.Util
{
	public interface IEnumeration : IDisposable
	{
		bool HasMoreElements { get; }
		Java.Lang.Object NextElement ();
	}

	sealed class ListEnumeration : Java.Lang.Object, IEnumeration
	{
		readonly IList<Java.Lang.Object> _items;
		int _next;

		internal ListEnumeration (IList<Java.Lang.Object> items) { _items = items; }

		public bool HasMoreElements => _next < _items.Count;

		public Java.Lang.Object NextElement ()
		{
			// Past the end this throws InvalidOperationException, not Java's
			// NoSuchElementException.
			if (_next >= _items.Count)
				throw new InvalidOperationException ("NoSuchElementException");
			return _items [_next++];
		}
	}
}
