/*
 * Static helpers that each open a new HistoryContext: creating the database, inserting one
 * message, passing history queries through, and a load test. In the load test, nine parallel
 * workers keep inserting messages without end and log how long each insert takes.
 */
using Microsoft.EntityFrameworkCore;
using IxbeVex;
using System.Diagnostics;

namespace JalmeBex {
    public class HistoryEF {

        public static void test() {
            int index = 0;
            // Runs iterations 0 to 8 in parallel, and since each loops forever, test never
            // returns.
            Parallel.For(0, 9, i => {
                int tid = Thread.CurrentThread.ManagedThreadId;
                // Each worker has its own context, so its inserts do not share change tracking
                // with the other workers.
                var db = new HistoryContext();
                db.Database.EnsureCreated();
                while (true) {
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    stopwatch.Start();
                    var msg = new MyMsgMsg {
                        MsgId = Guid.NewGuid().ToString(),
                        SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        AlmTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        SendTimes = index++,
                        Content = $"线程 {tid} 随机测试数据"
                    };
                    db.Msgs.Add(msg);
                    db.SaveChanges();
                    stopwatch.Stop();
                    MyLogger.Info($"线程 {tid} 写一条消息 {stopwatch.ElapsedMilliseconds} ms, {msg.SendTimes}");
                }
            });
        }

        public static List<MyMsgMsg> QueryHistory(string boxName, string tmStart, string tmStop, string content, string src, string dst, string dstUserName, string msgid, SendStatus sendstatus, SendMethod sendmethod) {
            MyLogger.Info("query history  " + boxName);
            var context = new HistoryContext();
            // Null when the query failed, as QueryHistory on the context returns null after
            // logging.
            var arHistory = context.QueryHistory(boxName, tmStart, tmStop, content, src, dst, dstUserName, msgid, sendstatus, sendmethod);
            return arHistory;
        }
        public static void CreateDataBase() {
            // 创建新的数据库
            var context = new HistoryContext();
            // EnsureCreated returns true only when it created the database, and false when the
            // database already existed.
            var isCreated = context.Database.EnsureCreated();
            if (isCreated) {
                MyLogger.Warn("create history success ");
            }
            else {
                MyLogger.Error("create history failed, already exist ");
            }
        }

        /// <summary>
        /// EF usually wraps database errors, so the inner exception is logged as well; failures are
        /// not passed on to the caller.
        /// </summary>
        public static void InsertHisory(MyMsgMsg myMsgMsg) {
            try {
                var db = new HistoryContext();
                db.Msgs.Add(myMsgMsg);
                db.SaveChanges();
            }
            catch (Exception ex) {
                MyLogger.Error(ex.Message);
                if (ex.InnerException != null) {
                    MyLogger.Error(ex.InnerException.ToString());
                }
            }
        }


    }
}
