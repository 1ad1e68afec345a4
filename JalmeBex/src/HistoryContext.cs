/*
 * EF Core context over the SQLite file history.db, given as a relative path and so resolved
 * against the current directory. MyObject rows and its MyMsgMsg subtype share one table, Datas,
 * told apart by an ObjectType discriminator column, and the listed members are kept out of the
 * schema. QueryHistory builds a raw SQL filter from the non-empty arguments and returns the
 * matching messages newest first.
 */
using Microsoft.EntityFrameworkCore;
using IxbeVex;

namespace JalmeBex {
    public class HistoryContext : DbContext {

        /// <summary>
        /// Both sets read and write the same Datas table through the shared hierarchy.
        /// </summary>
        public DbSet<MyObject> MyObjects { get; set; }
        public DbSet<MyMsgMsg> Msgs { get; set; }


        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
                => optionsBuilder.UseSqlite($"Data Source=history.db");

        protected override void OnModelCreating(ModelBuilder modelBuilder) {
            // Saved MyMsgMsg rows get the value "MyMsgMsg" in the ObjectType column.
            modelBuilder.Entity<MyObject>()
                .HasDiscriminator<string>("ObjectType")
                .HasValue<MyMsgMsg>("MyMsgMsg");

            modelBuilder.Entity<MyObject>(entity => {
                entity.ToTable("Datas"); // 映射表名
            });

            modelBuilder.Entity<MyObject>(entity => {
                // Ignored members get no column, so their values are not saved and are not read
                // back from the database.
                entity.Ignore(b => b.UI);// 忽略不必存储的成员 
                entity.Ignore(b => b.MyParent);// 忽略不必存储的成员 
                entity.Ignore(b => b.Name);// 忽略不必存储的成员 
                entity.Ignore(b => b.Comment);// 忽略不必存储的成员
                entity.Ignore(b => b.Enable);// 忽略不必存储的成员
                entity.Ignore(b => b.TotalCount);// 忽略不必存储的成员
                entity.Ignore(b => b.AlarmCount);// 忽略不必存储的成员
                entity.Ignore(b => b.DeviceErrorCode);// 忽略不必存储的成员
            });

            modelBuilder.Entity<MyMsgMsg>(entity => {
                entity.Ignore(b => b.TagComment);// 忽略不必存储的成员 
                entity.Ignore(b => b.NotSendEnable);// 忽略不必存储的成员 
                entity.Ignore(b => b.NotSendIntVal);// 忽略不必存储的成员 
            });
        }

        /// <summary>
        /// Text filters are substring LIKE matches, and all conditions are joined with And.
        /// </summary>
        public List<MyMsgMsg> QueryHistory(string boxName, string tmStart, string tmStop, string content, string src, string dst, string dstUserName, string msgid, SendStatus sendstatus, SendMethod sendmethod) {
            try {
                List<string> conditions = new List<string>();
                List<object> parameters = new List<object>();
                if (msgid != null && msgid != "") {
                    // The placeholder number is taken before the value is added, so each {n}
                    // matches parameters[n]. For example, content and src give " content like {0}
                    // " and " src like {1} " with "%content%" and "%src%", and FromSqlRaw sends
                    // them as parameters.
                    conditions.Add(" msgid like {" + parameters.Count + "} ");
                    parameters.Add("%" + msgid + "%");
                }
                if (content != null && content != "") {
                    conditions.Add(" content like {" + parameters.Count + "} ");
                    parameters.Add("%" + content + "%");
                }
                if (src != null && src != "") {
                    conditions.Add(" src like {" + parameters.Count + "} ");
                    parameters.Add("%" + src + "%");
                }
                if (dst != null && dst != "") {
                    conditions.Add(" dst like {" + parameters.Count + "} ");
                    parameters.Add("%" + dst + "%");
                }
                if (dstUserName != null && dstUserName != "") {
                    conditions.Add(" DstUserName like {" + parameters.Count + "} ");
                    parameters.Add("%" + dstUserName + "%");
                }
                // An enum value of 0 means no filter; other values are written into the SQL as
                // integers rather than parameters.
                if (sendstatus != 0) {
                    conditions.Add($" sendstatus == {(int)sendstatus} ");
                }
                if (sendmethod != 0) {
                    conditions.Add($" sendmethod == {(int)sendmethod} ");
                }
                if (tmStart != null && tmStart != "") {
                    // Times are compared as text with strict bounds, so the bounds filter
                    // correctly only when they use the stored format, such as yyyy-MM-dd
                    // HH:mm:ss.fff.
                    conditions.Add(" sendtime > {" + parameters.Count + "} ");
                    parameters.Add(tmStart);
                }
                if (tmStop != null && tmStop != "") {
                    conditions.Add(" sendtime < {" + parameters.Count + "} ");
                    parameters.Add(tmStop);
                }
                string conds = "";
                int num = conditions.Count;
                // With conditions a, b and c, the result is "a And b And c"; with none it stays
                // empty.
                for (int i = 0; i < num; i++) {
                    conds += conditions[i];
                    if (i != num - 1) {
                        conds += " And ";
                    }
                }
                // An empty filter drops the where clause and returns the whole table.
                var sql = "SELECT * FROM Datas" + (conds != "" ? " where " + conds : "") + " order by sendtime desc";
                var arHistory = Msgs.FromSqlRaw(sql, parameters.ToArray()).ToList();
                return arHistory;
            }
            catch (Exception ex) {
                MyLogger.Error(ex.Message);
            }
            // Reached only after an exception, so callers get null rather than an empty list on
            // failure.
            return null;
        }

    }

}
