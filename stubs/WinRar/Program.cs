// Stand-in for the WinRAR command line (not WinRAR), for ImageExporter's call
//   WinRAR.exe a -r -ep1 "<archive>" "<folder>"
// It adds the folder's files to the archive, stored, under the folder's own name
// ("temp_images\<file>"), and exits 0; any other command exits 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

static class Program
{
    static int Main(string[] args)
    {
        var plain = args.Where(a => !a.StartsWith("-")).ToList();
        if (plain.Count < 3 || plain[0] != "a")
            return 1;
        var files = new List<KeyValuePair<string, byte[]>>();
        foreach (string path in plain.Skip(2))
        {
            if (Directory.Exists(path))
            {
                string folder = Path.GetFullPath(path).TrimEnd('/', '\\');
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    files.Add(new KeyValuePair<string, byte[]>(Path.GetFileName(folder) + "\\" + file.Substring(folder.Length + 1).Replace('/', '\\'), File.ReadAllBytes(file)));
            }
            else
                files.Add(new KeyValuePair<string, byte[]>(Path.GetFileName(path), File.ReadAllBytes(path)));
        }
        Rar4.Add(plain[1], files);
        return 0;
    }
}
