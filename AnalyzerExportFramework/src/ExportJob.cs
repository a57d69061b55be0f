/*
 * Lists the four output formats a job can name: PDF, XLS, JPG and PPT.
 */
namespace AnalyzerExportFramework
{
    public class ExportJob
    {
        public enum Type { PDF, XLS, JPG, PPT }
    }
}
