/*
 * Carries one job's file settings. The constructor sets the name parts, while ExecuteJobFunction
 * later fills in RootPath and extends FileName.
 */
namespace GALREVAN.Metadata.ExportApis.Controllers;

public class JobFileInfo
{
    public readonly bool Force;
    public string RootPath { get; set; }

    public string FolderFile { get; set; }
    


    public string FunctionName { get; set; }
    
    public string FileName { get; set; }
    
    public string Extension { get; set; }

    public JobFileInfo(bool force, string functionName, string folderFile, string fileName, string extension)
    {
        Force = force;
        FunctionName = functionName;
        FileName = fileName;
        FolderFile = folderFile;
        Extension = extension;
    }
}
