namespace AnalyzerExportFramework
{
    public class PPTExporter : PDFExporter
    {
    }
}
