using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Elvilia.Contexts;
using Elvilia.Helpers;

namespace Elvilia.Office.Contexts
{
    /// <summary>
    /// Zips InputPaths into one archive at OutputPath, flattening every file to the archive root.
    /// </summary>
    public class CompressFilesContext : ContextBase
    {
        /// <summary>
        /// File paths to types to compress into an output file.
        /// </summary>
        public IEnumerable<string> InputPaths { get; set; }

        /// <summary>
        /// If not populated will be populated in the execution phase. If any error occurs during
        /// the execution phase the file may or may not exist it is recommended that you try/catch
        /// around the execute method for this context and handle any errors by deleting the OutputPath.
        /// Default output path is temp directory.
        /// </summary>
        public string OutputPath { get; set; }

        public override void Execute()
        {
            // Rejects a null or empty list and any null or empty path before any file is touched.
            if (InputPaths == null ||
                (!InputPaths.Any() ||
                 InputPaths.Any(string.IsNullOrEmpty)))
            {
                throw new InvalidOperationException();
            }

            if (string.IsNullOrEmpty(OutputPath))
            {
                // The temp name keeps the first input's extension, e.g. "report.pdf" gives a name
                // ending ".pdf.zip".
                OutputPath = PathHelper.GetTempFileNameWithExtension(Path.GetExtension(InputPaths.First()) + ".zip");
            }

            using (var zip = new ZipFile())
            {
                // -1 turns off parallel deflate so every entry is compressed on a single thread.
                zip.ParallelDeflateThreshold = -1;
                // An empty directory path puts all files at the top level; two inputs with the
                // same file name collide.
                zip.AddFiles(InputPaths, "");
                zip.Save(OutputPath);                
            }
        }
    }
}
