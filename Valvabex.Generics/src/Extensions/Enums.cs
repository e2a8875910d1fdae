using System;
using System.Globalization;
using System.ComponentModel;

namespace Valvabex.Generics.Extensions
{
    /// <summary>
    /// Utility extensions class for Enums.
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Assuming the current extended Enum is flagged, Checks if it is flagged.
        /// Or if it is a valid Enum Member.
        /// For vaild culture dependent results, make sure to use U/I cultures that match
        /// the input strings, as <paramref name="ToCheck"/> is expecting an Enum object
        /// parsed by the <see cref="Enum"/> main class.
        /// </summary>
        /// <returns>True if flagged, or a member of the base Enum.</returns>
        public static bool IsValid(this Enum ToCheck)
        {
            // A combined flags value is not defined by itself, so it is checked next through its
            // text form.
            var result = Enum.IsDefined(ToCheck.GetType(), ToCheck);
            if (!result)
            {
                FlagsAttribute[] flags = (FlagsAttribute[])ToCheck.GetType().GetCustomAttributes(typeof(FlagsAttribute), false);
                // Enum.ToString lists combined flags separated by commas, so a comma means the
                // value breaks down fully into named members; an undefined value prints as a plain
                // number without one.
                if (flags != null && flags.Length > 0)
                    return ToCheck.ToString().Contains(",");
            }
            return result;
        }

        /// <summary>
        /// Checks if given flag is set in base enum value.
        /// </summary>
        /// <param name="Baseline">The current value</param>
        /// <param name="ToCheck">The value to match</param>
        /// <returns>True if the flag is set in the current value.</returns>
        public static bool IsSet<TEnum>(this TEnum Baseline, TEnum ToCheck) where TEnum : struct, IConvertible
        {
            Validations.IsTrue(typeof(TEnum).IsEnum, "Invalid Enumeration Type");
            // Values go through Int32, so enums backed by long or unsigned types outside that
            // range throw on conversion.
            var lBaseInt = Baseline.ToInt32(CultureInfo.CurrentCulture.NumberFormat);
            var lCheckInt = ToCheck.ToInt32(CultureInfo.CurrentCulture.NumberFormat);
            // True only when every bit of ToCheck is present; a zero ToCheck is always reported as
            // set.
            return (lBaseInt & lCheckInt) == lCheckInt;
        }

        /// <summary>
        /// Sets or resets a value in the given enum input
        /// </summary>
        /// <typeparam name="TEnum">Inferred type</typeparam>
        /// <param name="BaseValue">The current value</param>
        /// <param name="ToggleValue">The flag value to toggle</param>
        /// <param name="On">True if setting, False if resetting</param>
        public static TEnum Toggle<TEnum>(this TEnum BaseValue, TEnum ToggleValue, bool On)
        {
            // Combines through Int32, so the same range limit as IsSet applies, and Convert throws
            // on non-convertible types.
            var lValue = Convert.ToInt32(BaseValue);
            if (On)
                lValue |= Convert.ToInt32(ToggleValue);
            else
                lValue &= ~Convert.ToInt32(ToggleValue);

            return (TEnum)Enum.ToObject(typeof(TEnum), lValue);
        }

        /// <summary>
        /// Sets the target value in the base enum. This will retain previos values set.
        /// </summary>
        public static TEnum Set<TEnum>(this TEnum BaseValue, TEnum SetValue)
        {
            return Toggle(BaseValue, SetValue, true);
        }

        /// <summary>
        /// Clears the target value from the base enum. This action should not affect 
        /// other instances of the flag.
        /// </summary>
        public static TEnum Clear<TEnum>(this TEnum BaseValue, TEnum ClearValue)
        {
            return Toggle(BaseValue, ClearValue, false);
        }

        /// <summary>
        /// Clears the target value from the base enum. This action should not affect
        /// other instances of the flag.
        /// This method will aggregate the result and assign it to the source variable.
        /// </summary>
        public static TEnum ClearSelf<TEnum>(this TEnum BaseValue, TEnum ClearValue)
        {
            // BaseValue is passed by value, so the caller's variable is untouched; only the
            // returned value carries the change.
            BaseValue = Clear(BaseValue, ClearValue);
            return BaseValue;
        }

        /// <summary>
        /// Set the target value in the base enum. This action should not affect other
        /// instances of the flag that are already set in that enum.
        /// This method will aggregate the value and assign it to the source variable.
        /// </summary>
        public static TEnum SetSelf<TEnum>(this TEnum BaseValue, TEnum SetValue)
        {
            // As with ClearSelf, the caller must assign the returned value to keep the change.
            BaseValue = Set(BaseValue, SetValue);
            return BaseValue;
        }

        public static string GetDescription(this Enum enumeration)
        {
            string lStringVal = enumeration.ToString();
            // GetField returns null for a value with no single named member, such as a flag
            // combination, and the text form is returned as is there.
            var lField = enumeration.GetType().GetField(lStringVal);
            if (lField == null)
                return lStringVal;
            DescriptionAttribute[] lAttrs = (DescriptionAttribute[])lField.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (lAttrs.Length == 0)
                return lStringVal;
            return lAttrs[0].Description;
        }
    }

}
