// Stand-in for the TwinCAT device, held in this process: the system service (port 10000) and one
// PLC runtime (port 801) with its memory. Not part of Beckhoff's library: code outside the library
// (a test, the example) declares the PLC's variables here, sets and reads their values as the PLC
// program would, and switches the PLC and the system between their states.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TwinCAT.Ads
{
    public static class AdsDevice
    {
        public const int SystemPort = 10000;
        public const int PlcPort = 801;
        /// <summary>Index group of the PLC's memory, where every variable lies.</summary>
        public const long PlcMemoryGroup = 0x4020;
        /// <summary>Index group whose first byte is the symbol version.</summary>
        public const long SymbolVersionGroup = 0xF008;

        internal class Variable : ITcAdsSymbol
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public AdsDatatypeId Datatype { get; set; }
            public int Size { get; set; }
            public string Comment { get; set; }
            public long IndexGroup { get { return PlcMemoryGroup; } }
            public long IndexOffset { get; set; }
            /// <summary>The variable this one is a member of, or null.</summary>
            public Variable Parent;
            /// <summary>Bytes of this variable already given to its members.</summary>
            public int Used;
        }

        private static readonly object sync = new object();
        private static readonly List<Variable> variables = new List<Variable>();
        private static byte[] memory = new byte[0];
        private static byte symbolVersion;

        private static readonly Dictionary<AdsDatatypeId, Type> types = new Dictionary<AdsDatatypeId, Type>
        {
            { AdsDatatypeId.ADST_BIT, typeof(bool) }, { AdsDatatypeId.ADST_INT8, typeof(sbyte) },
            { AdsDatatypeId.ADST_INT16, typeof(short) }, { AdsDatatypeId.ADST_INT32, typeof(int) },
            { AdsDatatypeId.ADST_INT64, typeof(long) }, { AdsDatatypeId.ADST_UINT8, typeof(byte) },
            { AdsDatatypeId.ADST_UINT16, typeof(ushort) }, { AdsDatatypeId.ADST_UINT32, typeof(uint) },
            { AdsDatatypeId.ADST_UINT64, typeof(ulong) }, { AdsDatatypeId.ADST_REAL32, typeof(float) },
            { AdsDatatypeId.ADST_REAL64, typeof(double) }, { AdsDatatypeId.ADST_STRING, typeof(string) }
        };

        static AdsDevice()
        {
            Clear();
        }

        public static AdsState SystemState { get; set; }
        public static AdsState PlcState { get; set; }

        /// <summary>
        /// Removes every variable and sets the system and the PLC to Run.
        /// </summary>
        public static void Clear()
        {
            lock (sync)
            {
                variables.Clear();
                memory = new byte[0];
                symbolVersion++;
                SystemState = AdsState.Run;
                PlcState = AdsState.Run;
            }
        }

        /// <summary>
        /// Declares a PLC variable. A name that is a declared variable's name plus "." and a member
        /// makes a member of that variable, placed inside its bytes after the members before it;
        /// any other variable gets new bytes of its own.
        /// </summary>
        public static void Declare(string name, string type, AdsDatatypeId datatype, int size, string comment)
        {
            lock (sync)
            {
                Variable v = new Variable { Name = name.ToUpperInvariant(), Type = type, Datatype = datatype, Size = size, Comment = comment };
                foreach (Variable p in variables)
                    if (v.Name.StartsWith(p.Name + ".") && (v.Parent == null || p.Name.Length > v.Parent.Name.Length))
                        v.Parent = p;
                if (v.Parent != null)
                {
                    v.IndexOffset = v.Parent.IndexOffset + v.Parent.Used;
                    v.Parent.Used += size;
                }
                else
                {
                    v.IndexOffset = memory.Length;
                    Array.Resize(ref memory, memory.Length + size);
                }
                variables.Add(v);
                symbolVersion++;
            }
        }

        /// <summary>Writes a value into a variable's bytes, as the PLC program would.</summary>
        public static void SetValue(string name, object value)
        {
            Variable v = Get(name);
            byte[] data = new byte[v.Size];
            Encode(value, data, 0, data.Length);
            Write(v.IndexGroup, v.IndexOffset, data);
        }

        /// <summary>Reads a variable's value from its bytes, as the PLC program would.</summary>
        public static object GetValue(string name)
        {
            Variable v = Get(name);
            return Decode(v, Read(v.IndexGroup, v.IndexOffset, v.Size));
        }

        internal static Variable Get(string name)
        {
            lock (sync)
            {
                Variable v = variables.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (v == null)
                    throw new AdsErrorException("Symbol not found: " + name, AdsErrorCode.DeviceSymbolNotFound);
                return v;
            }
        }

        internal static Variable[] Symbols()
        {
            lock (sync)
                return variables.ToArray();
        }

        internal static byte[] Read(long indexGroup, long indexOffset, int length)
        {
            lock (sync)
            {
                byte[] data = new byte[length];
                if (indexGroup == SymbolVersionGroup)
                {
                    if (length > 0)
                        data[0] = symbolVersion;
                    return data;
                }
                CheckRange(indexGroup, indexOffset, length);
                Array.Copy(memory, indexOffset, data, 0, length);
                return data;
            }
        }

        internal static void Write(long indexGroup, long indexOffset, byte[] data)
        {
            lock (sync)
            {
                CheckRange(indexGroup, indexOffset, data.Length);
                Array.Copy(data, 0, memory, indexOffset, data.Length);
            }
        }

        private static void CheckRange(long indexGroup, long indexOffset, int length)
        {
            if (indexGroup != PlcMemoryGroup)
                throw new AdsErrorException("Index group not valid.", AdsErrorCode.DeviceInvalidGroup);
            if (indexOffset < 0 || length < 0 || indexOffset + length > memory.Length)
                throw new AdsErrorException("Index offset not valid.", AdsErrorCode.DeviceInvalidOffset);
        }

        #region Conversion between values and bytes (little-endian, BOOL one byte, STRING(n) n+1 bytes)
        /// <summary>
        /// The .NET type of a symbol: its datatype's type, an array of it when the type text starts
        /// with "ARRAY", and a string array for an array of STRING. Any other (a structure) is not
        /// supported.
        /// </summary>
        internal static Type SymbolType(ITcAdsSymbol symbol)
        {
            bool isArray = symbol.Type.StartsWith("ARRAY", StringComparison.OrdinalIgnoreCase);
            Type type;
            if (isArray && symbol.Type.ToUpperInvariant().Contains("OF STRING"))
                type = typeof(string);
            else if (!types.TryGetValue(symbol.Datatype, out type))
                throw new AdsDatatypeNotSupportedException("Datatype not supported: " + symbol.Type);
            return isArray ? type.MakeArrayType() : type;
        }

        internal static object Decode(ITcAdsSymbol symbol, byte[] data)
        {
            Type type = SymbolType(symbol);
            if (type == typeof(string[]))
                return Decode(data, type, StringLength(symbol.Type) + 1);
            return Decode(data, type, type.IsArray ? SizeOf(type.GetElementType()) : data.Length);
        }

        /// <summary>
        /// Decodes a primitive or string from all of data, or a one-dimensional array whose
        /// elements take elementLength bytes each.
        /// </summary>
        internal static object Decode(byte[] data, Type type, int elementLength)
        {
            if (!type.IsArray)
                return DecodeAt(data, 0, type, data.Length);
            Array array = Array.CreateInstance(type.GetElementType(), data.Length / elementLength);
            for (int i = 0; i < array.Length; i++)
                array.SetValue(DecodeAt(data, i * elementLength, type.GetElementType(), elementLength), i);
            return array;
        }

        private static object DecodeAt(byte[] data, int pos, Type type, int length)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return data[pos] != 0;
                case TypeCode.SByte: return (sbyte)data[pos];
                case TypeCode.Byte: return data[pos];
                case TypeCode.Int16: return BitConverter.ToInt16(data, pos);
                case TypeCode.UInt16: return BitConverter.ToUInt16(data, pos);
                case TypeCode.Int32: return BitConverter.ToInt32(data, pos);
                case TypeCode.UInt32: return BitConverter.ToUInt32(data, pos);
                case TypeCode.Int64: return BitConverter.ToInt64(data, pos);
                case TypeCode.UInt64: return BitConverter.ToUInt64(data, pos);
                case TypeCode.Single: return BitConverter.ToSingle(data, pos);
                case TypeCode.Double: return BitConverter.ToDouble(data, pos);
                case TypeCode.String:
                    int end = Array.IndexOf(data, (byte)0, pos, length);
                    return Encoding.Default.GetString(data, pos, (end < 0 ? pos + length : end) - pos);
            }
            throw new AdsDatatypeNotSupportedException("Type not supported: " + type);
        }

        /// <summary>
        /// Encodes a value into length bytes at pos: an array element by element in equal parts,
        /// a string NUL-terminated, any other value as its primitive's bytes.
        /// </summary>
        internal static void Encode(object value, byte[] data, int pos, int length)
        {
            Array array = value as Array;
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                    Encode(array.GetValue(i), data, pos + i * (length / array.Length), length / array.Length);
                return;
            }
            byte[] bytes;
            if (value is string)
            {
                bytes = Encoding.Default.GetBytes((string)value);
                Array.Clear(data, pos, length);
                length--;
            }
            else
                bytes = Bytes(value);
            Array.Copy(bytes, 0, data, pos, Math.Min(bytes.Length, length));
        }

        private static byte[] Bytes(object value)
        {
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Boolean: return new byte[] { (byte)((bool)value ? 1 : 0) };
                case TypeCode.SByte: return new byte[] { (byte)(sbyte)value };
                case TypeCode.Byte: return new byte[] { (byte)value };
                case TypeCode.Int16: return BitConverter.GetBytes((short)value);
                case TypeCode.UInt16: return BitConverter.GetBytes((ushort)value);
                case TypeCode.Int32: return BitConverter.GetBytes((int)value);
                case TypeCode.UInt32: return BitConverter.GetBytes((uint)value);
                case TypeCode.Int64: return BitConverter.GetBytes((long)value);
                case TypeCode.UInt64: return BitConverter.GetBytes((ulong)value);
                case TypeCode.Single: return BitConverter.GetBytes((float)value);
                case TypeCode.Double: return BitConverter.GetBytes((double)value);
            }
            throw new AdsDatatypeNotSupportedException("Type not supported: " + value.GetType());
        }

        /// <summary>Bytes of one value of a primitive type; BOOL takes one.</summary>
        internal static int SizeOf(Type type)
        {
            if (type == typeof(bool))
                return 1;
            if (!type.IsPrimitive)
                throw new AdsDatatypeNotSupportedException("Type not supported: " + type);
            return System.Runtime.InteropServices.Marshal.SizeOf(type);
        }

        /// <summary>n of the last "STRING(n)" in a type text, 80 for a plain "STRING".</summary>
        private static int StringLength(string type)
        {
            int start = type.ToUpperInvariant().LastIndexOf("STRING(");
            if (start < 0)
                return 80;
            start += "STRING(".Length;
            return int.Parse(type.Substring(start, type.IndexOf(')', start) - start), CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
