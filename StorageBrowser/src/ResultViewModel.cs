/*
 * Presents a result from a stored item: the converted Result, its data-reading list and its name.
 * The result is converted once in the constructor and never written back, and the Name setter
 * ignores values.
 */
namespace StorageBrowser
{
    using Valvabex.Generics.Business.DataAcquisition;
    using Valvabex.Results;
    using Valvabex.StorageManager.Contracts;

    public class ResultViewModel : ItemViewModel
    {
        private readonly Result m_result;

        public ResultViewModel(StoredItem item) : base(item)
        {
            m_result = item.As<Result>();
        }

        public Result Result
        {
            get
            {
                return m_result;
            }
        }

        public DataReadingResultList DataReadingResults
        {
            get
            {
                return m_result.DataReadingResults;
            }
        }

        public string Name
        {
            get
            {
                return m_result.Name;
            }

            set
            {
                // Not supported.
            }
        }
    }
}
