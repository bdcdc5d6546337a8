using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace VALSANO.Lib
{
	// Reads the icon groups of a Windows executable or library from its resource section.
	public class IconExtractor
	{
		private const int RT_ICON = 3;
		private const int RT_GROUP_ICON = 14;
		private readonly byte[] pe;
		private readonly List<byte[]> icons = new List<byte[]>();
		private int root;

		public IconExtractor(string fileName)
		{
			pe = File.ReadAllBytes(fileName);
			int header = BitConverter.ToInt32(pe, 0x3C);
			int optional = header + 24;
			int directories = optional + (BitConverter.ToUInt16(pe, optional) == 0x20B ? 112 : 96);
			root = Offset(header, BitConverter.ToInt32(pe, directories + 16));
			if (root < 0)
				return;
			Dictionary<int, byte[]> images = Resources(RT_ICON);
			foreach (byte[] group in Resources(RT_GROUP_ICON).Values)
				icons.Add(ToIcon(group, images));
		}

		public int Count
		{
			get { return icons.Count; }
		}
		public Icon GetIcon(int index)
		{
			return new Icon(new MemoryStream(icons[index]));
		}

		// An .ico file: the group's directory, each entry pointing at its image.
		private static byte[] ToIcon(byte[] group, Dictionary<int, byte[]> images)
		{
			int count = BitConverter.ToUInt16(group, 4);
			MemoryStream ico = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(ico);
			writer.Write(group, 0, 6);
			int offset = 6 + 16 * count;
			for (int i = 0; i < count; ++i)
			{
				writer.Write(group, 6 + 14 * i, 12);
				writer.Write(offset);
				offset += images[BitConverter.ToUInt16(group, 6 + 14 * i + 12)].Length;
			}
			for (int i = 0; i < count; ++i)
				writer.Write(images[BitConverter.ToUInt16(group, 6 + 14 * i + 12)]);
			return ico.ToArray();
		}

		// Each resource of a type by its id, in its first language.
		private Dictionary<int, byte[]> Resources(int type)
		{
			Dictionary<int, byte[]> result = new Dictionary<int, byte[]>();
			foreach (var typeEntry in Entries(root).Where(e => e.Key == type))
			{
				foreach (var entry in Entries(root + (typeEntry.Value & 0x7FFFFFFF)))
				{
					int data = entry.Value;
					while (data < 0)
						data = Entries(root + (data & 0x7FFFFFFF)).First().Value;
					byte[] bytes = new byte[BitConverter.ToInt32(pe, root + data + 4)];
					Array.Copy(pe, Offset(BitConverter.ToInt32(pe, 0x3C), BitConverter.ToInt32(pe, root + data)), bytes, 0, bytes.Length);
					result[entry.Key] = bytes;
				}
			}
			return result;
		}
		private IEnumerable<KeyValuePair<int, int>> Entries(int directory)
		{
			int count = BitConverter.ToUInt16(pe, directory + 12) + BitConverter.ToUInt16(pe, directory + 14);
			for (int i = 0; i < count; ++i)
				yield return new KeyValuePair<int, int>(BitConverter.ToInt32(pe, directory + 16 + 8 * i), BitConverter.ToInt32(pe, directory + 20 + 8 * i));
		}
		// File offset of a relative virtual address, through the section table.
		private int Offset(int header, int rva)
		{
			int sections = header + 24 + BitConverter.ToUInt16(pe, header + 20);
			for (int i = 0; i < BitConverter.ToUInt16(pe, header + 6); ++i)
			{
				int section = sections + 40 * i;
				int address = BitConverter.ToInt32(pe, section + 12);
				int size = Math.Max(BitConverter.ToInt32(pe, section + 8), BitConverter.ToInt32(pe, section + 16));
				if (rva != 0 && rva >= address && rva < address + size)
					return rva - address + BitConverter.ToInt32(pe, section + 20);
			}
			return -1;
		}
	}
}
