/*
 * Reads every worksheet of one .xlsx workbook into Sheet objects using Aspose.Cells. Play loads
 * the path given to the constructor and reports whether that worked; sheets is filled only by a
 * load.
 */
using Aspose.Cells;

namespace Server.Git;

internal class ExcelManager
{
    private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
    public List<Sheet> sheets => _sheets;
    private List<Sheet> _sheets;
    private string _pathFile;

    /// <summary>
    /// With no file name, path is taken as the full file path; otherwise the two are joined with a
    /// backslash.
    /// </summary>
    public ExcelManager(string path, string file = "")
    {
        if (file == "")
            _pathFile = path;
        else
            _pathFile = path + "\\" + file;
    }

    public bool Play()
    {
        return ExcelLoad(_pathFile);
    }

    /// <summary>
    /// Row 0 holds the column names, row 2 the audience marker and row 3 the type, the last two
    /// lowercased. Row 1 is not read, and data starts at row 4. The workbook is opened before the
    /// try block, so a failure to open it reaches the caller instead of returning false.
    /// </summary>
    public bool ExcelLoad(string path)
    {
        //file Load
        Workbook book = new Workbook(_pathFile);
        WorksheetCollection tables = book.Worksheets;
        _sheets = new List<Sheet>();

        Cells tableCell;
        try
        {
            for (var y = 0; y < tables.Count; y++)
            {
                var variable = new List<string>();
                var type = new List<string>();
                var dataEnum = new List<string>();
                var dicViewer = new Dictionary<long, Dictionary<string, object>>();
                var worksheet = tables[y];
                tableCell = worksheet.Cells;

                var rows = tableCell.MaxDataRow;
                var cols = tableCell.MaxDataColumn;

                for (var i = 0; i <= cols; i++)
                {
                    variable.Add((string)tableCell[0, i].Value);
                    type.Add(((string)tableCell[3, i].Value).ToLower());
                    dataEnum.Add(((string)tableCell[2, i].Value).ToLower());
                }

                var isIndex = variable[0] == "index";
                for (var rowNumber = 4; rowNumber <= rows; rowNumber++)
                {
                    var data = new Dictionary<string, object>();
                    for (var j = 0; j <= cols; j++)
                    {
                        data.Add(variable[j], tableCell[rowNumber, j].Value);
                    }

                    // Rows are keyed by the index column's value when the first header is index,
                    // and by position otherwise; for example, sheet row 4 gets key 0. A repeated
                    // key makes Add throw, and the load returns false.
                    dicViewer.Add((int)(isIndex ? tableCell[rowNumber, 0].Value : rowNumber - 4), data);
                }

                var sheet = new Sheet(worksheet.Name, variable, dataEnum, type, dicViewer);

                _sheets.Add(sheet);
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex);
            return false;
        }

        return true;
    }
}
