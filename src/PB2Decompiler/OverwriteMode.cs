namespace PB2Decompiler
{
    /// <summary>
    /// Default asks about an existing output file, Replace overwrites it, and Skip leaves it alone.
    /// </summary>
    enum OverwriteMode
    {
        Default = 0,
        Replace,
        Skip,
    }
}
