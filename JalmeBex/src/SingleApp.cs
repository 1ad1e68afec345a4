/*
 * Reports another running instance when any process with the given name has an Id different from
 * the current process's Id; it returns true at the first match.
 */
using System.Diagnostics;
using IxbeVex;

namespace JalmeBex;

class SingleApp
{
    /// <summary>
    /// 检查进程winName是否已经在运行
    /// </summary>
    /// <param name="winName"></param>
    /// <returns></returns>
    public static bool IsProcessRunning(string winName)
    {
        var status = false;
        var currentProcess = Process.GetCurrentProcess();

        var myWins = Process.GetProcessesByName(winName);
        foreach (var winItem in myWins)
        {
            if (winItem.Id != currentProcess.Id)
            {
                status = true;
                return status;
            }
        }

        return status;
    }
}
