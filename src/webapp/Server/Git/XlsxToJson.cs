/*
 * Turns every workbook in the repository into the JSON that Push publishes, and uploads
 * server-side sheets to the database. Each sheet is routed by the audience marker of its first
 * column. server sheets go only to SQL and client sheets only to the JSON. all sheets go to both,
 * with server-only columns removed from the JSON copy. A sheet with any other marker goes to
 * neither.
 */
namespace Server.Git;

public class XlsxToJson : AbstractGit
{
    public override string ChangeScript()
    {
        List<string> excel = GetFiles(repositoryPath, ".xlsx");
        var dic = new Dictionary<string, Dictionary<long, Dictionary<string, object>>>();
        var sheetList = new List<Sheet>();
        for (var i = 0; i < excel.Count; i++)
        {
            var excelManager = new ExcelManager(excel[i]);
            // A workbook that fails to load ends the conversion with an empty string, and Push
            // then does nothing.
            if (excelManager.Play())
            {
                // This is overwritten for each workbook, so afterwards sheets holds only the last
                // workbook's sheets, which DataSet reads.
                sheets = excelManager.sheets;
                for (int j = 0; j < sheets.Count; j++)
                {
                    switch (sheets[j].dataEnum[0])
                    {
                        case "server":
                            sheetList.Add(sheets[j]);
                            break;

                        case "client": 
                            // dic.Add throws if an earlier workbook already supplied a sheet with
                            // this name.
                            dic.Add(sheets[j].name, sheets[j].dicViewer);
                            break;
                        
                        case "all" :
                            var name = sheets[j].name;
                            // Rows are copied so that removing server columns here leaves intact
                            // the sheet that is passed to SQL.
                            var data = new Dictionary<long, Dictionary<string, object>>();
                            foreach (var variable in sheets[j].dicViewer)
                            {
                                data.Add(variable.Key, new Dictionary<string, object>(variable.Value));

                            }
                                
                            // Starts at 1 because column 0's marker is the one that chose this
                            // branch.
                            for (int k = 1; k < sheets[j].dataEnum.Count; k++)
                            {
                                if (sheets[j].dataEnum[k] == "server")
                                {
                                    foreach (var item in data)
                                    {
                                        item.Value.Remove(sheets[j].variable[k]);
                                    }
                                }
                            }
                            dic.Add(name, data);
                            sheetList.Add(sheets[j]);
                            break;
                    }
                }

            }
            else
                return "";
        }

        if (sheets != null && sheetList.Count != 0)
        {
            /// <UPLOAD>
            /// EXCEL_SQL_DATA_UPLOAD
            /// </UPLOAD>
            ExcelSQL excelSql = new ExcelSQL(sheetList);
            excelSql.DataUpdate();
        }

        return Newtonsoft.Json.JsonConvert.SerializeObject(dic);
    }
}
