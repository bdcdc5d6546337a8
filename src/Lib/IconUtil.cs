using System;
using System.Drawing;
using System.IO;

namespace VALSANO.Lib
{
	public static class IconUtil
	{
		// One icon for each image of a multi-image icon.
		public static Icon[] Split(Icon icon)
		{
			MemoryStream stream = new MemoryStream();
			icon.Save(stream);
			byte[] ico = stream.ToArray();
			Icon[] icons = new Icon[BitConverter.ToUInt16(ico, 4)];
			for (int i = 0; i < icons.Length; ++i)
			{
				int size = BitConverter.ToInt32(ico, 6 + 16 * i + 8);
				MemoryStream single = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(single);
				writer.Write(ico, 0, 4);
				writer.Write((ushort)1);
				writer.Write(ico, 6 + 16 * i, 12);
				writer.Write(22);
				writer.Write(ico, BitConverter.ToInt32(ico, 6 + 16 * i + 12), size);
				single.Position = 0;
				icons[i] = new Icon(single);
			}
			return icons;
		}
	}
}
