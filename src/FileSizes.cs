/*
 * Holds one size in two units, kilobytes and megabytes, as floats.
 */
namespace SimpleDirectoryAnalyzer
{
    class FileSizes
    {
        public float KBSize;
        public float MBSize;
    }
}
