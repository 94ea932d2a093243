/*
 * Reads three app settings, picks a gacutil-style executable by framework version, and runs it
 * once per DLL found under the configured folder, either installing by full path or removing by
 * bare assembly name. Each run's output is captured and appended to GacInstaller.log only when the
 * exit code is nonzero. Missing settings, an unrecognised Type and any exception are also appended
 * to that log instead of reaching the caller.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace GacInstall
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                string strGacutilPath = string.Empty;
                // AppSettings yields null for a missing key, which the IsNullOrEmpty checks below
                // catch.
                string strType = ConfigurationSettings.AppSettings["Type"];
                string strAssemblyPath = ConfigurationSettings.AppSettings["AssemblyPath"];
                string strFramework = ConfigurationSettings.AppSettings["Framework"];
                string strAssemblyName = string.Empty;
                string strOption = string.Empty;
                
                if (!string.IsNullOrEmpty(strType) && !string.IsNullOrEmpty(strAssemblyPath) && !string.IsNullOrEmpty(strFramework))
                {
                // A Framework value other than "4.0", "2.0" or "3.5" leaves strGacutilPath empty,
                // so the first Start throws and the outer catch logs it.
                if (strFramework.ToLower().Equals("4.0"))
                    {
                        strGacutilPath = "SyncGacutil_40.exe";
                    }
                else if (strFramework.ToLower().Equals("2.0") || strFramework.ToLower().Equals("3.5"))
                    {
                        strGacutilPath = "SyncGacutil.exe";
                    }

                    // A Type other than install or remove leaves strOption empty, so every DLL
                    // falls into the "Configuration mismatched" branch.
                    if (strType.ToLower().Equals("install"))
                    {
                        strOption = "/i";
                    }
                    else if (strType.ToLower().Equals("remove"))
                    {
                        strOption = "/u";
                    }

                    // The search includes subfolders, and a missing folder makes GetFiles throw
                    // into the outer catch.
                    foreach (string strAssemblyPathwithName in Directory.GetFiles(strAssemblyPath, "*.dll", SearchOption.AllDirectories))
                    {
                    // Install needs the file path, while removal takes only the assembly name, so
                    // "C:\libs\Foo.dll" becomes "Foo".
                    if (strOption.ToLower().Equals("/i"))
                        {
                            strAssemblyName = strAssemblyPathwithName;
                        }
                    else if (strOption.ToLower().Equals("/u"))
                        {
                            strAssemblyName = Path.GetFileNameWithoutExtension(strAssemblyPathwithName);
                        }

                        if (!string.IsNullOrEmpty(strAssemblyName) && !string.IsNullOrEmpty(strOption))
                        {
                            // The name is wrapped in quotes so a path with spaces stays one
                            // argument, as in /i "C:\my libs\Foo.dll".
                            Process gacUtilProcess = new Process()
                            {
                                StartInfo =
                                {
                                    FileName = strGacutilPath,
                                    Arguments =strOption+" \""+strAssemblyName+"\"",
                                    CreateNoWindow = true,
                                    UseShellExecute = false,    
                                    RedirectStandardOutput = true,
                                }
                            };
                            gacUtilProcess.Start();
                            // The output is read to its end first, so that a full pipe cannot
                            // hold the utility up.
                            string strOutput = gacUtilProcess.StandardOutput.ReadToEnd();
                            gacUtilProcess.WaitForExit();
                            // Output from successful runs is read but discarded.
                            if (gacUtilProcess.ExitCode != 0)
                            {
                                File.AppendAllText("GacInstaller.log", "\r\n\r\nDate Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + strOutput.Trim() + "\r\n\r\n" + new string('*', 65));
                            }
                            gacUtilProcess.Dispose();
                        }
                        else
                        {
                            File.AppendAllText("GacInstaller.log", "\r\n\r\nDate Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : Configuration mismatched\r\n\r\n" + new string('*', 65));
                        }
                    }
                }
                else
                {
                    File.AppendAllText("GacInstaller.log", "\r\n\r\nDate Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : Configuration mismatched\r\n\r\n" + new string('*', 65));
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop, so DLLs after the failing one are not processed.
                File.AppendAllText("GacInstaller.log", "\r\n\r\nDate Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + ex.Message + "\r\n\r\n" + new string('*', 65));
            }

        }
    }
}
