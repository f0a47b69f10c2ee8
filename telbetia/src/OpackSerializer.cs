using System;
using System.Collections.Generic;
using System.Text;

namespace telbetia
{
    /// <summary>
    /// Encodes and decodes data in the OPACK serialization format.
    /// 
    /// OPACK int = an integer up to 64 bits
    /// OPACK data = an actual object
    /// </summary>
    internal static class OpackSerializer
    {        
        /// <summary>
        /// An Enumeration of OPACK tags.
        /// </summary>
        private enum OpackType
        {
            Invalid         = 0x00,
            True            = 0x01,
            False           = 0x02,
            Terminator      = 0x03,
            Null            = 0x04,

            UUID4           = 0x05,
            AbsMachTime     = 0x06,

            RealMinusOne    = 0x07,

            Integer0        = 0x08,
            Integer39       = 0x2F,

            Int8Bit         = 0x30,
            Int16Bit        = 0x31,
            Int32Bit        = 0x32,
            Int64Bit        = 0x33,
            Int128Bit       = 0x34,

            Float32         = 0x35,
            Float64         = 0x36,
            
            String0         = 0x40,
            String32        = 0x60,

            StringLen1      = 0x61,
            StringLen2      = 0x62,
            StringLen3      = 0x63,
            StringLen4      = 0x64,

            StringTerm      = 0x6F,

            Bytes0          = 0x70,
            Bytes32         = 0x90,

            BytesLen1       = 0x91,
            BytesLen2       = 0x92,
            BytesLen3       = 0x93,
            BytesLen4       = 0x94,

            Pointer0        = 0xA0,
            Pointer16       = 0xC0,

            PointerLen1     = 0xC1,
            PointerLen2     = 0xC2,
            PointerLen3     = 0xC3,
            PointerLen4     = 0xC4,


            Array           = 0xD0,
            Dictionary      = 0xE0,
        };

        /// <summary>
        /// Unpacks data that is encoded in OPACK.
        /// </summary>
        /// <param name="data">Data encoded in OPack.</param>
        /// <returns>The unpacked data. Dictionaries become Dictionary of string to object, arrays become List of object, and so on.</returns>
        public static Object Decode(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("The OPACK cannot be null");
            }

            OpackType tag;

            int position = 0;

            // The index for pointed dictionaries and lists

            List<Object> pointedObjects = new List<Object>();

            return Decode(data, ref position, out tag, pointedObjects);
        }

        private static Object Decode(byte[] data, ref int position, out OpackType tag, List<Object> pointedObjects)
        {
            if (position >= data.Length)
                throw new IndexOutOfRangeException();

            tag = (OpackType)data[position++];

            if (tag == OpackType.Invalid)
                throw new OpackException(
                    (byte)tag,
                    "0x00 is reserved and should not be encountered");

            // Booleans
            if (tag == OpackType.True)
                return true;

            if (tag == OpackType.False)
                return false;

            if (tag == OpackType.Terminator)
                return null;

            // Null
            if (tag == OpackType.Null)
                return null;
            
            // Arrays
            if ((tag & OpackType.Array) == OpackType.Array)
            {
                List<object> retval = new List<object>();

                int elements = (int)tag & 0x0F;
                while (elements > 0)
                {
                    if (elements != 0x0F)
                        elements -= 1;

                    OpackType subTag;
                    Object subObject = Decode(data, ref position, out subTag, pointedObjects);
                    if (subTag== OpackType.Terminator)
                    {
                        break;
                    }

                    if (TagIsConstructor(subTag))
                    {
                        pointedObjects.Add(subObject);
                    }

                    if (TagIsPointer(subTag))
                    {
                        if ((int)subObject >= 0 && (int)subObject < pointedObjects.Count)
                        {
                            retval.Add(pointedObjects[(int)subObject]);                            
                        }
                        else
                        {
                            retval.Add("Bad Ptr = " + (int)subObject);
                        }
                    }
                    else
                    {
                        // It's an array, of anonymous data.. goes into the array!
                        retval.Add(subObject);
                    }
                }

                return retval;
            }

            // Dictionaries
            if ((tag & OpackType.Dictionary) == OpackType.Dictionary)
            {
                Dictionary<string, Object> dictionary = new Dictionary<string, Object>();


                int pairs = (int)tag & 0x0F;
                while (pairs > 0)
                {
                    if (pairs != 0x0F)
                        pairs -= 1;                  

                    // In OPack, dictionary keys are strings
                    OpackType subTag;
                    Object key = Decode(data, ref position, out subTag, pointedObjects);

                    if (subTag == OpackType.Terminator)
                    {
                        break;
                    }

                    String stringKey = key as String;
                    if (String.IsNullOrEmpty(stringKey))
                    {
                        stringKey = key.ToString();
                    }
                    if (String.IsNullOrEmpty(stringKey))
                        throw new OpackException(0, String.Format("Expected a string for dictionary key, but it wasn't: {0}", subTag));

                    // Every key is saved to the pointed list
                    pointedObjects.Add(key);

                    Object obj = Decode(data, ref position, out subTag, pointedObjects);

                    // Ordinary values get added to the dictionary                    
                    if (TagIsConstructor(subTag))
                    {
                        // A constructor has to also be saved stand-alone
                        pointedObjects.Add(obj);
                    }

                    if (TagIsPointer(subTag))
                    {
                        if ((int)obj >= 0 && (int)obj < pointedObjects.Count)
                        {
                            dictionary.Add(stringKey, pointedObjects[(int)obj]);
                        }
                        else
                        {
                            dictionary.Add(stringKey, "Bad Ptr = " + (int)obj);
                        }
                    }
                    else
                    {
                        dictionary.Add(stringKey, obj);
                    }
                }

                return dictionary;
            }

            // Standalone UUID
            if (tag == OpackType.UUID4)
            {
                byte[] uuid = new byte[16];
                Array.Copy(data, position, uuid, 0, 16);
                Guid g = new Guid(uuid);
                position += 16;
                return g;
            }

            // Exotic numbers we don't fully support
            if (tag == OpackType.RealMinusOne)
                return -1;

            if (tag == OpackType.Integer0 ||
                tag >= OpackType.Integer0 && tag <= OpackType.Integer39)
            {
                // Shorthand for a value of <= 39. Bias off from zero (8 is 0)
                return (int)(tag - OpackType.Integer0);
            }

            // Ordinary numbers
            if (tag == OpackType.Int8Bit)
            {
                return (int)data[position++];
            }

            if (tag == OpackType.Int16Bit)
            {
                return data[position++] | (data[position++] << 8);
            }

            if (tag == OpackType.Int32Bit)
            {
                return data[position++] | (data[position++] << 8) | (data[position++] << 16) | (data[position++] << 24);
            }

            if (tag == OpackType.Int64Bit)
            {
                return (UInt64)data[position++] | ((UInt64)data[position++] << 8) | ((UInt64)data[position++] << 16) | ((UInt64)data[position++] << 24) | ((UInt64)data[position++] << 32) | ((UInt64)data[position++] << 40) | ((UInt64)data[position++] << 48) | ((UInt64)data[position++] << 56);
            }


            if (tag == OpackType.Float32)
            {
                float retval = BitConverter.ToSingle(data, position);
                position += 4;
                return retval;
            }

            if (tag == OpackType.Float64)
            {
                double retval = BitConverter.ToDouble(data, position);
                position += 8;
                return retval;
            }


            // Strings
            if (tag >= OpackType.String0 && tag <= OpackType.String32)
            {
                int stringLen = (int)tag - (int)OpackType.String0;
                EnsureAvailable(data, position, stringLen);
                string val = Encoding.UTF8.GetString(data, position, stringLen);
                position += stringLen;
                return val;
            }

            if (tag == OpackType.StringLen1)
            {
                int s = data[position++];
                EnsureAvailable(data, position, s);
                string val = Encoding.UTF8.GetString(data, position, s);
                position += s;
                return val;
            }

            if (tag == OpackType.StringLen2)
            {
                int s = data[position++] | (data[position++] << 8);
                EnsureAvailable(data, position, s);
                string val = Encoding.UTF8.GetString(data, position, s);
                position += s;
                return val;
            }

            if (tag == OpackType.StringLen3)
            {
                int s = data[position++] | (data[position++] << 8) | (data[position++] << 16);
                EnsureAvailable(data, position, s);
                string val = Encoding.UTF8.GetString(data, position, s);
                position += s;
                return val;
            }

            if (tag == OpackType.StringLen4)
            {
                int s = data[position++] | (data[position++] << 8) | (data[position++] << 16) | (data[position++] << 24);
                EnsureAvailable(data, position, s);
                string val = Encoding.UTF8.GetString(data, position, s);
                position += s;
                return val;
            }

            if (tag == OpackType.StringTerm)
            {
                int s = 0;
                int jump = position;
                while (data[position++] != (int)OpackType.Terminator)
                    s += 1;

                string val = Encoding.UTF8.GetString(data, jump, s);
                return val;
            }

            // Bytes
            if (tag >= OpackType.Bytes0 && tag <= OpackType.Bytes32)
            {
                int s = (int)tag - (int)OpackType.Bytes0;
                EnsureAvailable(data, position, s);
                byte[] val = new byte[s];
                Array.Copy(data, position, val, 0, s);
                position += s;
                return val;
            }

            if (tag == OpackType.BytesLen1)
            {
                int s = data[position++];
                EnsureAvailable(data, position, s);
                byte[] val = new byte[s];
                Array.Copy(data, position, val, 0, s);
                position += s;
                return val;
            }


            if (tag == OpackType.BytesLen2)
            {
                int s = data[position++] | (data[position++] << 8);
                EnsureAvailable(data, position, s);
                byte[] val = new byte[s];

                Array.Copy(data, position, val, 0, s);
                position += s;
                return val;
            }

            if (tag == OpackType.BytesLen3)
            {
                int s = data[position++] | (data[position++] << 8) | (data[position++] << 16);
                EnsureAvailable(data, position, s);
                byte[] val = new byte[s];
                Array.Copy(data, position, val, 0, s);
                position += s;
                return val;
            }

            if (tag == OpackType.BytesLen4)
            {
                int s = data[position++] | (data[position++] << 8) | (data[position++] << 16) | (data[position++] << 24);
                EnsureAvailable(data, position, s);
                byte[] val = new byte[s];
                Array.Copy(data, position, val, 0, s);
                position += s;
                return val;
            }

            // Pointers
            if (tag >= OpackType.Pointer0 && tag <= OpackType.Pointer16)
            {
                return (int)tag - (int)OpackType.Pointer0;
            }

            if (tag == OpackType.PointerLen1)
            {
                return (int)data[position++];
            }

            if (tag == OpackType.PointerLen2)
            {
                return (data[position++] << 8 | data[position++]);
            }

            if (tag == OpackType.PointerLen3)
            {
                return (data[position++] << 16 | data[position++] << 8 | data[position++]);
            }

            if (tag == OpackType.PointerLen4)
            {
                return (data[position++] << 24 | data[position++] << 16 | data[position++] << 8 | data[position++]);
            }

            throw new OpackException((byte)tag, "Unhandled OPACK type = " + tag);
        }

        // Makes sure a length read from the data fits in what is left of it.
        private static void EnsureAvailable(byte[] data, int position, int length)
        {
            if (length < 0 || position < 0 || length > data.Length - position)
                throw new OpackException(0, "OPACK length " + length + " exceeds the remaining data");
        }

        // Useful to tell when we should add a tag to the 'pointed' tag list.
        private static bool TagIsConstructor(OpackType tag)
        {
            switch (tag)
            {
                case OpackType.Invalid:
                case OpackType.True:
                case OpackType.False:
                case OpackType.Null:
                case OpackType.RealMinusOne:
                case OpackType.Array:
                case OpackType.Dictionary:
                    return false;
            }

            if (tag >= OpackType.Integer0 && tag <= OpackType.Integer39)
                return false;

            if (tag >= OpackType.Pointer0 && tag <= OpackType.PointerLen4)
                return false;

            return true;
        }

        // Detects whether an OPack tag is one of the final pointer entries
        private static bool TagIsPointer(OpackType tag)
        {
            if ((tag >= OpackType.Pointer0 && tag <= OpackType.Pointer16) ||
                tag == OpackType.PointerLen1 ||
                tag == OpackType.PointerLen2 ||
                tag == OpackType.PointerLen3 ||
                tag == OpackType.PointerLen4)
            {
                return true;
            }

            return false;
        }


        public static byte[] Encode(Object o)
        {
            int len = CalcOpackDataLength(o);
            byte[] val = new byte[len];
            int position = 0;
            EncodeObject(val, ref position, o);
            return val;
        }



        /// <summary>
        /// Calculates the number of bytes necessary to represent the object.
        /// 
        /// </summary>
        /// <param name="o">Object to be represented in OPack form.</param>
        /// <returns>The length of the OPack data representation of the object sent into this method.</returns>
        private static int CalcOpackDataLength(Object o)
        {
            int len = 0;

            if (o is bool)
            {
                return 1;
            }
            else if (o is int)
            {
                var val = (int)o;
                if (val >= -1 && val <= 39)
                {
                    // Tag only
                    return 1;
                }
                else if (val > 0)
                {
                    return CalcIntTypeLength((ulong)val);
                }
            }
            else if (o is Int64)
            {
                var val = (long)o;
                if (val >= -1 && val <= 39)
                {
                    // Tag only
                    return 1;
                }
                else if (val > 0)
                {
                    return CalcIntTypeLength((ulong)val);
                }
            }
            else if (o is UInt64)
            {
                var val = (ulong)o;
                if (val <= 39)
                {
                    return 1;
                }
                else if (val > 0)
                {
                    return CalcIntTypeLength(val);
                }
            }
            else if (o is string)
            {
                var val = o as string;
                int bytes = Encoding.UTF8.GetByteCount(val);

                // All utf-8 strings
                if (bytes <= 32)
                {
                    // Tag and 5 bits of length
                    return 1 + bytes;
                }
                else if (bytes < 256)
                {
                    return 1 + 1 + bytes;
                }
                else if (bytes < 65536)
                {
                    return 1 + 2 + bytes;
                }
                else if (bytes < 16777216)
                {
                    return 1 + 3 + bytes;
                }
                else
                {
                    return 1 + 4 + bytes;
                }
            }
            else if (o is byte[])
            {
                byte[] val = o as byte[];

                if (val.Length <= 32)
                {
                    // Tag and 5 bits of length
                    return 1 + val.Length;
                }
                else if (val.Length < 256)
                {
                    return 1 + 1 + val.Length;
                }
                else if (val.Length < 65536)
                {
                    return 1 + 2 + val.Length;
                }
                else if (val.Length < 16777216)
                {
                    return 1 + 3 + val.Length;
                }
                else
                {
                    return 1 + 4 + val.Length;
                }
            }
            else if (o is Dictionary<string, object>)
            {
                var val = o as Dictionary<string, object>;

                // Tags
                len++;

                // Closing tag for dictionaries with at least 15 entries
                if (val.Count >= 15)
                {
                    len++;
                }

                // Encode all keys and objects in the dictionary
                foreach (String key in val.Keys)
                {
                    len += CalcOpackDataLength(key);
                    len += CalcOpackDataLength(val[key]);
                }
            }
            else
            {
                throw new NotImplementedException("OPACK: We haven't implemented calc length for type " + o.GetType().ToString());
            }

            return len;
        }

        private static int CalcIntTypeLength(ulong val)
        {
            if (val < 256)
            {
                return 2;
            }
            else if (val < 65536)
            {
                return 3;
            }
            else if (val < 4294967296)
            {
                return 5;
            }
            return 9;
        }

        /// <summary>
        /// OPACK encodes a 64 bit unsigned integer into an OPACK array.
        /// </summary>
        /// <param name="result">The target byte array for the encoded integer.</param>
        /// <param name="position">The position in the array where data will be written.</param>
        /// <param name="val">The integer that will be encoded.</param>
        private static void EncodeIntType(byte[] result, ref int position, ulong val)
        {
            if (val < 256)
            {
                result[position++] = (byte)(OpackType.Int8Bit);
                result[position++] = (byte)(val);
            }
            else if (val < 65536)
            {
                result[position++] = (byte)(OpackType.Int16Bit);
                result[position++] = (byte)(val);
                result[position++] = (byte)(val >> 8);
            }
            else if (val < 4294967296)
            {
                result[position++] = (byte)(OpackType.Int32Bit);
                result[position++] = (byte)(val);
                result[position++] = (byte)(val >> 8);
                result[position++] = (byte)(val >> 16);
                result[position++] = (byte)(val >> 24);
            }
            else
            {
                result[position++] = (byte)(OpackType.Int64Bit);
                result[position++] = (byte)(val);
                result[position++] = (byte)(val >> 8);
                result[position++] = (byte)(val >> 16);
                result[position++] = (byte)(val >> 24);
                result[position++] = (byte)(val >> 32);
                result[position++] = (byte)(val >> 40);
                result[position++] = (byte)(val >> 48);
                result[position++] = (byte)(val >> 56);
            }
        }

        /// <summary>
        /// Encodes an object into an OPACK compliant byte array.
        /// </summary>
        /// <param name="result">The target byte array for the encoded integer.</param>
        /// <param name="position">The position in the array where data will be written.</param>
        /// <param name="val">The object that will be encoded.</param>
        private static void EncodeObject(byte[] result, ref int position, Object val)
        {
            if (val is bool)
            {
                var myVal = (bool)val;
                result[position++] = (byte)(myVal ? OpackType.True : OpackType.False);
            }
            else if (val is int)
            {
                var myVal = (int)val;
                if (myVal == -1)
                {
                    result[position++] = (byte)OpackType.RealMinusOne;
                }
                else if (myVal >= 0 && myVal <= 39)
                {
                    result[position++] = (byte)((int)OpackType.Integer0 + (byte)myVal);
                }
                else if (myVal > 0)
                {
                    EncodeIntType(result, ref position, (ulong)myVal);
                }
                else
                {
                    throw new NotImplementedException("OPACK: We haven't implemented encode for negative " + val.GetType().ToString());
                }
            }
            else if (val is Int64)
            {
                var myVal = (long)val;
                if (myVal == -1)
                {
                    result[position++] = (byte)OpackType.RealMinusOne;
                }
                else if (myVal >= 0 && myVal <= 39)
                {
                    result[position++] = (byte)((int)OpackType.Integer0 + (int)myVal);
                }
                else if (myVal > 0)
                {
                    EncodeIntType(result, ref position, (ulong)myVal);
                }
                else
                {
                    throw new NotImplementedException("OPACK: We haven't implemented encode for negative " + val.GetType().ToString());
                }
            }
            else if (val is UInt64)
            {
                var myVal = (ulong)val;
                if(myVal >= 0 && myVal <= 39)
                {
                    result[position++] = (byte)((int)OpackType.Integer0 + (int)myVal);
                }
                else
                {
                    EncodeIntType(result, ref position, myVal);
                }
            }
            else if (val is string)
            {
                String myVal = val as string;
                int bytes = Encoding.UTF8.GetByteCount(myVal);

                if (bytes <= 32)
                {
                    result[position++] = (byte)((int)OpackType.String0 + bytes);
                }
                else if (bytes < 256)
                {
                    result[position++] = (byte)(OpackType.StringLen1);
                    result[position++] = (byte)(bytes);
                }
                else if (bytes < 65536)
                {
                    result[position++] = (byte)(OpackType.StringLen2);
                    result[position++] = (byte)(bytes);
                    result[position++] = (byte)(bytes >> 8);
                }
                else if (bytes < 16777216)
                {
                    result[position++] = (byte)(OpackType.StringLen3);
                    result[position++] = (byte)(bytes);
                    result[position++] = (byte)(bytes >> 8);
                    result[position++] = (byte)(bytes >> 16);
                }
                else
                {
                    result[position++] = (byte)(OpackType.StringLen4);
                    result[position++] = (byte)(bytes);
                    result[position++] = (byte)(bytes >> 8);
                    result[position++] = (byte)(bytes >> 16);
                    result[position++] = (byte)(bytes >> 24);
                }

                Array.Copy(Encoding.UTF8.GetBytes(myVal), 0, result, position, bytes);
                position += bytes;
            }
            else if (val is byte[])
            {
                byte[] myVal = val as byte[];

                if (myVal.Length <= 32)
                {
                    result[position++] = (byte)((int)OpackType.Bytes0 + myVal.Length);
                }
                else if (myVal.Length < 256)
                {
                    result[position++] = (byte)(OpackType.BytesLen1);
                    result[position++] = (byte)(myVal.Length);
                }
                else if (myVal.Length < 65536)
                {
                    result[position++] = (byte)(OpackType.BytesLen2);
                    result[position++] = (byte)(myVal.Length);
                    result[position++] = (byte)(myVal.Length >> 8);
                }
                else if (myVal.Length < 16777216)
                {
                    result[position++] = (byte)(OpackType.BytesLen3);
                    result[position++] = (byte)(myVal.Length);
                    result[position++] = (byte)(myVal.Length >> 8);
                    result[position++] = (byte)(myVal.Length >> 16);
                }
                else
                {
                    result[position++] = (byte)(OpackType.BytesLen4);
                    result[position++] = (byte)(myVal.Length);
                    result[position++] = (byte)(myVal.Length >> 8);
                    result[position++] = (byte)(myVal.Length >> 16);
                    result[position++] = (byte)(myVal.Length >> 24);
                }

                // Copy the data over
                Array.Copy(myVal, 0, result, position, myVal.Length);
                position += myVal.Length;
            }
            else if (val is Dictionary<string, object>)
            {
                var myVal = val as Dictionary<string, object>;

                if (myVal.Count >= 15)
                {
                    // 1110 1111
                    result[position++] = 0xEF;
                }
                else
                {
                    // 1110 xxxx encodes length.
                    result[position++] = (byte)((int)OpackType.Dictionary + myVal.Count);
                }

                // Encode all keys and objects in the dictionary
                foreach (String key in myVal.Keys)
                {
                    EncodeObject(result, ref position, key);
                    EncodeObject(result, ref position, myVal[key]);
                }


                // Closing tag, only if it has at least 15 entries.
                if (myVal.Count >= 15)
                {
                    result[position++] = (byte)OpackType.Terminator;
                }
            }
            else
            {
                throw new NotImplementedException("OPACK: We haven't implemented encode for type " + val.GetType().ToString());
            }
        }
    }
}
