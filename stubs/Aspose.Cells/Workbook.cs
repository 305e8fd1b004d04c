// Stand-in for Aspose.Cells, which is paid and not served: only the members that
// Server.Git.ExcelManager calls, reading the .xlsx through ClosedXML.
using ClosedXML.Excel;

namespace Aspose.Cells;

public class Workbook
{
    public WorksheetCollection Worksheets { get; }

    public Workbook(string path)
    {
        Worksheets = new WorksheetCollection(new XLWorkbook(path).Worksheets.Select(sheet => new Worksheet(sheet)).ToList());
    }
}

public class WorksheetCollection
{
    private readonly List<Worksheet> worksheets;

    public WorksheetCollection(List<Worksheet> worksheets)
    {
        this.worksheets = worksheets;
    }

    public int Count => worksheets.Count;
    public Worksheet this[int index] => worksheets[index];
}

public class Worksheet
{
    private readonly IXLWorksheet sheet;

    public Worksheet(IXLWorksheet sheet)
    {
        this.sheet = sheet;
        Cells = new Cells(sheet);
    }

    public string Name => sheet.Name;
    public Cells Cells { get; }
}

public class Cells
{
    private readonly IXLWorksheet sheet;

    public Cells(IXLWorksheet sheet)
    {
        this.sheet = sheet;
    }

    // Last used row and column, zero-based (-1 on an empty sheet).
    public int MaxDataRow => (sheet.LastRowUsed()?.RowNumber() ?? 0) - 1;
    public int MaxDataColumn => (sheet.LastColumnUsed()?.ColumnNumber() ?? 0) - 1;
    public Cell this[int row, int column] => new Cell(sheet.Cell(row + 1, column + 1));
}

public class Cell
{
    private readonly IXLCell cell;

    public Cell(IXLCell cell)
    {
        this.cell = cell;
    }

    // null for an empty cell, int for a whole number that fits, else double, string, bool or DateTime.
    public object Value
    {
        get
        {
            XLCellValue value = cell.Value;
            switch (value.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return value.GetBoolean();
                case XLDataType.DateTime: return value.GetDateTime();
                case XLDataType.Number:
                    double number = value.GetNumber();
                    if (number == Math.Floor(number) && number >= int.MinValue && number <= int.MaxValue) return (int)number;
                    return number;
                default: return value.ToString();
            }
        }
    }
}
