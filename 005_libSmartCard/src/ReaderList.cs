using System.Collections.Generic;

namespace libSmartCard.UI
{
    /// <summary>The PC/SC readers with their empty state (CardFactory.ListReaders).</summary>
    public class ReaderList : List<ReaderListItem> { }

    public class ReaderListItem
    {
        public string ReaderName { get; }
        /// <summary>True when no card is in the reader.</summary>
        public bool IsEmpty { get; }

        public ReaderListItem(string readerName, bool isEmpty)
        {
            ReaderName = readerName;
            IsEmpty = isEmpty;
        }
    }
}
