/*
 * Computes a file's MD5 digest, choosing by size between streaming the file and reading it whole.
 */
using System.IO;

using System.Security.Cryptography;



namespace System.IO

{

    public static class FileInfoExtensions

    {
        /// <summary>
        /// 获取大文件的MD5码
        /// </summary>
        public static byte[] GetMD5ForLargeFile(this FileInfo fi)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            // FileShare.ReadWrite lets the file be opened while other handles read or write it;
            // the stream is hashed in pieces rather than loaded whole.
            using (FileStream fileStream = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return md5.ComputeHash(fileStream);
            }
        }
        /// <summary>
        /// 获取小文件的MD5
        /// </summary>
        public static byte[] GetMD5ForSmallFile(this FileInfo fi)
        {
            var md5 = new MD5CryptoServiceProvider();
            return md5.ComputeHash(File.ReadAllBytes(fi.FullName));
        }
        /// <summary>
        /// 获取文件的MD5
        /// </summary>
        public static byte[] GetMD5(this FileInfo fi)
        {
            // Files over 10 MiB (10,485,760 bytes) are streamed; files at or below that size are
            // read fully into memory.
            if (fi.Length > (1024 * 1024) * 10)
            {
                return fi.GetMD5ForLargeFile();
            }
            return fi.GetMD5ForSmallFile();
        }
    }

}
