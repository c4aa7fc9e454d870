namespace PB2Decompiler
{
    /// <summary>
    /// Undefined (no -w switch) and Replace overwrite an existing output file, and Skip leaves it alone.
    /// </summary>
    enum OverwriteMode
    {
        Undefined = 0,
        Replace,
        Skip,
    }
}
