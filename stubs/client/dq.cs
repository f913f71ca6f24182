// Stand-in for the outside tar library the client calls as `dq` (UpdateChecker2), built on the package SharpZipLib.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Tar;

public static class dq
{
    /// <summary>
    /// One entry of a tar archive.
    /// </summary>
    public sealed class ec
    {
        private string name;

        public ec(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The entry's path inside the archive.
        /// </summary>
        public string bnk()
        {
            return name;
        }
    }

    /// <summary>
    /// Extracts the tar archive at path into the current folder and returns its entries in
    /// archive order.
    /// </summary>
    public static ReadOnlyCollection<ec> blc(string path)
    {
        List<ec> entries = new List<ec>();
        using (FileStream input = File.OpenRead(path))
        using (TarInputStream tar = new TarInputStream(input, Encoding.UTF8))
        {
            TarEntry entry;
            while ((entry = tar.GetNextEntry()) != null)
            {
                entries.Add(new ec(entry.Name));
            }
        }
        using (FileStream input = File.OpenRead(path))
        using (TarArchive archive = TarArchive.CreateInputTarArchive(input, Encoding.UTF8))
        {
            archive.ExtractContents(Directory.GetCurrentDirectory());
        }
        return entries.AsReadOnly();
    }
}
