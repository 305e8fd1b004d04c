/*
 * Rebuilds the excel schema of the spreadsheet database from Sheet objects. DataUpdate first drops
 * and recreates the schema in one command. It then builds a single script with a CREATE TABLE for
 * each sheet, plus one multi-row INSERT when the sheet has rows, and runs that script in one call.
 * Columns whose audience marker is client appear in neither statement. Any failure is logged by
 * its message and swallowed, so the caller sees no error.
 */
using System.Text;
using Aspose.Cells;
using Npgsql;
using Server.System;

namespace Server.Git;

public class ExcelSQL
{
    private List<Sheet> sheets;
    private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

    public ExcelSQL(List<Sheet> sheets)
    {
        this.sheets = sheets;
    }

    /// <summary>
    /// excel Data -> SQL upload
    ///
    /// localhost:5432/excel(Database)/excel(Schema)/tableName(sheetName)
    /// </summary>
    public void DataUpdate()
    {
        using (var connection = new NpgsqlConnection(Statics.EXCEL_SQL_URL))
        {
            try
            {
                connection.Open();
                var insertQuery = new StringBuilder();
                var createQuery = "CREATE TABLE excel." ;
                var basicInsertQuery = "INSERT INTO excel." ;
                
                StringBuilder tableQuery;
                StringBuilder variableQuery;

                // 스키마 초기화
                ExecuteNonQuery(connection, "DROP SCHEMA excel CASCADE;" +
                                            "CREATE SCHEMA excel AUTHORIZATION manager;");
                
                // For each sheet, tableQuery collects the column definitions and variableQuery the
                // matching column list for the INSERT. Both are built in the same pass, so their
                // column order agrees.
                for (int x = 0; x < sheets.Count; x++)
                {
                    //테이블 생성 쿼리
                    tableQuery = new StringBuilder();
                    variableQuery = new StringBuilder();
                    variableQuery.Append("(");
                    tableQuery.Append(createQuery);
                    tableQuery.Append(sheets[x].name);
                    tableQuery.Append("(");
                    for (int i = 0; i < sheets[x].variable.Count; i++)
                    {
                        if (sheets[x].dataEnum[i] == "client")
                            continue;
                        // A long column named index becomes an auto-numbered primary key. Its
                        // header goes into the column list unquoted, and its cell values are still
                        // inserted below.
                        if (sheets[x].type[i] == "long" &&
                                 sheets[x].variable[i] == "index")
                        {
                            tableQuery.Append("\"index\" SERIAL PRIMARY KEY");
                            variableQuery.Append("index");
                            continue;
                        }
                        
                        //컬럼 생성
                        if (i != 0)
                        {
                            tableQuery.Append(",");
                            variableQuery.Append(", ");
                        }
                        
                        // Maps the spreadsheet type to a column type, with string and json sharing
                        // VARCHAR(255). An unknown type is logged and gets no definition, but its
                        // name is still added to the column list.
                        switch (sheets[x].type[i])
                        {
                            case "bool" : tableQuery.Append($"\"{sheets[x].variable[i]}\" BOOL "); break;
                            case "int" : tableQuery.Append($"\"{sheets[x].variable[i]}\" INT "); break;
                            case "long" : tableQuery.Append($"\"{sheets[x].variable[i]}\" INT8 "); break;
                            case "float" : tableQuery.Append($"\"{sheets[x].variable[i]}\" FLOAT4 "); break;
                            case "string" :
                            case "json" : tableQuery.Append($"\"{sheets[x].variable[i]}\" VARCHAR(255) "); break;
                            case "enum" : tableQuery.Append($"\"{sheets[x].variable[i]}\" INT2 "); break;
                            case "text": tableQuery.Append($"\"{sheets[x].variable[i]}\" TEXT "); break;
                            case "time": tableQuery.Append($"\"{sheets[x].variable[i]}\" timestamp "); break;
                            default: logger.Error("unknown data " +sheets[x].type[i]); break;
                        }
                        
                        variableQuery.Append($"\"{sheets[x].variable[i]}\"");
                    }
                    
                    // For example, columns index (long), price (int) and icon (client) in a sheet
                    // named shop give CREATE TABLE excel.shop("index" SERIAL PRIMARY KEY,"price"
                    // INT ); and the column list (index, "price") VALUES .
                    tableQuery.Append(");\n");
                    variableQuery.Append(") VALUES ");

                    var first = true;
                    insertQuery.Append(tableQuery.ToString());
                    // A sheet with no rows gets its table but no INSERT, because an empty VALUES
                    // list would not be valid SQL.
                    if (sheets[x].dicViewer.Count == 0) continue;
                    insertQuery.Append(basicInsertQuery);
                    insertQuery.Append(sheets[x].name);
                    insertQuery.Append(variableQuery.ToString());
                    
                    // Row tuples are separated by commas; first marks the tuple that needs no
                    // leading comma.
                    foreach (var value in sheets[x].dicViewer.Values)
                    {
                        if (first)
                            first = !first;
                        else
                        {
                            insertQuery.Append(", ");
                        }
                            
                        insertQuery.Append("(");
                        
                        // Columns are skipped by the same client rule as above, so each tuple
                        // lines up with the column list.
                        for (var i = 0; i < sheets[x].variable.Count; i++)
                        {
                            if (sheets[x].dataEnum[i] == "client")
                                continue;
                            
                            if (i != 0) insertQuery.Append(", ");

                            switch (sheets[x].type[i])
                            {
                                case "bool":
                                case "int":
                                case "long":
                                case "float":
                                case "enum":
                                    // Numbers, booleans and enum codes are written unquoted as
                                    // their .NET text; with the example above, index 1 and price
                                    // 100 give the tuple (1, 100).
                                    insertQuery.Append($"{value[sheets[x].variable[i]]}");
                                    break;

                                case "string":
                                case "json":
                                case "text":
                                    // Text is wrapped in single quotes with any inner quotes
                                    // doubled, so it's becomes 'it''s'. A null cell becomes ''.
                                    insertQuery.Append($"'{value[sheets[x].variable[i]]?.ToString()?.Replace("'", "''")}'");
                                    break;
                                
                                case "time":
                                    // The cell must hold a DateTime. Anything else throws, and the
                                    // outer catch abandons the whole script.
                                    insertQuery.Append($"'{((DateTime)value[sheets[x].variable[i]]).ToString("yyyy-MM-dd HH:mm:ss")}'");
                                    break;
                                    
                                default: logger.Error("unknown data value " +sheets[x].type[i]); break;
                            }
                        }
                        insertQuery.Append(")");
                    }

                    insertQuery.Append(";");
                }

                // The whole script for all sheets runs as one command after the loop.
                ExecuteNonQuery(connection, insertQuery.ToString());
            }
            catch (Exception ex)
            {
                logger.Error("Error: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Logs the full statement text, then runs it on the connection that is already open.
    /// </summary>
    private void ExecuteNonQuery(NpgsqlConnection connection, string query) 
    {
        using (var command = new NpgsqlCommand(query, connection))
        {
            logger.Info(query);
            command.ExecuteNonQuery();
        }
    }
}
