using System;
using System.IO;

namespace RalneTec.Storage;

/// <summary>
/// Whole-file byte operations where a reader must never observe partial contents.
/// </summary>
internal static class AtomicFile
{
  /// <summary>
  /// Every handle opened for writing or reading a shared store file names all three share modes.
  /// Write allows an appender or a rewriter to keep the file open; Delete allows the
  /// swap itself, whose writer holds a handle on the same path while it runs.
  /// </summary>
  internal const FileShare Sharing = FileShare.Read | FileShare.Write | FileShare.Delete;

  /// <summary>
  /// Replaces <paramref name="path"/> with <paramref name="contents"/>: the file is staged under
  /// a unique sibling name and swapped in by one atomic rename. A concurrent reader therefore
  /// observes the file's previous contents or its new contents in full, never a partial write,
  /// and a reader still holding the previous file's content keeps it unchanged by this rename.
  /// Returns false when the file could not be written.
  /// </summary>
  internal static bool Write(string path, byte[] contents)
  {
    // A unique sibling name in the same directory keeps concurrent writers from sharing a staging
    // file. It also keeps the final rename inside one directory.
    string temporary = path + ".tmp-" + Guid.NewGuid().ToString("N");
    try
    {
      // CreateNew fails rather than reuse an existing file, so two writes never stage into the
      // same file.
      using (FileStream stream = new FileStream(
        temporary,
        FileMode.CreateNew,
        FileAccess.Write,
        Sharing))
      {
        stream.Write(contents);
      }
      // The target is replaced by a single rename. Until this line succeeds, the previous file is
      // untouched.
      File.Move(temporary, path, overwrite: true);
      return true;
    }
    catch (Exception error) when (error is IOException or UnauthorizedAccessException)
    {
      // A failed write removes its staged file and leaves the target as it was.
      TryDelete(temporary);
      return false;
    }
  }

  /// <summary>
  /// Null means the file is missing or unreadable. Otherwise the whole file is returned.
  /// </summary>
  internal static byte[]? Read(string path)
  {
    try
    {
      using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, Sharing))
      using (MemoryStream buffer = new MemoryStream())
      {
        stream.CopyTo(buffer);
        return buffer.ToArray();
      }
    }
    catch (Exception error) when (error is IOException or UnauthorizedAccessException)
    {
      return null;
    }
  }

  /// <summary>
  /// Best effort: I/O and permission errors are swallowed.
  /// </summary>
  internal static void TryDelete(string path)
  {
    try
    {
      File.Delete(path);
    }
    catch (Exception error) when (error is IOException or UnauthorizedAccessException)
    {
    }
  }
}
