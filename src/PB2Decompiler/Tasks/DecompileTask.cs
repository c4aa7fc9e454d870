using System;
using System.IO;

namespace PB2Decompiler.Tasks
{
    sealed class DecompileTask
    {
        private DecompileTask(Params p) { }

        public static void Execute(Params p)
        {
            // When no -w is given, existing files are replaced.
            bool owr = p.overwrite == OverwriteMode.Undefined || p.overwrite == OverwriteMode.Replace;

            // Both paths need the source to exist. For a missing path, FileInfo reports Attributes
            // as -1, which has the directory bit set, so the folder branch runs.
            if ((new FileInfo(p.source).Attributes & FileAttributes.Directory) == 0)
            {
                Converter.ConvertFileTo(p.source, p.output_path, owr);
            }
            else
            {
                Converter.ConvertFolderTo(p.source, p.output_path, owr);
            }
        }
    }
}
