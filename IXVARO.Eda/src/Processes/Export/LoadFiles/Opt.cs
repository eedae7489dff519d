/*
 * Writes a comma-separated OPT line per document that points at its exported native file. Setup
 * creates the target file when it is missing, stores the name of its parent directory for the
 * second column, and opens an appending, auto-flushing writer. Setup must come before
 * WriteDocument, which uses both.
 */
using System.IO;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Exports;

namespace IXVARO.Eda.Processes.Export.LoadFiles
{
    public sealed class Opt : LoadFile
    {
        private System.IO.StreamWriter _writer;
        public override string FormatName
        {
            get { return "Opt"; }
        }
        public static string FileExtension
        {
            get
            {
                return "opt";
            }
        }

        private string _baseDirectoryName = "";
        public Opt(IEdaCase parentCase, IXVARO.EdaData.Exports.Export export, string targetFileName)
            : base(parentCase, export, targetFileName)
        {
            
        }
        protected override void OnWriteDocument(ExportLoadFileDocument document)
        {
            var filepath = Path.Combine(document.ExportSubDirectory, document.ExportNativeFileTitle);
            // The "," element adds two empty columns between "Y" and "1". With ExportNumber
            // "EX0001", directory "VOL01", subdirectory "NATIVES" and title "a.doc", the line is
            // EX0001,VOL01,NATIVES\a.doc,Y,,,1.
            var line = string.Join(
                ",",
                new[]{
					document.ExportNumber, //bates stamp
                    this._baseDirectoryName,
					filepath, //file path
					"Y", //new document
					",", //blank
					"1" //page num
				}
                );

            _writer.WriteLine(line);
        }

        protected override void OnSetup()
        {
            if (!File.Exists(TargetFileName))
            {
                using (File.Create(TargetFileName))
                {
                    // Just create an empty file.
                }
            }

            // Only the name of the folder holding the load file is kept, not its full path.
            this._baseDirectoryName = System.IO.Directory.GetParent(TargetFileName).Name;

            // This StreamWriter constructor writes UTF-8 without a byte order mark and appends to
            // any existing content.
            _writer = new System.IO.StreamWriter(TargetFileName, true);
            _writer.AutoFlush = true;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_writer != null)
                {
                    _writer.Dispose();
                    _writer = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
