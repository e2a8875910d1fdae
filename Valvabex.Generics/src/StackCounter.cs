/*
 * Keeps one counter per id and a stack of active ids; Increment and Count act on the id on top of
 * the stack.
 */
using System;
using System.Collections.Generic;

namespace Valvabex.Generics
{
	/// <summary>
	/// Allows chained counters
	/// </summary>
	public class StackCounter
	{
		private readonly Dictionary<string, int> m_table = new Dictionary<string, int>();
		private readonly Stack<string> m_idStack = new Stack<string>();

		/// <param name="id"></param>
		public void Start(string id)
		{
			Validations.NotNullNorEmpty(id, "id");
			Validations.IsTrue(false == m_idStack.Contains(id), "id already exists");

			m_idStack.Push(id);

			// A counter outlives End, so starting the same id again later resumes its previous
			// count instead of zero.
			if (false == m_table.ContainsKey(id))
			{
				m_table.Add(id, 0);
			}
		}

		public void End()
		{
			m_idStack.Pop();
		}

		public void Increment()
		{
			// With no started id, Peek throws InvalidOperationException.
			string id = m_idStack.Peek();
			int counter = m_table[id];
			++counter;

			m_table[id] = counter;
		}

		public int Count
		{
			get
			{
				if (0 == m_idStack.Count) return 0;

				string id = m_idStack.Peek();
				return m_table[id];
			}
		}
	}
}
