using System;

namespace AnalyzerExportFramework
{
    /// <summary>
    /// One part of a report to export, sent by the export service to the worker.
    /// </summary>
    [Serializable]
    public class ExportTask
    {
        public String html;
        public String reportFilter;
        public String sheetName;
        public String partName;
        public String reportName;
        public String OwnerName;
        public bool convertToImage;
        public bool IsExportExcelNoImage;
        public bool IsDashboard;
        public bool firstColumnAutoWidth;
        public bool IsExportExcel2007;
        public int ImageDPI;
        public int ReportId;
        public int OwnerId;
    }
}
