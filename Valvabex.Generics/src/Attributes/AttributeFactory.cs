/*
 * Reads the attributes declared directly on a type and groups them by their exact runtime
 * attribute type. GetAllForType builds the grouping, with CollectAttribute appending each
 * attribute to its type's list, and GetForType picks out the list for one attribute type and casts
 * its items.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
namespace Valvabex.Generics.Attributes
{
    public class AttributesByType : Dictionary<Type, List<Attribute>> { }
    public static class AttributeFactory
    {
        private static void CollectAttribute(Attribute attr, ref AttributesByType attrList)
        {
            Type _AttributeType = attr.GetType();
            if (!attrList.ContainsKey(_AttributeType))
            {
                var _List = new List<Attribute>();
                _List.Add(attr);
                attrList.Add(_AttributeType, _List);
            }
            else
                attrList[_AttributeType].Add(attr);
        }
        /// <summary>
        /// Passing false to GetCustomAttributes leaves out attributes inherited from base types. If
        /// reading fails, for example on a null type, the grouping built so far is returned, which
        /// may be partial or empty.
        /// </summary>
        public static AttributesByType GetAllForType(Type ForType)
        {
            var _ClassAttributes = new AttributesByType();
            try
            {
                foreach (Attribute _Attr in ForType.GetCustomAttributes(false))
                    CollectAttribute(_Attr, ref _ClassAttributes);
            }
            catch { return _ClassAttributes; }
            return _ClassAttributes;
        }
        /// <summary>
        /// Returns null rather than an empty list when no attribute of exactly type T is present.
        /// Subclasses of T sit under their own keys, so they are not included.
        /// </summary>
        public static List<T> GetForType<T>(Type ForType) where T : Attribute
        {
            List<T> _Results;
            try
            {
                AttributesByType _LocalAttributes = GetAllForType(ForType);
                if (_LocalAttributes.ContainsKey(typeof(T)))
                {
                    _Results = new List<T>();
                    foreach (Attribute _Attr in _LocalAttributes[typeof(T)])
                        _Results.Add(_Attr as T);
                    return _Results;
                }
            }
            catch { }
            return null;
        }
    }
}
