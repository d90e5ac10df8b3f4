/*
 * Round-trips one GalroraLog through the native record that ToPtr builds and FromPtr reads back,
 * checking the fixed field widths and the flag rule.
 */
using System.Runtime.InteropServices;
using LOGGDPR;
using Xunit;

namespace Tests
{
    public class GalroraLogTests
    {
        [Fact]
        public void FieldsArePaddedAndSurviveTheNativeRecord()
        {
            var log = new GalroraLog
            {
                date = "20261217", rowid = "42", client = "A-CLIENT-NAME-LONGER-THAN-15", company = "az1",
                time = 93005, action = 'I', operation = 'R', message = "Apertura", flinvio = '1',
            };
            var ptr = log.ToPtr();
            // The first rowid character sits at offset 9, one byte plus the eight date characters,
            // and time is an Int32 at offset 142.
            Assert.Equal((byte)'4', Marshal.ReadByte(ptr, 1 + 8));
            Assert.Equal(93005, Marshal.ReadInt32(ptr, 142));

            var copy = new GalroraLog();
            copy.FromPtr(ptr);
            Assert.Equal("20261217", copy.date);
            // Short text is padded with spaces to its width (rowid to 6, message to 3807) and long
            // text is cut (client to 15).
            Assert.Equal("42    ", copy.rowid);
            Assert.Equal("A-CLIENT-NAME-L", copy.client);
            Assert.Equal("az1", copy.company);
            Assert.Equal(93005u, copy.time);
            Assert.Equal('I', copy.action);
            Assert.Equal('R', copy.operation);
            Assert.Equal("Apertura", copy.message.TrimEnd());
            Assert.Equal(3807, copy.message.Length);
            Assert.Equal('1', copy.flinvio);

            copy.flinvio = 'X';
            // Any flinvio other than '1' reads back as '0'.
            Assert.Equal('0', copy.flinvio);
        }
    }
}
