/*
 * Tests ScriptUtilities' static helpers: the XOR transform and its key, hex and date formatting,
 * and which Encoding each CodingFile gives.
 */
using System;
using System.Text;

using Xunit;

namespace GarsaVan.DataScripter.Tests
{
	public sealed class ScriptUtilitiesTests
	{
		[Fact]
		public void XorTransformUndoesItselfAndGivesNothingWithAnEmptyKey()
		{
			try
			{
				// Repeated spaces are skipped; 300 is cut to its low byte, 44.
				ScriptUtilities.SetXorKey(" 7  300");
				Assert.Equal("G\u014d", ScriptUtilities.XorTransform("@\u0161"));
				Assert.Equal("@\u0161", ScriptUtilities.XorTransform("G\u014d"));

				ScriptUtilities.SetXorKey("");
				Assert.Equal("", ScriptUtilities.XorTransform("abc"));
			}
			finally
			{
				// The key is static state shared with other code, so it is reset here even when an
				// assertion fails.
				ScriptUtilities.SetXorKey("0");
			}
		}

		[Fact]
		public void ValuesAreFormattedForTsql()
		{
			Assert.Equal("000AFF", ScriptUtilities.HexStr(new byte[] { 0, 10, 255 }));
			Assert.Equal("20240102 13:05:07", ScriptUtilities.FormatedDateTime(new DateTime(2024, 1, 2, 13, 5, 7), "yyyyMMdd"));
		}

		[Fact]
		public void EncodingsAreGivenOrRefused()
		{
			Assert.Equal(Encoding.Default, ScriptUtilities.GetEncodingFor(CodingFile.Ansi, 0));
			Assert.Equal(Encoding.Unicode, ScriptUtilities.GetEncodingFor(CodingFile.Unicode, 0));
			Assert.Equal(Encoding.UTF8, ScriptUtilities.GetEncodingFor(CodingFile.UTF8, 0));
			// Special takes its code page from the second argument, here 1201.
			Assert.Equal(1201, ScriptUtilities.GetEncodingFor(CodingFile.Special, 1201).CodePage);
			Assert.Equal("OEM codepage is not supported here", Assert.Throws<Exception>(() => ScriptUtilities.GetEncodingFor(CodingFile.Oem, 0)).Message);
		}
	}
}
