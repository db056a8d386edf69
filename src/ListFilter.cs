using System;

namespace SimpleDirectoryAnalyzer
{
    // The files list's filter; new ListFilter() filters nothing. Sizes are in bytes.
    class ListFilter
    {
        public bool dateFilter = false;
        public bool sizeFilter = false;
        public DateTime startDate;
        public DateTime endDate;
        /// <summary>
        /// The size bounds are exclusive: the tests drop files exactly at startSize or endSize.
        /// </summary>
        public decimal startSize;
        public decimal endSize;
    }
}
