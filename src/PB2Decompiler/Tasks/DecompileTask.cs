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
            bool overwrite = p.overwrite == OverwriteMode.Undefined || p.overwrite == OverwriteMode.Replace;

            // Anything but an existing folder, a missing path too, goes to ConvertFileTo, which
            // prints its own errors.
            if (!Directory.Exists(p.source))
            {
                Converter.ConvertFileTo(p.source, p.output_path, overwrite);
            }
            else
            {
                Converter.ConvertFolderTo(p.source, p.output_path, overwrite);
            }
        }
    }
}
