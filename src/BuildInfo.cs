using System;
using System.IO;
using System.Reflection;

namespace MyNRDesigner
{
    /// <summary>
    /// Gets the build information of an assembly.
    /// </summary>
    public class BuildInfo
    {
        /// <summary>
        /// This is a fixed text, shown only by ToString, and is not read from the runtime.
        /// </summary>
        public const string FrameworkVersion = "2.0";

        private Assembly _assembly;

        /// <summary>
        /// Initializes a new instance of the BuildInfo class.
        /// </summary>
        /// <param name="assembly">Assembly to be used.</param>
        public BuildInfo(Assembly assembly)
        {
            _assembly = assembly;
        }

        /// <summary>
        /// Gets the application's version to pattern 9.9.9999.9999
        /// </summary>
        public string Version
        {
            get 
            {
                return _assembly.GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Gets the build code (generated with release date).
        /// </summary>
        public string BuildCode
        {
            get 
            {
                // The build code is taken from ReleaseDate, so it changes whenever the assembly
                // file is rewritten.
                DateTime dt = this.ReleaseDate;
                // Each part is written in hex, and month and day are padded on the left with 'N',
                // not '0'. For example, 2013-03-05 gives "7DD" + "N3" + "N5" = "7DDN3N5".
                return dt.Year.ToString("X") + dt.Month.ToString("X").PadLeft(2,'N') + dt.Day.ToString("X").PadLeft(2,'N');
            }
        }

        /// <summary>
        /// Gets the full version (version + build code)
        /// </summary>
        public string FullVersion
        {
            get { return this.Version + ", build " + this.BuildCode; }
        }


        /// <summary>
        /// Gets the release date of build.
        /// </summary>
        public DateTime ReleaseDate
        {
            get
            {
                // Location is empty for an assembly that is loaded from bytes: the time
                // returned then is that of a missing file, not of the assembly's own file.
                string filepath = _assembly.Location;
                // This is the file's local last-write time, not a date stored in the assembly.
                return filepath.Length > 0 ? File.GetLastWriteTime(filepath) : DateTime.FromFileTime(0);
            }
        }


        /// <summary>
        /// Returns a string with full version information.
        /// </summary>
        public override string ToString()
        {
            return "Version:            " + this.Version + Environment.NewLine
                   + "Build code:         " + this.BuildCode + Environment.NewLine
                   + "Framework version:  " + FrameworkVersion + Environment.NewLine
                   + "Release date:       " + this.ReleaseDate.ToString("yyyy/MM/dd");
        }
    }
}
