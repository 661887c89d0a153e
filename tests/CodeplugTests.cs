/*
 * Unit tests that pin down the Codeplug formats with hand-written hex. unpackCodeplugData and
 * packCodeplugData use 5-byte records of a one-byte index and a big-endian 32-bit value, and the
 * version-1 unpacker uses index, count and data blocks. The byte helpers are checked separately.
 * Each test works on its own new Codeplug, so no state carries between tests.
 */
using System;
using Xunit;

namespace accycp.Tests
{
    public class CodeplugTests
    {
        // Product 0 as a caller defines it: the example's four elements
        // and a TextBox of size 16.
        static Codeplug newCodeplug()
        {
            Codeplug cp = new Codeplug();
            // Five items make indices 0 to 4 valid, so index 9 in the bad-block case is out of
            // range.
            cp.cpItemsCount = new byte[] { 5 };
            add(cp, "channel", 0, 32, "NumericUpDown", true);
            add(cp, "volume", 1, 32, "NumericUpDown", true);
            add(cp, "name", 2, 8, "TextBox", false);
            add(cp, "timeout", 3, 32, "NumericUpDown", true);
            add(cp, "levels", 4, 16, "TextBox", false);
            return cp;
        }

        static void add(Codeplug cp, string tag, ushort index, ushort size, string type, bool edit)
        {
            cp.cpDict.Add(tag, new Element { tag = tag, product = 0, index = index, size = size, type = type, edit = edit });
        }

        [Fact]
        public void unpackCodeplugData_SetsRecordedElementsAndUnsetsLaterOnes()
        {
            Codeplug cp = newCodeplug();
            // Two records: index 0 with value 7, and index 1 with 0x12C, which is 300; timeout
            // gets the unset value and the non-editable name stays null.
            Assert.True(cp.unpackCodeplugData(0, Convert.FromHexString("0000000007010000012C")));
            Assert.Equal(new decimal[] { 7 }, cp.cpDict["channel"].value);
            Assert.Equal(new decimal[] { 300 }, cp.cpDict["volume"].value);
            Assert.Equal(new decimal[] { Codeplug.CODEPLUG_UNSET_VALUE }, cp.cpDict["timeout"].value);
            Assert.Null(cp.cpDict["name"].value);

            cp.cpDict["name"].value = new decimal[] { 65 };
            cp.cpDict["timeout"].value = new decimal[] { 5 };
            // This block holds one record, for index 2, yet name keeps 65 because it is not
            // editable, while timeout, whose index is later, is reset to unset.
            Assert.True(cp.unpackCodeplugData(0, Convert.FromHexString("0200000009")));
            Assert.Equal(new decimal[] { 65 }, cp.cpDict["name"].value);
            Assert.Equal(new decimal[] { Codeplug.CODEPLUG_UNSET_VALUE }, cp.cpDict["timeout"].value);
        }

        [Theory]
        [InlineData("00000000")]        // not a multiple of 5
        [InlineData("0900000001")]      // index past the product's items
        public void unpackCodeplugData_RejectsBadBlock(string hex)
        {
            Assert.False(newCodeplug().unpackCodeplugData(0, Convert.FromHexString(hex)));
        }

        [Fact]
        public void unpackCodeplugData_Ver1_FillsElementByTypeAndSize()
        {
            Codeplug cp = newCodeplug();
            // Index 0002 selects name, and count 0003 takes three of the four data bytes, one
            // value per byte since its size is 8.
            Assert.True(cp.unpackCodeplugData_Ver1(0, Convert.FromHexString("0002000341424344")));
            Assert.Equal(new decimal[] { 65, 66, 67 }, cp.cpDict["name"].value);

            // levels has size 16, so its four bytes become two 16-bit values.
            Assert.True(cp.unpackCodeplugData_Ver1(0, Convert.FromHexString("000400040102A0B0")));
            Assert.Equal(new decimal[] { 0x0102, 0xA0B0 }, cp.cpDict["levels"].value);

            cp.cpDict["volume"].value = new decimal[] { 1, 2 };
            // The one 32-bit value overwrites only the first slot, and the existing second entry,
            // 2, survives.
            Assert.True(cp.unpackCodeplugData_Ver1(0, Convert.FromHexString("0001000401020304")));
            Assert.Equal(new decimal[] { 0x01020304, 2 }, cp.cpDict["volume"].value);

            // Index 7 has no element, so the block is rejected.
            Assert.False(cp.unpackCodeplugData_Ver1(0, Convert.FromHexString("0007000401020304")));
        }

        [Fact]
        public void packCodeplugData_WritesEditableElementsAndShrinksBuffer()
        {
            Codeplug cp = newCodeplug();
            // Index 3 sets timeout; name is set afterwards but, being non-editable, is not packed.
            cp.unpackCodeplugData(0, Convert.FromHexString("0000000007010000012C03DEADBEEF"));
            cp.cpDict["name"].value = new decimal[] { 65 };

            byte[] cpData = new byte[40];
            byte[] packed = cp.packCodeplugData(0, ref cpData);
            // The returned array is the one left in cpData, trimmed from 40 bytes to 15, which is
            // three records.
            Assert.Same(cpData, packed);
            Assert.Equal("0000000007010000012C03DEADBEEF", Convert.ToHexString(cpData));

            Codeplug copy = newCodeplug();
            Assert.True(copy.unpackCodeplugData(0, cpData));
            foreach (string tag in new[] { "channel", "volume", "timeout" })
            {
                Assert.Equal(cp.cpDict[tag].value, copy.cpDict[tag].value);
            }

            byte[] small = new byte[10];
            // Ten bytes cannot hold the three 5-byte records, so packing returns null.
            Assert.Null(cp.packCodeplugData(0, ref small));
        }

        [Fact]
        public void byteHelpers_AreBigEndianAndIgnoreOutOfRange()
        {
            Codeplug cp = new Codeplug();
            byte[] data = new byte[7];
            cp.writeByte(data, 0, 0xAB);
            cp.writeUInt16(data, 1, 0x1234);
            cp.writeUInt32(data, 3, 0x89ABCDEF);
            Assert.Equal("AB123489ABCDEF", Convert.ToHexString(data));
            Assert.Equal(0xAB, cp.readByte(data, 0));
            Assert.Equal(0x1234, cp.readUInt16(data, 1));
            Assert.Equal(0x89ABCDEFu, cp.readUInt32(data, 3));

            // Reads that would run past the end return 0, and the writes below must not throw.
            Assert.Equal(0, cp.readByte(data, 7));
            Assert.Equal(0, cp.readUInt16(data, 6));
            Assert.Equal(0u, cp.readUInt32(data, 4));
            cp.writeByte(data, 7, 1);
            cp.writeUInt16(data, 6, 1);
            cp.writeUInt32(data, 4, 1);
        }
    }
}
