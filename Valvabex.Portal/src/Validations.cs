/*
 * Argument and state guard helpers that throw on failure and otherwise return the checked value,
 * plus helpers that walk to the innermost exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Portal
{
    public static class Validations
    {
        public static void IsTrue(bool condition, string validationFailureMessage)
        {
            IsTrue(condition, validationFailureMessage, false);
        }
        public static void IsTrue(bool condition, Exception validationFailureException)
        {
            if (condition == false)
            {
                throw validationFailureException;
            }
        }
        /// <summary>
        /// The exception is built before the condition is checked, so one is created even when the
        /// check passes. invalidOperation selects InvalidOperationException; otherwise
        /// ArgumentException is used.
        /// </summary>
        public static void IsTrue(bool condition, string validationFailureMessage, bool invalidOperation)
        {
            IsTrue(condition, invalidOperation ?
                                    new InvalidOperationException(validationFailureMessage) :
                                    new ArgumentException(validationFailureMessage));
        }


        public static T NotNull<T>(T toValidate, string validationFailureMessage)
        {
            return NotNull<T>(toValidate, validationFailureMessage, invalidOperation: false);
        }
        /// <summary>
        /// The (message, innerException) constructor is used so that the text becomes the exception
        /// message rather than the parameter name. A non-nullable value type is never null and
        /// always passes.
        /// </summary>
        public static T NotNull<T>(T toValidate, string validationFailureMessage, bool invalidOperation)
        {
            if (toValidate == null)
            {
                if (invalidOperation)
                {
                    throw new InvalidOperationException(validationFailureMessage);
                }
                else
                {
                    throw new ArgumentNullException(validationFailureMessage, innerException: null);
                }
            }
            return toValidate;
        }


        public static string NotNullNorWhiteSpace(string toValidate, string validationFailureMessage)
        {
            if (string.IsNullOrWhiteSpace(toValidate))
            {
                throw new ArgumentException(validationFailureMessage);
            }
            return toValidate;
        }


        /// <summary>
        /// Any() reads the first element, so a lazy sequence starts running here; an empty sequence
        /// throws in the same way as null.
        /// </summary>
        public static IEnumerable<T> NotNullNorEmptyCollection<T>(IEnumerable<T> toValidate, string validationFailureMessage)
        {
            if(toValidate == null || !toValidate.Any())
            {
                throw new ArgumentException(validationFailureMessage);
            }
            return toValidate;
        }


        /// <summary>
        /// The single-string ArgumentNullException constructor takes a parameter name, so this text
        /// is reported as ParamName.
        /// </summary>
        public static Guid NotEmptyGuid(Guid toValidate, string validationFailureMessage)
        {
            if(toValidate == Guid.Empty)
            {
                throw new ArgumentNullException(validationFailureMessage);
            }
            return toValidate;
        }
        
        /// <summary>
        /// Follows InnerException links to the last one. An exception with no inner exception
        /// returns itself, and calling this on null throws NullReferenceException.
        /// </summary>
        public static Exception GetInnerMostException(this Exception toExtend)
        {
            while(toExtend.InnerException != null)
            {
                toExtend = toExtend.InnerException;
            }
            return toExtend;
        }
        public static string GetInnerMostMessage(this Exception toExtend)
        {
            return toExtend.GetInnerMostException().Message;
        }

    }    
}
