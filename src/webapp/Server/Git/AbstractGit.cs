/*
 * Keeps a local clone of the spreadsheet repository in sync and publishes data converted from it.
 * Init pulls, cloning into an excel folder under the app base directory on the first run. It then
 * calls the subclass's ChangeScript to turn the spreadsheets into a JSON string. Push writes that
 * JSON, keeps a compressed copy in ProtocolProcessor.cryptoData, commits and pushes, and
 * reconciles the version with the database. DataSet then hands the matching sheets to each table
 * loader in Statics. Each git command runs as its own git process, and subclasses must fill the
 * shared sheets field during ChangeScript before DataSet reads it.
 */
using System.Diagnostics;
using Server.System;

namespace Server.Git;

public abstract class AbstractGit
{
    /// <summary>
    /// Init checks this after each step; when it is set, Init starts over from Pull.
    /// </summary>
    public bool isRestart;
    public List<Sheet>? sheets;
    public abstract string ChangeScript();

    private string _repositoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "excel");
    public string repositoryPath => _repositoryPath;
    private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

    protected AbstractGit()
    {
    }

    /// <summary>
    /// git pull origin main 및 레퍼지토리 폴더 변경감지 업로드
    /// </summary>
    public void Init()
    {
        // isRestart is cleared at the top of each pass, so only a set made during the current pass
        // causes a retry. The loop ends only after DataSet has run.
        while (true)
        {
            isRestart = false;
            Pull();
            if (isRestart) continue; //git 초기화
            var excel = ChangeScript();
            if (isRestart) continue; //git 초기화
            Push(excel);
            if (isRestart) continue;//git 초기화
            
            DataSet();
            break;
        }
    }

    private void Pull()
    {
        // On the first run only, this clones into the new folder, names the branch main and makes
        // it track origin/main, so that the plain pull below knows what to fetch.
        if (!Directory.Exists(_repositoryPath))
        {
            Directory.CreateDirectory(_repositoryPath);
            RepositorySet($"clone {Statics.remoteUrl} \"{_repositoryPath}\"", null);
            RepositorySet($"branch -m main", _repositoryPath);
            RepositorySet($"branch --set-upstream-to=origin/main main", _repositoryPath);
        }

        RepositorySet($"pull", _repositoryPath);
    }

    private static void RepositorySet(string command, string? workingDirectory)
    {
        var processStartInfo = new ProcessStartInfo
        {
            FileName = "git",
            Arguments = command,
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        // With echo as the askpass program, any credential prompt gets an empty line as its answer
        // instead of waiting for input.
        processStartInfo.EnvironmentVariables["GIT_ASKPASS"] = "echo";

        using var process = new Process();
        process.StartInfo = processStartInfo;
        process.Start();
        // Only standard output is logged. The exit code is not checked, so the following steps run
        // whatever git returns.
        process.WaitForExit();
        logger.Info(process.StandardOutput.ReadToEnd());
    }
    
    private void Push(string excel)
    {
        // ChangeScript returns an empty string when a workbook fails to load; in that case nothing
        // is written, pushed or versioned.
        if (excel == "") return;
        
        using (StreamWriter writer = new StreamWriter($"{repositoryPath}/excel.json"))
        {
            // JSON 문자열을 파일에 쓰기
            writer.Write(excel);
            logger.Info($"save file : {repositoryPath}/excel.json");
        }
        
        /// <UPLOAD>
        /// SERVER_DATA_UPLOAD
        /// CLIENT_DATA_UPLOAD
        /// </UPLOAD>]
        //gitHub update
        ProtocolProcessor.cryptoData = crypto.Compress(excel);
        // This stages every change in the working tree, not only excel.json.
        RepositorySet($"add .", repositoryPath);
        RepositorySet($"commit -m \"update excel data\"", repositoryPath);
        RepositorySet($"push origin main", repositoryPath);
        
        logger.Info($"version : {ProtocolProcessor.version}");
        // An empty in-memory version is filled from the database row named version. A non-empty
        // one is written back through Update(1, version).
        if (ProtocolProcessor.version == "")
        {
            ProtocolProcessor.version = Statics.dynamicDataSQL.SelectName("version").value;
            logger.Info($"Select version : {ProtocolProcessor.version}");
        }
        else
        {
            Statics.dynamicDataSQL.Update(1, ProtocolProcessor.version);
            logger.Info($"Update version : {ProtocolProcessor.version}");
        }
    }

    /// <summary>
    /// Searches recursively and returns the full paths of .xlsx files, matched case-insensitively.
    /// An error is logged, and the files found up to that point are returned.
    /// </summary>
    public List<string> GetFiles(string directoryPath, string extension)
    {
        var matchingFiles = new List<string>();

        try
        {
            // 현재 디렉토리에서 확장자가 있는 파일들을 찾아 리스트에 추가합니다.
            var filesInCurrentDirectory = Directory.GetFiles(directoryPath);
            foreach (var file in filesInCurrentDirectory)
            {
                if (Path.GetExtension(file).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    matchingFiles.Add(file);
                }
            }

            // 하위 폴더들을 재귀적으로 처리합니다.
            var subDirectories = Directory.GetDirectories(directoryPath);
            foreach (var subDirectory in subDirectories)
            {
                // Skips the repository's .git folder when its path equals directoryPath followed
                // by a backslash and .git.
                if(subDirectory == directoryPath + "\\.git")
                    continue;
                
                matchingFiles.AddRange(GetFiles(subDirectory, extension));
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex);
        }

        return matchingFiles;
    }

    public void DataSet()
    {
        // Requires sheets to have been set by ChangeScript. A loader whose sheetName matches no
        // sheet keeps its previous state.
        var index = sheets.FindIndex(n => n.name == Statics.equipmentExcel.sheetName);
        if (index != -1)
            Statics.equipmentExcel.init(sheets[index]);
        index = sheets.FindIndex(n => n.name == Statics.randomRewardExcel.sheetName);
        if (index != -1)
            Statics.randomRewardExcel.init(sheets[index]);
        index = sheets.FindIndex(n => n.name == Statics.rewardExcel.sheetName);
        if (index != -1)
            Statics.rewardExcel.init(sheets[index]);
        index = sheets.FindIndex(n => n.name == Statics.shopItemExcel.sheetName);
        if (index != -1)
            Statics.shopItemExcel.init(sheets[index]);
        index = sheets.FindIndex(n => n.name == Statics.consumableItemExcel.sheetName);
        if (index != -1)
            Statics.consumableItemExcel.init(sheets[index]);
        index = sheets.FindIndex(n => n.name == Statics.resetShopItemExcel.sheetName);
        if (index != -1)
            Statics.resetShopItemExcel.init(sheets[index]);
    }

    /// <summary>
    /// Push uses this to compress the JSON before storing it in ProtocolProcessor.cryptoData.
    /// </summary>
    public Crypto crypto = new Crypto();
}
