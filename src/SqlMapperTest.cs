/*
 * A console demo that drives SqlMapper in three ways and prints the WHERE text and parameters each
 * produces. The first run maps one table against User. The second joins two tables against User
 * and Log through SelectMulity. The third uses table-qualified keys with Select and no type. One
 * mapper is reused, so each call replaces the previous output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TestSqlBuilder
{
    class Program
    {
        static void Main(string[] args)
        {
            var sql = @"select * from Users t1 where ";
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // The string "18" is converted to int for Age; the int 80 below is stored as given,
            // since only strings are converted.
            dic["BeginAge"] = "18";                 //起始年龄18
            dic["EndAge"] = 80;                     //终止80年
            dic["LikeName"] = "玲";                 //名称包含玲
            // There is no operator prefix, so this is an equality, and "true" becomes a bool.
            dic["IsGirl"] = "true";                 //是否女
            // A DateTime is stored as given; the string on the next line is converted back to
            // DateTime by Convert.ChangeType.
            dic["BeginLoginTime"] = DateTime.Now.AddDays(-7);//上次登陆时间从7天前开始
            dic["EndLoginTime"] = DateTime.Now.ToString();  //上次登陆到现在为止

            SqlMapper mapper = new SqlMapper();
            // "t1" becomes the "t1." column prefix, matching the alias in sql.
            mapper.SelectSingle<User>(dic,"t1");

            Console.WriteLine("格式化后的SQL语句");
            Console.WriteLine(" {0}{1}", sql, mapper.Condition);
            Console.WriteLine("格式化后的参数");
            foreach (var item in mapper.Paras)
            { Console.WriteLine("{0}:{1}      {2}", item.Key, item.Value, item.Value.GetType()); }

            //多表查询
            Console.WriteLine();
            Console.WriteLine();
            sql = @"select * from User t1 inner join Log t2 on t1.UserID=t2.UserID where ";
            var dic2 = new Dictionary<string, Dictionary<string, object>>();
            dic2["t1"] = new Dictionary<string, object>();
            // Both tables have UserID, so the t2 parameter is named UserID1.
            dic2["t1"]["UserID"] = "1";
            dic2["t1"]["Name"] = "xxx";
            dic2["t1"]["BeginAge"] = "18";            //起始年龄18
            dic2["t1"]["EndAge"] = 80;                //终止80年
            dic2["t1"]["LikeName"] = "玲";            //名称包含玲
            dic2["t1"]["IsGirl"] = "true";            //是否女
            dic2["t1"]["BeginLoginTime"] = DateTime.Now.AddDays(-7); //上次登陆时间从7天前开始
            dic2["t1"]["EndLoginTime"] = DateTime.Now.ToString();   //上次登陆到现在为止

            dic2["t2"] = new Dictionary<string, object>();
            dic2["t2"]["LogID"] = "1";
            dic2["t2"]["UserID"] = "1";
            dic2["t2"]["LikeContent"] = "坏事";      //内容包含坏事
            dic2["t2"]["IsCreasy"] = "false";        //是否疯狂
            // With no prefix this is an equality, and the string is converted to DateTime for
            // Log.CreateTime.
            dic2["t2"]["CreateTime"] = "2013-11-05 10:52:37";        //创建时间

            //要对应表名称
            mapper.SelectMulity<User, Log>(dic2, "t1", "t2");
            Console.WriteLine("格式化后的SQL语句");
            Console.WriteLine(" {0}{1}", sql, mapper.Condition);
            Console.WriteLine("格式化后的参数");
            foreach (var item in mapper.Paras)
            { Console.WriteLine("{0}:{1}      {2}", item.Key, item.Value, item.Value.GetType()); }


            //不用匹配对象 多表查询通用Where拼装
            dic.Clear();
            // Select reads the table from the key itself and converts nothing, so these values
            // keep their types.
            dic["t1.UserID"] = 1;
            dic["t1.Name"] = "xxx";
            dic["t1.BeginAge"] = 18;                 //起始年龄18
            dic["t1.EndAge"] = 80;                     //终止80年
            dic["t1.LikeName"] = "玲";                 //名称包含玲
            dic["t1.IsGirl"] = true;                 //是否女
            dic["t1.BeginLoginTime"] = DateTime.Now.AddDays(-7);//上次登陆时间从7天前开始
            dic["t1.EndLoginTime"] = DateTime.Now.ToString();  //上次登陆到现在为止

            dic["t2.LogID"] = 1;
            // This collides with t1.UserID and becomes the parameter UserID1.
            dic["t2.UserID"] = 1;
            dic["t2.LikeContent"] = "坏事";             //内容包含坏事
            dic["t2.IsCreasy"] = false;                  //是否疯狂
            dic["t2.CreateTime"] = DateTime.Parse("2013-11-05 10:52:37");  //创建时间
            mapper.Select(dic);
            Console.WriteLine("");
            Console.WriteLine("");
            Console.WriteLine("无需Mapper格式化后的条件");
            // Only the condition is printed; the parameters stay in mapper.Paras.
            Console.WriteLine(mapper.Condition);
        }
    }

    /// <summary>
    /// Property names must match the keys after the prefix is stripped, case-sensitively, and must
    /// have setters to be found.
    /// </summary>
    public class User
    {
         #region //用作匹配
         public int UserID { get; set; }
         public string Name { get; set; }
         public int Age { get; set; }
         public bool IsGirl { get; set; }
         public DateTime  LoginTime { get; set; }
        #endregion
    }

    /// <summary>
    /// "LikeContent" looks up Content, while "CreateTime" has no prefix and looks up itself.
    /// </summary>
    public class Log
    {
        #region //用作匹配
        public int UserID { get; set; }
        public string Content { get; set; }
         public int LogID { get; set; }
                  public DateTime CreateTime { get; set; }
         public bool IsCreasy { get; set; }
        #endregion
    }
}
