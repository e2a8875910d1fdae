using System.Collections.Generic;

namespace Valvabex.Generics.Collections
{
	/// <summary>
	/// Walks a sequence from its first item: Current holds the first item from construction,
	/// MoveNext steps to the next one and returns false once past the last
	/// </summary>
	public class Iterator<T>
	{
		private readonly IEnumerator<T> m_Enumerator;

		public Iterator(IEnumerable<T> Items)
		{
			m_Enumerator = Items.GetEnumerator();
			m_Enumerator.MoveNext();
		}

		public T Current
		{
			get { return m_Enumerator.Current; }
		}

		public bool MoveNext()
		{
			return m_Enumerator.MoveNext();
		}
	}
}
