using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.ServiceModel;

namespace Valvabex.Generics
{
	public static class CallStack
	{
		/// <summary>
		/// Find the type containing the caller method, from a list of possible types
		/// </summary>
		/// <param name="TypeList">List of types expected somewhere in the stack trace</param>
		/// <returns>The type containing the caller or null, if not found in the list</returns>
		public static System.Type FindCallerType(System.Type[] TypeList)
		{
			// Frame 0 is this method itself, so if CallStack is in TypeList it matches first.
			StackFrame[] Frames = new StackTrace().GetFrames();
			foreach (StackFrame Frame in Frames)
			{
				Type DeclaringType = Frame.GetMethod().DeclaringType;
				// Frames run innermost first, so the nearest matching caller wins.
				if (TypeList.Contains(DeclaringType))
					return DeclaringType;
			}

			return null;
		}

		/// <summary>
		/// Finds the caller with a specified attribute type
		/// </summary>
		/// <typeparam name="TAttribute">Attribute to find</typeparam>
		/// <param name="TypeAttributeContainer">Your type containing this attribute</param>
		/// <param name="MethodName">Your method name containing this attribute</param>
		/// <returns>The attribute</returns>
		public static TAttribute FindCallerWithAttributeType<TAttribute>(out System.Type TypeAttributeContainer, out string MethodName) where TAttribute : Attribute
		{
			StackFrame[] Frames = new StackTrace().GetFrames();
			foreach (StackFrame Frame in Frames)
			{
				MethodName = Frame.GetMethod().Name;
				TypeAttributeContainer = Frame.GetMethod().DeclaringType;
				// Attributes are looked up by declaring type; MethodName only reports the method
				// of the matching frame.
				List<TAttribute> Attributes = Valvabex.Generics.Attributes.AttributeFactory.GetForType<TAttribute>(TypeAttributeContainer);
				if (null != Attributes && Attributes.Count > 0)
					return Attributes[0];
			}

			// Both outputs are null when no frame's type carries the attribute.
			MethodName = null;
			TypeAttributeContainer = null;
			return (TAttribute)null;
		}
	}
}
