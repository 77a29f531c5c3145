/*
 * Static helpers over the Ionic.Zip library. Pack gathers a list of files into one archive on
 * disk. Unpack extracts an archive into a folder, overwriting existing files without asking.
 * PackFolderToStream writes a folder's archive into a stream the caller supplies. No state is kept
 * between calls.
 */
using System.IO;
using Ionic.Zip;

/// <summary>
/// Помошник работы с архивами
/// </summary>
public static class Packer
{
    /// <summary>
    /// Упаковать фалы, по списку имен
    /// </summary>
    public static void Pack(string outFileName, params string[] files)
    {
        var path = Path.GetDirectoryName(outFileName);
        // GetDirectoryName gives null for a null or root path, and the method then returns without
        // writing anything.
        if (path == null) return;

        Directory.CreateDirectory(path);

        using (var zip = new ZipFile())
        {
            foreach (var file in files)
            {
                // The empty archive path puts every file at the archive root, so source folders
                // are not kept.
                zip.AddFile(file, string.Empty);
            }
            zip.Save(outFileName);
        }
    }

    /// <summary>
    /// Распаковать архив в папку
    /// </summary>
    public static void Unpack(string packedFile, string outPath)
    {
        Directory.CreateDirectory(outPath);

        using (var zip = ZipFile.Read(packedFile))
        {
            zip.ExtractAll(outPath, ExtractExistingFileAction.OverwriteSilently);
        }
    }

    public static void PackFolderToStream(Stream stream, string folderName)
    {
        var zip = new ZipFile();
        zip.AddDirectory(folderName);
        zip.Save(stream);
    }

}
