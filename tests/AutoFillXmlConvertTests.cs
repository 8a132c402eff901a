/*
 * Checks AutoFillXmlConvert.Convert: each AutoFillDictEntry, self-closing or not, becomes its
 * entryId, four tabs, its entryType, a newline and a space, and malformed XML yields the entries
 * read before the fault instead of an exception.
 */
using PlatformExtension;
using Xunit;

namespace Tests
{
    public class AutoFillXmlConvertTests
    {
        [Fact]
        public void ConvertReadsEveryEntrySelfClosingOrNot()
        {
            string xml = "<Dict><AutoFillDictEntry entryId=\"1\" entryType=\"A\" />" +
                "<AutoFillDictEntry entryId=\"2\" entryType=\"B\"></AutoFillDictEntry>" +
                "<AutoFillDictEntry entryId=\"3\" entryType=\"C\" /></Dict>";
            Assert.Equal(new[] { "1\t\t\t\tA\n ", "2\t\t\t\tB\n ", "3\t\t\t\tC\n " }, AutoFillXmlConvert.Convert(xml));
        }

        [Fact]
        public void ConvertReturnsEntriesReadBeforeMalformedXml()
        {
            string xml = "<Dict><AutoFillDictEntry entryId=\"7\" entryType=\"A\" /><Broken></Dict>";
            Assert.Equal(new[] { "7\t\t\t\tA\n " }, AutoFillXmlConvert.Convert(xml));
        }
    }
}
