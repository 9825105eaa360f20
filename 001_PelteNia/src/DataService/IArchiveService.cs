/*
 * Declares one archive read that returns a list of strings, given a path, password and file name.
 */
using System.Collections.Generic;

namespace DataService
{
    public interface IArchiveService
    {
        List<string> ReadFirstColumnFromRar(string rarFilePath, string password, string targetFileName);
    }
}
