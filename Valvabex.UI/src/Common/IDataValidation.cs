/*
 * Adds to IDataErrorInfo an overall validity flag, the names of validated properties, and a call
 * to invalidate status.
 */
namespace Valvabex.UI.Common
{
    using System.ComponentModel;

    public interface IDataValidation : IDataErrorInfo
    {
        bool IsValid { get; }

        string[] ValidatedProperties { get; }

        void InvalidateStatus();
    }
}
