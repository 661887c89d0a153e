/*
 * Keeps a table of configuration elements keyed by tag and converts their values to and from byte
 * buffers. Unpacking maps each record's numeric index to a tag by scanning the elements whose
 * product matches prodID, then stores the decoded number in that element's value array.
 * packCodeplugData goes the other way, writing editable elements as 5-byte records. cpDict and
 * cpItemsCount must be filled before unpacking. All multi-byte helpers use big-endian order, and
 * all helpers absorb out-of-range errors.
 */
using System;
using System.Collections.Generic;

namespace accycp
{
    /// <summary>
    /// Describes one configurable item; the unpack and pack methods use only tag, type, size,
    /// product, index, edit and value.
    /// </summary>
    public class Element
    {
        public string tag;
        public string type;
        public ushort size;
        public ushort sizeArrLength;
        public byte q_format;
        public ushort product;
        public string label;
        public string[] items;
        public decimal[] itemValues;
        public decimal minimum;
        public decimal maximum;
        public decimal step;
        public string datatype;
        public string component;
        public ushort index;
        /// <summary>
        /// Holds one entry for 32-bit items; for TextBox items read by unpackCodeplugData_Ver1 it
        /// holds one entry per size/8-byte unit.
        /// </summary>
        public decimal[] value;    
        public decimal[] defaultValue;
        public bool edit;
        public bool show;
        public string description;
        public string note;
        public object controlLbl;
        public object control;
        public string[] dialog;
    }

    public class Codeplug
    {
        #region Fields
        public Dictionary<string, Element> cpDict = new Dictionary<string, Element>();
        /// <summary>
        /// Stored in 32-bit elements whose index comes after the last record read by
        /// unpackCodeplugData.
        /// </summary>
        public const UInt32 CODEPLUG_UNSET_VALUE = 0xDEADDEAD;

        /// <summary>
        /// Indexed by product ID; it sizes the index lookup, so every Element.index for that
        /// product must be below the count, or unpacking throws and returns false.
        /// </summary>
        public byte[] cpItemsCount;
        #endregion

        #region Public Methods
        public bool unpackCodeplugData(byte prodID, byte[] cpData)
        {
            try
            {
                byte index = 0;
                decimal value;
                int i = 0;
                // Each record is one index byte plus a 4-byte value, so 15 bytes is three records
                // and 14 bytes is rejected.
                if (cpData.Length % 5 != 0)
                {
                    return false;
                }
                string[] tagsByIndex = new String[cpItemsCount[prodID]];
                

                //Setup string array for fast searching
                Element Elm;
                foreach (KeyValuePair<string, Element> keyValue in cpDict)
                {
                    Elm = keyValue.Value;
                    if (Elm.product == prodID)
                    {
                        // If two elements share an index, the one enumerated later wins.
                        tagsByIndex[Elm.index] = Elm.tag.Trim();
                    }
                }

                for (i = 0; i < cpData.Length; i += 5)
                {
                    index = cpData[i];
                    value = readUInt32(cpData, i + 1);
                    // An index with no tag leaves a null key, which makes TryGetValue throw and
                    // the method return false; elements whose size is not 32 are skipped.
                    if ((cpDict.TryGetValue(tagsByIndex[index], out Elm))
                        && (Elm.size == 32))
                    {
                        Elm.value = new decimal[1];
                        Elm.value[0] = value;
                    }
                }

                // index still holds the last record's index: with last index 7 and a count of 10,
                // indices 8 and 9 get the unset value. Missing indices between records keep their
                // old values. An empty buffer starts this loop at 1, so index 0 is untouched.
                for (i = index + 1; i < tagsByIndex.Length; i++)
                {
                    if ((cpDict.TryGetValue(tagsByIndex[i], out Elm))
                        && (Elm.size == 32))
                    {
                        Elm.value = new decimal[1];
                        Elm.value[0] = CODEPLUG_UNSET_VALUE;
                    }

                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads one record: a 16-bit index at offset 0, a 16-bit byte length at offset 2, and the
        /// payload from offset 4. A duplicate or unknown index throws and returns false.
        /// </summary>
        public bool unpackCodeplugData_Ver1(byte prodID, byte[] cpData)
        {
            UInt16 index = 0;
            UInt16 length = 0;
            try
            {
                Element Elm;
                Dictionary<int, string> tagsByIndex = new Dictionary<int, string>();

                //Setup string array for easier searching
                foreach (KeyValuePair<string, Element> keyValue in cpDict)
                {
                    Elm = keyValue.Value;
                    if (Elm.product == prodID)
                    {
                        tagsByIndex.Add(Elm.index, Elm.tag.Trim());
                    }
                }
                index = readUInt16(cpData, 0);
                length = readUInt16(cpData, 2);

                if (cpDict.TryGetValue(tagsByIndex[index], out Elm))
                {
                    if (Elm.type == "TextBox")
                    {
                        // j is bytes per unit: size 16 with length 6 gives three values read from
                        // offsets 4, 6 and 8. A size below 8 makes j zero, so the division throws
                        // and the method returns false.
                        int j = Elm.size / 8;
                        Elm.value = new decimal[length / j];
                        for (int i = 0; i < length / j; i++)
                        {
                            if (j == 1)
                            {
                                Elm.value[i] = readByte(cpData, i + 4);
                            }
                            else if (j == 2)
                            {
                                Elm.value[i] = readUInt16(cpData, (i * j) + 4);
                            }
                            else if (j == 4)
                            {
                                Elm.value[i] = readUInt32(cpData, (i * j) + 4);
                            }
                        }
                    }
                    else
                    {
                        // Writes into the existing array, so value must already be allocated here.
                        Elm.value[0] = readUInt32(cpData, 4);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The caller's buffer needs 5 bytes per editable element; overflow, or a value outside the
        /// UInt32 range, throws and returns null. Records follow dictionary enumeration order.
        /// </summary>
        public byte[] packCodeplugData(byte prodID, ref byte[] cpData)
        {
            Element Elm;
            int j;
            try
            {
                j = 0;               
                foreach (KeyValuePair<string, Element> keyValue in cpDict)
                {
                    Elm = keyValue.Value;
                    if (Elm.edit && Elm.product == prodID)
                    {
                        cpData[j] = (byte)Elm.index;
                        writeUInt32(cpData, j + 1, (UInt32)Elm.value[0]);
                        j += 5;
                    }
                }
                // Trims the caller's array to exactly the bytes written, and the same array is
                // returned.
                Array.Resize<byte>(ref cpData, j);
                return cpData;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Utility
        public byte readByte(byte[] byteArr, int offset)
        {
            try
            {
                // Out-of-range offsets yield 0, which callers cannot tell apart from a real zero
                // byte.
                return byteArr[offset];
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void writeByte(byte[] byteArr, int offset, byte value)
        {
            try
            {
                byteArr[offset] = value;
            }
            catch (Exception)
            {
            }
        }

        public UInt16 readUInt16(byte[] byteArr, int offset)
        {
            try
            {
                // Big-endian: bytes 0x12, 0x34 give 0x1234.
                return (UInt16)(byteArr[offset] << 8 | byteArr[offset + 1]);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void writeUInt16(byte[] byteArr, int offset, UInt16 value)
        {
            try
            {
                byteArr[offset] = (byte)(value >> 8);
                byteArr[offset + 1] = (byte)(value & 0xFF);
            }
            catch (Exception)
            {
            }
        }

        public UInt32 readUInt32(byte[] byteArr, int offset)
        {
            try
            {
                // Big-endian: bytes 0x00, 0x00, 0x01, 0x02 give 258.
                return ((UInt32)byteArr[offset] << 24) | ((UInt32)byteArr[offset + 1] << 16) | ((UInt32)byteArr[offset + 2] << 8) | byteArr[offset + 3];
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void writeUInt32(byte[] byteArr, int offset, UInt32 value)
        {
            try
            {
                // Bytes before an out-of-range offset are still written when the exception is
                // swallowed.
                byteArr[offset] = (byte)(value >> 24);
                byteArr[offset + 1] = (byte)((value >> 16) & 0xFF);
                byteArr[offset + 2] = (byte)((value >> 8) & 0xFF);
                byteArr[offset + 3] = (byte)(value & 0xFF);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
