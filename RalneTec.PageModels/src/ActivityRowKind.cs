/*
 * Declares four row kinds: Apps, Windows, Media and System.
 */
namespace RalneTec.PageModels;

public enum ActivityRowKind { Apps, Windows, Media, System }
