using System;
using System.IO;
using System.Text;
using System.Threading;

namespace RalneTec.Storage;

/// <summary>
/// The identifier that lets a synchronization partner tell this device from its peers
/// without an account. It is created once, when storage is first resolved, and is kept
/// as a file in the storage directory; a copied storage folder keeps its source device's
/// identifier, which is the practical limit of the scheme.
/// </summary>
public static class DeviceIdentity
{
  private static readonly Lock IdentityLock = new Lock();
  /// <summary>
  /// Cached for the process. Once resolved, every later call returns it, whatever layout is passed.
  /// </summary>
  private static string? resolvedIdentifier;

  public static string Identifier(StorageLayout @in)
  {
    using (IdentityLock.EnterScope())
    {
      if (resolvedIdentifier != null) return resolvedIdentifier;

      string identifier = StoredIdentifier(@in) ?? CreateIdentifier(@in);
      resolvedIdentifier = identifier;
      return identifier;
    }
  }

  private static string? StoredIdentifier(StorageLayout layout)
  {
    byte[]? data = AtomicFile.Read(layout.DeviceIdentifierURL);
    if (data == null) return null;

    string value = Encoding.UTF8.GetString(data).Trim();
    // An empty or whitespace-only file counts as absent, so a new identifier is created and
    // written over it.
    return value.Length == 0 ? null : value;
  }

  private static string CreateIdentifier(StorageLayout layout)
  {
    string identifier = Guid.NewGuid().ToString("D").ToUpperInvariant();
    try { Directory.CreateDirectory(layout.Directory); }
    catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
    // A failed write is ignored. This process still uses the identifier, but a later process will
    // create another.
    AtomicFile.Write(layout.DeviceIdentifierURL, Encoding.UTF8.GetBytes(identifier));
    return identifier;
  }
}
