using System;
using Valvabex.Generics;
using Valvabex.Results;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// Common extensions for results
    /// </summary>
    public static class ResultExtensions
    {
        /// <summary>
        /// Returns the value of required parameter whose name matches
        /// the one given. If no such parameter exists, <b>null</b> is returned.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="name">No reflection parameter name</param>
        /// <returns>Parameter value or <b>null</b></returns>
        public static object GetRequiredParameterValue(this Result result, string name)
        {
            var requiredParameters = result.Metadata.Execution.RequiredParameters;
            // Returns null both for a missing name and for a parameter whose value is null.
            return requiredParameters.ContainsKey(name) ? requiredParameters[name].Value : null;
        }

        /// <summary>
        /// Extracts all the returned parameters, contained within lists, and
        /// function return values.
        /// </summary>
        /// <param name="result"></param>
        /// <returns>Flat list of parameters</returns>
        public static ParameterList GetReturnedParametersAsFlatList(this Result result)
        {
            var flatList = new ParameterList();
            // Flattens only one level; a ParameterList nested inside a list is added as a single
            // entry.
            foreach (var parameter in result.Metadata.Execution.ReturnedParameters.Values)
            {
                var list = parameter.Value as ParameterList;
                if (list != null)
                {
                    // Iterate over the list of parameters that were lumped into a single
                    // parameter object and put them into the flat list
                    foreach (var value in list.Values)
                    {
                        flatList.Add(value);
                    }
                }
                else
                {
                    flatList.Add(parameter);
                }
            }
            return flatList;
        }

        /// <summary>
        /// Checks for a run error
        /// </summary>
        /// <param name="result">Result</param>
        /// <returns>True if yes otherwise false</returns>
        public static bool HasRunError(this Result result)
        {
            // A null result, or a null link in the metadata chain, counts as no error.
            return result.ExceptionInfo() != null;
        }

        /// <summary>
        /// Returns the thrown exception messages
        /// </summary>
        /// <param name="result">Result</param>
        /// <returns>Error message</returns>
        public static string RunErrorMessage(this Result result)
        {
            // Null-propagating, so a null result or no thrown exception gives null instead of
            // throwing.
            return result?.ExceptionInfo()?.Message;
        }

        /// <summary>
        /// Return the exception object
        /// </summary>
        /// <param name="result">Result</param>
        /// <param name="Verbose">Provides stack trace information</param>
        /// <returns>Exception when present otherwise false</returns>
        public static Exception RunError(this Result result, bool Verbose = true)
        {
            // Returns null, not false, when no exception was recorded.
            return result?.ExceptionInfo()?.ToException(Verbose);
        }

        /// <summary>
        /// Returns the thrown exception information
        /// </summary>
        /// <param name="result">Result</param>
        /// <returns>Exception when present otherwise false</returns>
        private static TimeStampedException ExceptionInfo(this Result result)
        {
            return result?.Metadata?.Execution?.ThrownException;
        }
    }
}
