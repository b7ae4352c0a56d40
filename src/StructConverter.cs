using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

/// <summary>
/// Turns a struct into a fixed-layout byte array and back. Each field carries a FixedSize
/// attribute with its width in bytes; fields are written in declaration order, little-endian,
/// and strings as UTF-8 padded with zeros to their width.
/// </summary>
public static class StructConverter
{
	[AttributeUsage(AttributeTargets.Field)]
	public class FixedSizeAttribute : Attribute
	{
		public int size { get; private set; }

		public FixedSizeAttribute(int in_size)
		{
			size = in_size;
		}
	}

	/// <summary>
	/// Total width of the fields that carry a FixedSize attribute.
	/// </summary>
	public static int GetDataSize<T>(T data)
	{
		int size = 0;
		foreach (var field in GetFields(typeof(T)))
		{
			size += field.Value;
		}
		return size;
	}

	public static byte[] GetBytes<T>(T data)
	{
		var bytes = new byte[GetDataSize<T>(data)];
		int offset = 0;
		object boxed = data;
		foreach (var field in GetFields(typeof(T)))
		{
			WriteValue(bytes, offset, field.Value, field.Key.FieldType, field.Key.GetValue(boxed));
			offset += field.Value;
		}
		return bytes;
	}

	/// <summary>
	/// Reads the fields back from bin; bytes past the end of a short array read as zero.
	/// </summary>
	public static void SetBytes<T>(out T data, byte[] bin)
	{
		object boxed = Activator.CreateInstance(typeof(T));
		int offset = 0;
		foreach (var field in GetFields(typeof(T)))
		{
			field.Key.SetValue(boxed, ReadValue(bin, offset, field.Value, field.Key.FieldType));
			offset += field.Value;
		}
		data = (T)boxed;
	}

	private static List<KeyValuePair<FieldInfo, int>> GetFields(Type type)
	{
		var list = new List<KeyValuePair<FieldInfo, int>>();
		foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(f => f.MetadataToken))
		{
			var attr = (FixedSizeAttribute)Attribute.GetCustomAttribute(field, typeof(FixedSizeAttribute));
			if (attr != null)
			{
				list.Add(new KeyValuePair<FieldInfo, int>(field, attr.size));
			}
		}
		return list;
	}

	private static void WriteValue(byte[] bytes, int offset, int size, Type type, object value)
	{
		byte[] src;
		if (type == typeof(string))
		{
			src = Encoding.UTF8.GetBytes((string)value ?? string.Empty);
		}
		else if (type == typeof(bool))
		{
			src = new byte[] { (byte)(((bool)value) ? 1 : 0) };
		}
		else if (type == typeof(float))
		{
			src = BitConverter.GetBytes((float)value);
		}
		else if (type == typeof(double))
		{
			src = BitConverter.GetBytes((double)value);
		}
		else
		{
			src = BitConverter.GetBytes(Convert.ToInt64(value));
		}
		if (!BitConverter.IsLittleEndian && type != typeof(string))
		{
			Array.Reverse(src);
		}
		Array.Copy(src, 0, bytes, offset, Math.Min(size, src.Length));
	}

	private static object ReadValue(byte[] bin, int offset, int size, Type type)
	{
		var src = new byte[Math.Max(size, 8)];
		if (bin != null && offset < bin.Length)
		{
			Array.Copy(bin, offset, src, 0, Math.Min(size, bin.Length - offset));
		}
		if (type == typeof(string))
		{
			int length = Array.IndexOf(src, (byte)0, 0, size);
			return Encoding.UTF8.GetString(src, 0, length < 0 ? size : length);
		}
		if (!BitConverter.IsLittleEndian)
		{
			Array.Reverse(src, 0, size);
		}
		if (type == typeof(bool)) return src[0] != 0;
		if (type == typeof(float)) return BitConverter.ToSingle(src, 0);
		if (type == typeof(double)) return BitConverter.ToDouble(src, 0);
		if (type == typeof(byte)) return src[0];
		if (type == typeof(short)) return BitConverter.ToInt16(src, 0);
		if (type == typeof(ushort)) return BitConverter.ToUInt16(src, 0);
		if (type == typeof(int)) return BitConverter.ToInt32(src, 0);
		if (type == typeof(uint)) return BitConverter.ToUInt32(src, 0);
		return BitConverter.ToInt64(src, 0);
	}
}
