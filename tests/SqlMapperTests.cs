/*
 * Tests for SqlMapper, which turns a dictionary of filter values into a Condition string and a
 * Paras dictionary of parameters. Key prefixes such as Begin, End, Like, UnLike, PK and Null pick
 * the comparison, and the tests check column naming, value conversion and parameter renaming. They
 * also check the placeholder and concatenation symbols and whether parameters carry over between
 * calls. One test runs the program's entry point and checks what it prints to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace TestSqlBuilder.Tests
{
    public class SqlMapperTests
    {
        /// <summary>
        /// 以 ":" 为参数符号、"||" 为连接符的数据库
        /// </summary>
        class OracleSqlMapper : SqlMapper
        {
            public OracleSqlMapper()
            {
                pSymbol = ":";
                cSymbol = "||";
            }
        }

        [Fact]
        public void ProgramPrintsAllThreeSections()
        {
            var output = new StringWriter();
            // Keeping the original writer and restoring it in finally means later tests still
            // write to the real console even if the entry point throws.
            var stdout = Console.Out;
            Console.SetOut(output);
            try
            {
                // The target is null because the entry point is static, and an empty string array
                // is passed as its args.
                typeof(User).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(stdout);
            }
            var text = output.ToString();
            Assert.Contains("BeginAge:18      System.Int32", text);
            Assert.Contains("t2.UserID = @UserID1", text);
            Assert.Contains("无需Mapper格式化后的条件", text);
        }

        [Fact]
        public void SelectSingleQualifiesColumnsAndConvertsStrings()
        {
            var mapper = new SqlMapper();
            // String values are converted here, so "18" is stored as the int 18 and "true" as the
            // bool true. The "t1" alias is put in front of every column.
            mapper.SelectSingle<User>(new Dictionary<string, object> { { "BeginAge", "18" }, { "LikeName", "玲" }, { "IsGirl", "true" } }, "t1");

            Assert.Equal(" t1.Age >= @BeginAge AND t1.Name like '%'+@LikeName+'%' AND t1.IsGirl = @IsGirl ", mapper.Condition);
            Assert.Equal(18, mapper.Paras["BeginAge"]);
            Assert.Equal("玲", mapper.Paras["LikeName"]);
            Assert.Equal(true, mapper.Paras["IsGirl"]);
        }

        [Fact]
        public void SelectMulityJoinsBothTablesAndRenamesRepeatedColumn()
        {
            var mapper = new SqlMapper();
            var dic = new Dictionary<string, Dictionary<string, object>>();
            dic["t1"] = new Dictionary<string, object> { { "UserID", "1" }, { "Name", "xxx" } };
            dic["t2"] = new Dictionary<string, object> { { "UserID", "1" }, { "LikeContent", "坏事" } };
            // Both tables filter on UserID, so the second one gets the parameter name UserID1 to
            // avoid a clash. The asserted key order shows that Paras keeps the order in which
            // entries were added.
            mapper.SelectMulity<User, Log>(dic, "t1", "t2");

            Assert.Equal(" t1.UserID = @UserID AND t1.Name = @Name AND t2.UserID = @UserID1 AND t2.Content like '%'+@LikeContent+'%' ", mapper.Condition);
            Assert.Equal(new[] { "UserID", "Name", "UserID1", "LikeContent" }, mapper.Paras.Keys.ToArray());
        }

        [Fact]
        public void SelectTakesTableFromKeyAndKeepsValues()
        {
            var mapper = new SqlMapper();
            // Select reads the table alias from the part of the key before the dot. It keeps
            // values as given, so "18" stays a string.
            mapper.Select(new Dictionary<string, object> { { "t1.BeginAge", "18" }, { "t2.EndCreateTime", "2013-11-05" } });

            Assert.Equal(" t1.Age >= @BeginAge AND t2.CreateTime <= @EndCreateTime ", mapper.Condition);
            Assert.Equal("18", mapper.Paras["BeginAge"]);
        }

        [Fact]
        public void SubclassSymbolsFormatLike()
        {
            var mapper = new OracleSqlMapper();
            mapper.Select(new Dictionary<string, object> { { "LikeName", "玲" } });

            Assert.Equal(" Name like '%'||:LikeName||'%' ", mapper.Condition);
        }

        [Theory]
        [InlineData("UnLikeName", " Name not like '%'+@UnLikeName+'%' ")]
        [InlineData("PKUserID", " UserID = @PKUserID ")]
        public void PrefixGivesClause(string key, string condition)
        {
            var mapper = new SqlMapper();
            mapper.Select(new Dictionary<string, object> { { key, 1 } });

            Assert.Equal(condition, mapper.Condition);
        }

        [Fact]
        public void NullPrefixReadsStringFlag()
        {
            var mapper = new SqlMapper();
            // The value chooses the test: "true" gives "is null", while "no" gives "is not null".
            mapper.SelectSingle<User>(new Dictionary<string, object> { { "NullAge", "true" }, { "NullLoginTime", "no" } });

            Assert.Equal(" Age is null AND LoginTime is not null ", mapper.Condition);
        }

        [Fact]
        public void SelectSingleThrowsForStringValueOfMissingColumn()
        {
            var mapper = new SqlMapper();

            // Content is not a User column, and a string value for it leads to an Exception.
            Assert.Throws<Exception>(() => mapper.SelectSingle<User>(new Dictionary<string, object> { { "Content", "x" } }));
        }

        [Fact]
        public void KeepParasFalseClearsAndTrueKeeps()
        {
            var mapper = new SqlMapper();
            mapper.SelectSingle<User>(new Dictionary<string, object> { { "Name", "a" } });
            // The third argument is left out, so this call replaces the earlier condition and
            // parameters.
            mapper.SelectSingle<User>(new Dictionary<string, object> { { "Age", "1" } });
            Assert.Equal(" Age = @Age ", mapper.Condition);

            // Passing true appends this clause to the earlier one with AND and keeps both
            // parameters.
            mapper.SelectSingle<User>(new Dictionary<string, object> { { "Name", "a" } }, "", true);
            Assert.Equal(" Age = @Age AND Name = @Name ", mapper.Condition);
            Assert.Equal(2, mapper.Paras.Count);
        }
    }
}
