// Part of the WinRAR stand-in (not WinRAR): writes plain RAR 4 archives, every entry stored
// (method 0x30, no compression, no encryption), and adds entries to archives it wrote before.
// The SQL Server stand-in links this file to write the export archive of mnrPrcExeExportStart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

public static class Rar4
{
    static readonly byte[] Marker = { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07, 0x00 };

    /// <summary>
    /// Writes the archive with its present entries (when it exists) followed by the given ones; a
    /// present entry of the same name is replaced.
    /// </summary>
    public static void Add(string archive, IEnumerable<KeyValuePair<string, byte[]>> files)
    {
        var names = new HashSet<string>(files.Select(f => f.Key), StringComparer.OrdinalIgnoreCase);
        var body = new MemoryStream();
        if (File.Exists(archive))
        {
            byte[] old = File.ReadAllBytes(archive);
            int pos = Marker.Length;
            while (pos + 7 <= old.Length)
            {
                byte type = old[pos + 2];
                int flags = BitConverter.ToUInt16(old, pos + 3);
                long size = BitConverter.ToUInt16(old, pos + 5);
                if ((flags & 0x8000) != 0)
                    size += BitConverter.ToUInt32(old, pos + 7);
                if (type == 0x74 && !names.Contains(Encoding.ASCII.GetString(old, pos + 32, BitConverter.ToUInt16(old, pos + 26))))
                    body.Write(old, pos, (int)size);
                pos += (int)size;
            }
        }
        foreach (var file in files)
        {
            byte[] name = Encoding.ASCII.GetBytes(file.Key);
            var h = new MemoryStream();
            var w = new BinaryWriter(h);
            w.Write((uint)file.Value.Length);     // packed size
            w.Write((uint)file.Value.Length);     // unpacked size
            w.Write((byte)2);                     // host OS: Win32
            w.Write(Crc32(file.Value, 0, file.Value.Length));
            w.Write(DosTime(DateTime.Now));
            w.Write((byte)20);                    // version needed
            w.Write((byte)0x30);                  // method: store
            w.Write((ushort)name.Length);
            w.Write((uint)0x20);                  // attributes: archive
            w.Write(name);
            Block(body, 0x74, 0x8000, h.ToArray());
            body.Write(file.Value, 0, file.Value.Length);
        }
        using (var output = File.Create(archive))
        {
            output.Write(Marker, 0, Marker.Length);
            Block(output, 0x73, 0, new byte[6]);
            body.WriteTo(output);
            Block(output, 0x7B, 0x4000, new byte[0]);
        }
    }

    static void Block(Stream output, byte type, ushort flags, byte[] rest)
    {
        var h = new MemoryStream();
        var w = new BinaryWriter(h);
        w.Write(type);
        w.Write(flags);
        w.Write((ushort)(7 + rest.Length));
        w.Write(rest);
        byte[] bytes = h.ToArray();
        uint crc = Crc32(bytes, 0, bytes.Length);
        output.Write(BitConverter.GetBytes((ushort)crc), 0, 2);
        output.Write(bytes, 0, bytes.Length);
    }

    static uint DosTime(DateTime t)
    {
        return (uint)(t.Second / 2 | t.Minute << 5 | t.Hour << 11 | t.Day << 16 | t.Month << 21 | (t.Year - 1980) << 25);
    }

    static uint Crc32(byte[] data, int offset, int count)
    {
        uint crc = 0xFFFFFFFF;
        for (int i = offset; i < offset + count; i++)
        {
            crc ^= data[i];
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }
        return ~crc;
    }
}
