/*
 * Declares an empty Main1 marked STAThread, which is not the entry point because C# requires one
 * named Main. It also holds plain data classes: one for a captcha, and one for a project with its
 * server URLs and its list of boxes, each box named with a serial number and a file.
 */
using System;
using System.Collections.Generic;

namespace IxbeVex
{
    static class Program
    {
        

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main1()
        {
           
        }
    }
    public class CaptchaClass
    {
        /// <summary>
        /// Identifies the captcha whose image is held in imageBytes.
        /// </summary>
        public string captchaId;
        public byte[] imageBytes;
    }
    public class ProjectInfo
    {
        public string Name { get; set; }
        public string ServerApiUrl { get; set; }
        public string ServerWebUrl { get; set; }
        public List<BoxInfo> BoxList { get; set; }
        /// <summary>
        /// Stores the given list reference itself, so later changes to that list show up in
        /// BoxList.
        /// </summary>
        public ProjectInfo(string name, string serverApiUrl, string serverWebUrl, List<BoxInfo> boxList)
        {
            Name = name;
            BoxList = boxList;
            ServerApiUrl = serverApiUrl;
            ServerWebUrl = serverWebUrl;
        }
    }
    public class BoxInfo
    {
        public string Name { get; set; }
        public string SN { get; set; }
        public string FileName { get; set; }
        public BoxInfo(string name, string sn, string fileName)
        {
            Name = name;
            SN = sn;
            FileName = fileName;
        }
    }
}
