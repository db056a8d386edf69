/*
 * Names the units that GetSize converts between, 1024 apart.
 */
namespace SimpleDirectoryAnalyzer
{
    enum SizeUnit
    {
        Bytes,
        KB,
        MB
    }
}
