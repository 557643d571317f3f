/*
 * Turns a dictionary of condition keys and values into a parameterized SQL WHERE fragment and a
 * matching parameter dictionary. A regular expression splits each key into an optional table
 * prefix, an optional operator prefix and a column name. Builder picks the operator, and the
 * overridable formatters write the clause text. SelectSingle and SelectMulity also check string
 * values against the writable properties of a given type and convert them to that property's type,
 * while Select passes values through unchanged. All three share the strCondition builder and the
 * paras dictionary, and each call clears them first unless keepParas is set; Condition and Paras
 * read the result afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace TestSqlBuilder
{
    /// <summary>
    /// SQL参数映射器
    /// </summary>
    public class SqlMapper
    {
        /// <summary>
        /// Groups: tab is an optional "name." prefix with its dot, Pre is an optional operator
        /// word, and Key is the rest. "BeginAge" gives Pre "Begin" and Key "Age". A bare "Begin"
        /// backtracks to an empty Pre and Key "Begin", because Key needs at least one character.
        /// </summary>
        static Regex reg = new Regex("^(?<tab>\\w+\\.)?(?<Pre>(PK|Begin|End|Like|UnLike|Null))?(?<Key>\\w+)$");   //规则匹配
        /// <summary>
        /// Per-type cache of writable properties, keyed by type handle and shared by all instances;
        /// the concurrent dictionary lets several threads look it up without a lock.
        /// </summary>
        private static readonly ConcurrentDictionary<RuntimeTypeHandle, IEnumerable<PropertyInfo>> TypeProperties = new ConcurrentDictionary<RuntimeTypeHandle, IEnumerable<PropertyInfo>>();//类型属性集合


        /// <summary>
        /// Protected so a subclass can change the parameter prefix and the string concatenation
        /// operator; every formatter reads them.
        /// </summary>
        protected string pSymbol = "@";                         //参数符号
        protected string cSymbol = "+";                         //连接字符串符号

        /// <summary>
        /// Each clause is appended as " clause AND", so the text always ends with a dangling AND
        /// until Condition trims it.
        /// </summary>
        private StringBuilder strCondition = new StringBuilder();   //Where条件
        /// <summary>
        /// Keys are the names the clauses reference after pSymbol; every Select method adds to this
        /// and strCondition together.
        /// </summary>
        private Dictionary<string, object> paras = new Dictionary<string, object>();    //条件参数

        /// <summary>
        /// 获取格式化后的where语句
        /// </summary>
        public string Condition
        {
            get
            {
                // Cuts the last three characters, the final AND, so " t1.Age >= @BeginAge AND"
                // becomes " t1.Age >= @BeginAge " with both outer spaces kept.
                if (strCondition.Length > 0)
                    return strCondition.ToString(0, strCondition.Length - 3);

                return strCondition.ToString();
            }
        }

        /// <summary>
        /// 格式化后的参数列表
        /// </summary>
        public Dictionary<string, object> Paras
        {
            // Returns the live dictionary, so the next call's Clear also empties any reference a
            // caller still holds.
            get { return paras; }
        }

        /// <summary>
        /// 根据类的(实例)信息生成单表Sql 
        /// </summary>
        /// <typeparam name="T">指定用作映射的类型,[属性名]即需要生成表的[列名],[属性值]即表示该列与条件值.</typeparam>
        /// <param name="entity">需要包含匹配对象</param>
        /// <param name="keepParas">是否保留之前的参数</param>
        /// <param name="tableName">表名</param>
        public void SelectSingle<T>(Dictionary<string, object> entity, string tableName = "", bool keepParas = false)
        {
            // Without keepParas, earlier clauses and parameters are discarded; SelectMulity passes
            // true so the second table adds to the first.
            if (!keepParas) Clear();
            // The dot is added here, so "t1" and "Age" give "t1.Age".
            if (tableName.Length > 0) tableName += ".";

            Type cType = typeof(T);                                     //需要多有匹配的类型

            foreach (var val in entity)
            {
                Match m = reg.Match(val.Key);//分解条件和Key
                string pre = m.Groups["Pre"].Value;             //条件
                string key = m.Groups["Key"].Value;             //属性name(表列名),也用作了参数的Key                
                // The full key, operator prefix included, becomes the parameter name, so
                // "BeginAge" is referenced as @BeginAge.
                string paraName = val.Key;

                //过滤重复参数
                int i = 0;
                while (paras.ContainsKey(paraName)) paraName = paraName + (++i);
                // The name is made unique before the clause is written. A repeat appends a rising
                // counter to the already-suffixed name: UserID, then UserID1, then UserID12.
                strCondition.AppendFormat(" {0} AND", Builder(pre, key, paraName, tableName, val.Value));

                //处理类型
                if (val.Value != null && val.Value.GetType() == typeof(string))
                {
                    // Only string values are converted to the property type, except a Null flag,
                    // which stays as given; non-string values are passed through unchecked, and the
                    // lookup that throws on an unknown column happens only for strings.
                    var p = GetPropertyType(typeof(T), key);
                    // The lookup uses the column name after the prefix is stripped, matched
                    // case-sensitively, so "BeginAge" checks Age.
                    if (p == null) throw new Exception(string.Format("在对象中没有找到给属性，对象:{0},属性:{1}", cType, key));
                    // For example, "18" for Age becomes the int 18, and Convert.ChangeType throws
                    // if the text does not parse. A Null value stays text because Builder reads it
                    // as a true/false switch.
                    if (p != typeof(string) && pre != "Null")
                        paras[paraName] = Convert.ChangeType(val.Value, p);  //省略别的特殊处理
                    else
                        paras[paraName] = val.Value;
                }
                else
                    paras[paraName] = val.Value;
            }
        }

        /// <summary>
        /// 多表多个Dictionary[表名],构成单表条件集合，T,K 对应表名1,表名2 对象
        /// </summary>
        public void SelectMulity<T, K>(Dictionary<string, Dictionary<string, object>> entity, string tableName1, string tableName2)
        {
            // Clearing once and passing keepParas true below lets both tables share one result.
            // Indexing entity throws KeyNotFoundException if either table name is missing.
            Clear();
            SelectSingle<T>(entity[tableName1], tableName1, true);
            SelectSingle<K>(entity[tableName2], tableName2, true);
        }

        /// <summary>
        /// 不需要匹配对象的条件，遵照规则：“tableName.前缀+属性”格式
        /// 前缀有：PK,Begin,End,Like,UnLike,Null,(Equal)
        /// tableName 可为空
        /// </summary>
        public void Select(Dictionary<string, object> entity)
        {
            Clear();
            foreach (KeyValuePair<string, object> data in entity)
            {

                Match m = reg.Match(data.Key);//分解条件和Key
                string pre = m.Groups["Pre"].Value;             //条件
                string attr = m.Groups["Key"].Value;             //属性name(表列名),也用作了参数的Key
                // tab keeps the dot captured by the regex and is empty when the key has no table
                // part.
                string tab = m.Groups["tab"].Value;     //表名
                // The table part is dropped, so "t1.UserID" and "t2.UserID" collide and the second
                // becomes UserID1.
                string paraName = string.Format("{0}{1}", pre, attr);//参数名称

                //过滤重复参数
                int i = 0;
                while (paras.ContainsKey(paraName)) paraName = paraName + (++i);
                // Stored as given; no type is consulted here.
                paras[paraName] = data.Value;

                strCondition.AppendFormat(" {0} AND", Builder(pre, attr, paraName, tab, data.Value));
            }
        }

        #region 生成条件

        /// <summary>
        /// 根据条件，返回SQL Where 格式
        /// </summary>
        /// <param name="pre">条件PK/Begin/End/Like/UnLike/Null</param>
        /// <param name="colName">属性名</param>
        /// <param name="paraName">参数名</param>
        /// <param name="table">表名,为空表示没有前缀</param>
        /// <param name="colValue">条件值</param>
        /// <returns></returns>
        private string Builder(string pre, string colName, string paraName, string table, object colValue = null)
        {
            // PK and keys without a prefix fall through to the default equality.
            switch (pre)
            {
                case "Like": return Like(colName, paraName, table);
                case "UnLike": return Like(colName, paraName, table, false);
                case "Begin": return Begin(colName, paraName, table);
                case "End": return End(colName, paraName, table);
                case "Equal": return Equal(colName, paraName, table);
                case "Null":
                    //如果指定了前缀为Null,可再指定一个truefalse表达式，否则为not null
                    var isNull = false;
                    // A null value or text other than "true" or "false" leaves isNull false,
                    // giving "is not null". The parameter is still added to Paras, though the
                    // clause does not use it.
                    if (colValue != null)
                        bool.TryParse(colValue.ToString(), out isNull);
                    return Null(colName, table, isNull);
                default: break;
            }
            return Equal(colName, paraName, table);
        }

        #endregion

        #region 缓存类型属性


        private static Type GetPropertyType(Type type, string propertyName)
        {
            IEnumerable<PropertyInfo> pis;
            // The first call for a type fills the cache; two threads may both build the entry, and
            // the indexer keeps whichever writes last.
            if (!TypeProperties.TryGetValue(type.TypeHandle, out pis))
            {
                pis = type.GetProperties().Where(p => p.CanWrite);
                TypeProperties[type.TypeHandle] = pis;
            }
            // Returns null when no writable property has that exact name, which makes SelectSingle
            // throw.
            var p1 = pis.SingleOrDefault(p => p.Name == propertyName);
            if (p1 != null)
                return p1.PropertyType;
            return null;

        }
        #endregion

        /// <summary>
        /// 清空条件
        /// </summary>
        private void Clear()
        {
            // Setting Length to zero empties the builder.
            strCondition.Length = 0;
            paras.Clear();
        }

        #region 可覆写的方法
        #region 格式化
        /// <summary>
        /// 格式化等于字符串
        /// </summary>
        protected virtual string Equal(string colName, string paraName, string tab)
        {
            // For example, "t1.", "Age" and "BeginAge1" give "t1.Age = @BeginAge1".
            return string.Format("{0}{1} = {2}{3}", tab, colName, pSymbol, paraName);
        }
        /// <summary>
        /// 格式化Like查询
        /// </summary>
        protected virtual string Like(string colName, string paraName, string tab, bool isLike = true)
        {
            // Builds "col like '%'+@p+'%'"; cSymbol is the string concatenation operator,
            // overridable for databases that use another one. isLike=false gives "not like".
            return string.Format("{0}{1} {2}like '%'{3}{4}{5}{3}'%'", tab, colName, isLike ? string.Empty : "not ", cSymbol, pSymbol, paraName);
        }
        /// <summary>
        /// 格式化大于
        /// </summary>
        protected virtual string Begin(string colName, string paraName, string tab)
        {
            // Inclusive lower bound, for example "t1.Age >= @BeginAge".
            return string.Format("{0}{1} >= {2}{3}", tab, colName, pSymbol, paraName);
        }
        /// <summary>
        /// 格式化小于
        /// </summary>
        protected virtual string End(string colName, string paraName, string tab)
        {
            // Inclusive upper bound, for example "t1.Age <= @EndAge".
            return string.Format("{0}{1} <= {2}{3}", tab, colName, pSymbol, paraName);
        }
        /// <summary>
        /// 格式化判断为Null
        /// </summary>
        protected virtual string Null(string colName, string tab, bool isNull)
        {
            // True gives "t1.Col is null" and false gives "t1.Col is not null"; no parameter is
            // referenced.
            return string.Format("{0}{1} is {2}null", tab, colName, isNull ? string.Empty : "not ");
        }
        #endregion
        #endregion

    }
}
