/*
 * Defines a named parameter that can be read as an int, double, string, boolean, class, struct or
 * enum, or as a nested parameter list.
 */
using System;

namespace Valvabex.Generics
{
    public interface IParameter : INamedValue, INameableForDisplay, ICloneable
    {
        int AsInt { get; }

        double AsDouble { get; }

        string AsString { get; }

        bool AsBoolean { get; }

        ParameterAttributes Attributes { get; }

        T AsTypeOf <T> () where T : class;

        T AsValueTypeOf <T> () where T : struct;

        T AsEnumOf <T> ();

        IParameters AsParameterList { get; }
    }
}
