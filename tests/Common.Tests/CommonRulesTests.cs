/*
 * Checks shared helper rules in Common: the date bounds used by filters, the round trip of stored
 * passwords, how id lists are cut into bounded chunks, and how XML reading reports text it cannot
 * parse.
 */
using System;
using System.Linq;
using Leap.Timesheet.Common;
using Xunit;

namespace Leap.Timesheet.Tests
{
	public class CommonRulesTests
	{
		[Fact]
		public void DateFilterRangesCoverWholeDaysWeeksFromMondayAndMonths()
		{
			// 16 December 2026 is a Wednesday, so its week runs from Monday the 14th to Sunday the
			// 20th. Each end bound is 23:59:59, one second before the next start.
			var wednesday = new DateTime(2026, 12, 16, 15, 30, 0);
			Assert.Equal(new DateTime(2026, 12, 16), DateUtilities.GetDayStart(wednesday));
			Assert.Equal(new DateTime(2026, 12, 16, 23, 59, 59), DateUtilities.GetDayEnd(wednesday));
			Assert.Equal(new DateTime(2026, 12, 14), DateUtilities.GetWeekStart(wednesday));
			Assert.Equal(new DateTime(2026, 12, 20, 23, 59, 59), DateUtilities.GetWeekEnd(wednesday));
			var sunday = new DateTime(2026, 12, 20, 8, 0, 0);
			// A Sunday belongs to the week that began the Monday before, not to the one that
			// begins the next day.
			Assert.Equal(new DateTime(2026, 12, 14), DateUtilities.GetWeekStart(sunday));
			Assert.Equal(new DateTime(2026, 12, 1), DateUtilities.GetMonthStart(wednesday));
			Assert.Equal(new DateTime(2026, 12, 31, 23, 59, 59), DateUtilities.GetMonthEnd(wednesday));
			// 2028 is a leap year, so February ends on the 29th.
			Assert.Equal(new DateTime(2028, 2, 29, 23, 59, 59), DateUtilities.GetMonthEnd(new DateTime(2028, 2, 3)));
			// Only the date part is compared, so the test does not depend on the time of day.
			Assert.Equal(DateTime.Now.Date.AddDays(-7), DateUtilities.GetDayFromNow(7).Date);
		}

		[Fact]
		public void StoredPasswordsDecryptToWhatWasEncryptedAndCompareEncrypted()
		{
			// The non-ASCII character checks that the text survives the round trip byte for byte.
			string cipher = Cryptography.Encrypt("s3cret pässword");
			Assert.NotEqual("s3cret pässword", cipher);
			Assert.Equal("s3cret pässword", Cryptography.Decrypt(cipher));
			// The same plain text always gives the same cipher text, so two stored values can be
			// compared without decrypting either.
			Assert.Equal(cipher, Cryptography.Encrypt("s3cret pässword"));
			Assert.NotEqual(cipher, Cryptography.Encrypt("s3cret password"));
			Assert.Equal(string.Empty, Cryptography.Decrypt(string.Empty));
		}

		[Fact]
		public void SplitArrayKeepsEveryIdInOrderInBoundedChunks()
		{
			// With 2S+3 ids, where S is the chunk size, exactly three chunks are needed, since two
			// could hold at most 2S ids.
			int[] ids = Enumerable.Range(1, GeneralUtilities.SplitArraySize * 2 + 3).ToArray();
			var chunks = GeneralUtilities.SplitArray(ids);
			Assert.Equal(3, chunks.Count);
			Assert.All(chunks, c => Assert.InRange(c.Length, 1, GeneralUtilities.SplitArraySize));
			// The joined chunks equal the input, so no id is lost, duplicated or moved.
			Assert.Equal(ids, chunks.SelectMany(c => c));
			// Empty input gives no chunks at all, not one empty chunk.
			Assert.Empty(GeneralUtilities.SplitArray(new int[0]));
		}

		[Fact]
		public void UnreadableXmlKeepsItsTextInTheException()
		{
			// The exception keeps the raw input in Buffer, so a caller can log the text that
			// failed.
			var ex = Assert.Throws<XmlDeserializationException>(() => XmlHelper.Deserialize<DateTimeHolder>("<Broken>"));
			Assert.Equal("<Broken>", ex.Buffer);
			// The ampersand checks that the text is escaped on writing and restored on reading.
			var back = XmlHelper.Deserialize<DateTimeHolder>(XmlHelper.Serialize(new DateTimeHolder { Name = "a&b" }));
			Assert.Equal("a&b", back.Name);
		}

		public class DateTimeHolder
		{
			public string Name { get; set; }
		}
	}
}
