namespace CardManager.Constants;

/// <summary>The map file's mode on the Base CSP 4 page; ShowMapFile cycles through it in this order, and
/// MenuButtonMapFile_Clicked needs the values contiguous from 0.</summary>
public enum MapMode { FUSION, PERSO4, UNKNOWN }

/// <summary>The file-system step on the Base CSP 4 page, in the order ShowFileSystem and ShowFile_Clicked step through it.</summary>
public enum CspFileSystem { INITIALIZE, APPLICATION, MASTER, USER, FINALIZE }
