using System;
using System.Reflection;

namespace Valvabex.Generics
{
	/// <summary>
	/// Property-based value-equality collections
	/// </summary>
	public class ValueObject<T> : IEquatable<T>
		where T : ValueObject<T>
	{
		/// <summary>
		/// Compares every public instance property of the runtime type, read by reflection.
		/// Properties that are null on both sides count as equal.
		/// </summary>
		public bool Equals(T other)
		{
			if (other == null)
				return false;

			//get runtime properties via reflection
			PropertyInfo[] _Properties = GetType().GetProperties();

			bool _Result = true;
			//check each runtime property
			foreach (var _Prop in _Properties)
			{
				var _ObjectA = _Prop.GetValue(this, null);
				var _ObjectB = _Prop.GetValue(other, null);

				//xor with nulls
				if (_ObjectA == null ^ _ObjectB == null)
				{

					_Result = false;
					break;
				}

				//not equal
				if (_ObjectA != null && !_ObjectA.Equals (_ObjectB))
				{
					_Result = false;
					break;
				}
			}

			return _Result;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			//safe cast
			ValueObject<T> _CastObj = obj as ValueObject<T>;
			return _CastObj != null && Equals((T)_CastObj);
		}

		public override int GetHashCode()
		{
			//get properties runtime via reflection
			PropertyInfo[] _Runtime =  GetType().GetProperties();
			// The hash starts at 17 and adds each non-null property hash as r * 23 + h. One
			// property hashing to 5 gives 17 * 23 + 5 = 396. Overflow wraps in the default
			// unchecked context.
			int _Result = 17;

			//compute hashcode of runtime properties
			foreach (var _Property in _Runtime)
			{
				var _Value = _Property.GetValue(this, null);
				// Nulls are skipped, so objects equal under Equals hash alike.
				if (_Value != null)
					_Result = _Result * 23 + _Value.GetHashCode();
			}

			return _Result;
		}

		public static bool operator ==(ValueObject<T> objA, ValueObject<T> objB)
		{
			//same reference of objA
			if (Object.ReferenceEquals(objA, objB))
				return true;

			//if only one of them is null, they are not equal
			if (((object)objA == null) || ((object)objB == null))
				return false;

			//else compare
			return objA.Equals(objB);
		}
        
		public static bool operator !=(ValueObject<T> objA, ValueObject<T> objB)
		{
			return !(objA == objB);
		}
	} // value object
}
