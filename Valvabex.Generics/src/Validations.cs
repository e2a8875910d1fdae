/*
 * Guard helpers that throw when a check fails, many of them returning the checked value so calls
 * can be chained inline, plus named-mutex checks that stop a second holder of the same ID or name.
 * The message forms throw ArgumentException, ArgumentNullException or, on request,
 * InvalidOperationException. The INamedValue checks turn the held value into text before testing
 * it against a range or a pattern.
 */
using Valvabex.Generics.Attributes;
using Valvabex.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Valvabex.Generics
{
    /// <summary>
    /// Common dotnet validations
    /// </summary>
    public static class Validations
    {
        /// <summary>
        /// Internal representation of Singleton validations
        /// </summary>
        public class SingletonAssembly : IIdentifiable
        {
            public Guid ID
            {
                get
                {
                    // With no entry assembly the executing one is used; its GuidAttribute gives
                    // the ID, or else the manifest module's version id.
                    var _Entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                    var _Attrs = _Entry.GetCustomAttributes(typeof(GuidAttribute), false);
                    return _Attrs.Length > 0 ? new Guid(((GuidAttribute)_Attrs[0]).Value) : _Entry.ManifestModule.ModuleVersionId;
                }
            }
        }

		/// <summary>
		/// Software version validations
		/// </summary>
		public static class Versioning
		{
			/// <summary>
			/// Asserts that the challenged version is above the minimun supported into this baseline
			/// </summary>
			public static void AssertBaselineSupport (SupportedVersion Baseline, Valvabex.Metadata.Versioning Challenged)
			{
				// A missing baseline or challenged version skips the check instead of throwing.
				if (null == Baseline) return;
				if (null == Challenged) return;

				if (!(Baseline >= Challenged.SupportedBaselineVersion))
					throw new ArgumentOutOfRangeException ("Challenged");
			}
		}

        public static void IsTrue(this bool condition, string validationFailureMessage)
        { IsTrue(condition, validationFailureMessage, false); }

        public static void IsTrue(this bool condition, Exception validationFailureException)
        {
            if (!condition)
                throw validationFailureException;
        }

        public static void IsTrue(this bool condition, string validationFailureMessage, bool invalidOperation)
        {
            var _What = condition;
			// The flag picks the exception type; the message text is the same either way.
			var _ToThrow = invalidOperation ?
				(Exception)new InvalidOperationException(validationFailureMessage) :
				(Exception)new ArgumentException(validationFailureMessage);

            IsTrue(_What, _ToThrow);
        }

        public static void IsWithinRange(int number, int minValue, int maxValue, string validationFailureMessage)
        {
            // Both bounds are inclusive: with 1 and 5, the value 5 passes and 6 throws.
            if (number < minValue || number > maxValue)
                throw new ArgumentException(validationFailureMessage);
        }

        public static T NotNull<T>(this T ToValidate, string ValidationFailureMessage)
        { return NotNull<T>(ToValidate, ValidationFailureMessage, false); }

        public static T NotNull<T>(this T ToValidate, string ValidationFailureMessage, bool invalidOperation)
        {
            // For a non-nullable value type the null test is always false and the value comes back
            // unchanged; the (message, inner) constructor makes the text the exception's Message,
            // not its ParamName.
            if (ToValidate == null)
				if (invalidOperation)
					throw new InvalidOperationException(ValidationFailureMessage);
				else
					throw new ArgumentNullException(ValidationFailureMessage, (Exception)null);

            return ToValidate;
        }

        public static string NotNullNorEmpty(this string ToValidate, string ValidationFailureMessage)
        {
            // This single-argument ArgumentNullException takes the text as the parameter name,
            // unlike NotNull above.
            if (string.IsNullOrEmpty(ToValidate))
                throw new ArgumentNullException(ValidationFailureMessage);

            return ToValidate;
        }

        public static string NotNullNorWhiteSpace(this string ToValidate, string ValidationFailureMessage)
        {
            if (string.IsNullOrWhiteSpace(ToValidate))
                throw new ArgumentException(ValidationFailureMessage);

            return ToValidate;
        }

        public static IEnumerable<T> NotNullNorEmptyCollection<T>(this IEnumerable<T> ToValidate, string ValidationFailureMessage)
        {
            // Any() starts the enumeration, so a lazy sequence runs once here and again for
            // whoever enumerates the returned value.
            if (null == ToValidate || !ToValidate.Any())
                throw new ArgumentException(ValidationFailureMessage);

            return ToValidate;
        }

        public static Guid NotEmptyGuid(this Guid ToValidate, string ValidationFailureMessage)
        {
            if (ToValidate == Guid.Empty)
                throw new ArgumentNullException(ValidationFailureMessage);

            return ToValidate;
        }

        public static Guid MustBeDeclaredWithin(Guid ToValidate, List<Guid> GuidList, string ValidationFailureMessage)
        {
            // The emptiness check runs first, so an empty Guid throws ArgumentNullException even
            // when the list is null.
            NotEmptyGuid(ToValidate, ValidationFailureMessage);
            NotNull(GuidList, "GuidList");

            if (!GuidList.Contains (ToValidate))
                throw new ArgumentException (ValidationFailureMessage);

            return ToValidate;
        }

        /// <summary>
        /// Verifies whether a given resource is already claimed by a previously instanced mutex
        /// </summary>
        public static Mutex NotAlreadyClaimed(this IIdentifiable Resource)
        {
            bool _OutcomingHandle;
            // The mutex is requested as initially owned by the calling thread; createdNew is false
            // when a mutex of that name already exists, even in another process. On success the
            // caller owns the returned mutex until it releases or disposes it.
            var _Request = new Mutex (true, Resource.ID.ToString (), out _OutcomingHandle);

            if (!_OutcomingHandle)
                throw new ArgumentException(string.Format("Resource {0} is already claimed by another thread", Resource.ID),
                    Resource.GetType().Name);

            return _Request;
        }

        /// <summary>
        /// Same as its IIdentifiable couterpart but with INameable resources
        /// </summary>
        public static Mutex NotAlreadyClaimed(this INameable Resource)
        {
            bool _OutcomingHandle;
            // Same claim keyed on Name, so two resources with equal names contend for one mutex.
            var _Request = new Mutex (true, Resource.Name, out _OutcomingHandle);

            if (!_OutcomingHandle)
                throw new ArgumentException(string.Format("Resource {0} is already claimed by another thread", Resource.Name),
                    Resource.GetType().Name);

            return _Request;
        }

        /// <summary>
        /// Validates whether the given magnitude is within a preset range
        /// </summary>
        public static void IsWithinRange(INamedValue NamedValueContainer, ValidationRange ValueRange)
        {
            NotNull(NamedValueContainer, "NamedValueContainer");

            // A null range means no limits, so any value passes.
            if (null == ValueRange) return;

            // Parses the ToString() text with the current culture, and text that is not a number
            // throws FormatException. The bounds are inclusive, e.g. with 0 and 10 a value of 10
            // passes.
            double _Value = Convert.ToDouble(NamedValueContainer.Value.ToString());

            if (_Value >= ValueRange.MinValue && _Value <= ValueRange.MaxValue)
                return;

            throw new ArgumentException("Fails range validation", NamedValueContainer.Name);
        }

        /// <summary>
        /// Validates the textual value of a given property container against
        /// a given regular expression
        /// </summary>
        public static void MatchesRegularExpression(INamedValue NamedValueContainer, string RegularExpression)
        {
            NotNull(NamedValueContainer, "NamedValueContainer");

            // empty expressions always validate
            if (string.IsNullOrWhiteSpace(RegularExpression)) return;

            // The pattern is not anchored, so a match anywhere in the text passes.
            var _Regex = new System.Text.RegularExpressions.Regex(RegularExpression);
            var _Match = _Regex.Match(NamedValueContainer.Value.ToString());

            // A zero-length match counts as a failure, e.g. "a*" against "bbb" matches empty at
            // position 0 and throws.
            if (!_Match.Success || string.IsNullOrEmpty (_Match.Value))
                throw new ArgumentException("Fails regular expression validation", NamedValueContainer.Name);
        }
    }
}
