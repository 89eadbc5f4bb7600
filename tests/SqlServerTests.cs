/*
 * Checks the test server through SqlClient alone. A row of types must come back with each column
 * as its .NET type, and a query on a missing table must raise a SqlException that carries the
 * server's message, as the export tests expect.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

using Xunit;

namespace GarsaVan.DataScripter.Tests
{
	/// <summary>
	/// The SQL Server stand-in as SqlClient sees it.
	/// </summary>
	[Collection("Program")]
	public sealed class SqlServerTests
	{
		[Fact]
		public void ValuesArriveTypedAndErrorsAsSqlException()
		{
			// The appended Database key names the same setting as Initial Catalog; the later
			// value, test, is the one used.
			using(SqlConnection cnn=new SqlConnection(Program.ConnectionString+";Database=test"))
			{
				cnn.Open();
				using(SqlDataReader dr=new SqlCommand("SELECT * FROM [dbo].[types] WHERE id = 1", cnn).ExecuteReader())
				{
					dr.Read();
					Assert.Equal(new object[] { new byte[] { 1 }, 1, true, new DateTime(2024, 1, 2, 13, 5, 0, 250), new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff"), new byte[] { 10, 11 }, 12.50m, 0.25, "O'Brien", 5000000000L, new TimeSpan(0, 13, 5, 0, 250), new DateTimeOffset(2024, 1, 2, 13, 5, 0, 250, TimeSpan.FromHours(2)) },
						Enumerable.Range(0, dr.FieldCount).Select(dr.GetValue));
				}

				// The first error's Message is the server's text unchanged.
				SqlException e=Assert.Throws<SqlException>(() => new SqlCommand("SELECT * FROM missing", cnn).ExecuteScalar());
				Assert.Equal("no such table: missing", e.Errors[0].Message);
			}
		}
	}
}
