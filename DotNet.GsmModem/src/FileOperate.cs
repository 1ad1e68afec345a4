/*
 * Lists the file names in a folder, optionally keeping only those with a given extension. It also
 * tests whether a file can be opened with no sharing. Both methods are static and keep no state.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DotNet.GsmModem
{
    public static class FileOperate
    {
        /// <summary>
        /// 获取文件夹中指定后缀名的文件名
        /// </summary>
        /// <param name="path"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static List<string> GetFileNames(string path, string extension)
        {
            List<string> files = null;

            // A null or empty path returns null instead of an empty list.
            if (!string.IsNullOrEmpty(path))
            {
                // Errors from Directory.GetFiles, such as a missing folder, reach the caller.
                string[] filePaths = Directory.GetFiles(path);

                files = new List<string>();

                try
                {
                    if (filePaths != null && filePaths.Length > 0)
                    {
                        foreach (var filePath in filePaths)
                        {
                            // Only the name is returned, without its folder.
                            string fileName = Path.GetFileName(filePath);

                            if (string.IsNullOrEmpty(extension))
                            {
                                //如果没有指定后缀名，则返回所有的文件名
                                files.Add(fileName);
                            }
                            else
                            {
                                // The extension is the text after the last '.' of the full path,
                                // compared case-insensitively, so it is passed without a dot:
                                // "C:\pool\a.TXT" matches "txt" but not ".txt".
                                string[] fileNameArr = filePath.Split('.');

                                if (fileNameArr[fileNameArr.Length - 1].ToLower() == extension.ToLower())
                                {
                                    files.Add(fileName);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    files = null;

                    throw ex;
                }
            }

            return files;
        }

        /// <summary>
        /// 判断文件是否被打开
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsFileInUse(string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    // FileShare.None makes the open fail while any other handle is held on the
                    // file.
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        fs.Close();

                        return false;
                    }
                }
                catch
                {
                    // Any failure, including lack of permission, is reported as in use.
                    return true;
                }
            }

            // A file that does not exist counts as not in use.
            return false;
        }
    }
}
