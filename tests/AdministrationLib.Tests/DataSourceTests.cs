/*
 * Checks that DataSource reports failures of SQL text and of stored procedures through ReturnCode,
 * without throwing.
 */
using System.Data;
using COSystemLib;
using COSystemLib.Base;
using Xunit;

namespace AdministrationLib.Tests
{
    [Collection("Database")]
    public class DataSourceTests
    {
        [Fact]
        public void BadSql_ReturnsErrorAndMessage_WithoutThrowing()
        {
            DataTable dt = new DataTable();
            // "Form" in place of From makes the statement invalid, so Code is Error and Message is
            // filled.
            ReturnCode query = DataSource.Query("Select * Form System_Users", null, dt);
            Assert.Equal(FuncReturnCode.Error, query.Code);
            Assert.False(string.IsNullOrEmpty(query.Message));
            ReturnCode proc = DataSource.RunProc("No_Such_Procedure", new ParameterList());
            Assert.Equal(FuncReturnCode.Error, proc.Code);
            Assert.Contains("No_Such_Procedure", proc.Message);
        }
    }
}
