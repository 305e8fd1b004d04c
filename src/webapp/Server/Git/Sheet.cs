/*
 * Holds one worksheet in memory: its name, then parallel per-column lists of names, audience
 * markers and types, and rows keyed by index, each row mapping a column name to its cell value.
 */
namespace Server.Git;

public class Sheet
{
    public string name => _name;
    public List<string> variable => _variable;
    public List<string> dataEnum => _dataEnum;
    public List<string> type => _type;
    public Dictionary<long, Dictionary<string, object>> dicViewer => _dicViewer;
    private string _name;
    private List<string> _variable;
    private List<string> _dataEnum;
    private List<string> _type;
    private Dictionary<long, Dictionary<string, object>> _dicViewer;
    public Sheet(
        string name,
        List<string> variable,
        List<string> dataEnum,
        List<string> type,
        Dictionary<long, Dictionary<string, object>> dicViewer)
    {
        _name = name;
        _variable = variable;
        _dataEnum = dataEnum;
        _type = type;
        _dicViewer = dicViewer;
    }

    /// <summary>
    /// Copies the lists and the outer row dictionary, but the row dictionaries themselves are
    /// shared with the source.
    /// </summary>
    public Sheet(Sheet sheet)
    {
        _name = sheet.name;
        _variable = [..sheet.variable];
        _dataEnum = [..sheet.dataEnum];
        _type = [..sheet.type];
        _dicViewer = new Dictionary<long, Dictionary<string, object>>(sheet.dicViewer);
    }
}
