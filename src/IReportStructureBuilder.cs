/*
 * Builds a report's image folder and exposes its relative and absolute paths.
 */
namespace Report
{
    public interface IReportStructureBuilder
    {
        void BuildImageFolder(string reportFilename);

        string ImageFolderRelative { get; }

        string ImageFolderAbsolute { get; }
    }
}
