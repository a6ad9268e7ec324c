using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Calsaria.Support
{
    /// <summary>
    /// Thin wrapper over the Win32 private profile API. Every call goes to the file at _path and
    /// nothing is cached.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// Values longer than 1023 characters come back cut off, because the buffer also holds the
        /// terminating null.
        /// </summary>
        private const Int32 ReadBufferSize = 1024;
        private string _path;
     

        #region DllImports

        /// <summary>
        /// Writes a string to ini file
        /// </summary>
        /// <param name="section">Section</param>
        /// <param name="key">Key</param>
        /// <param name="val">Value</param>
        /// <param name="filePath">File path</param>
        [DllImport("kernel32")]
        private static extern Int64 WritePrivateProfileString(String section, String key, String val, String filePath);

        /// <summary>
        /// Reads a string to ini file
        /// </summary>
        /// <param name="section">Section</param>
        /// <param name="key">Key</param>
        /// <param name="def">Value</param>
        /// <param name="retVal">Returns the read value</param>
        /// <param name="size">Size buffer</param>
        /// <param name="filePath">File path</param>
        [DllImport("kernel32")]
        private static extern Int32 GetPrivateProfileString(String section, String key, String def, StringBuilder retVal,
                                                           Int32 size, String filePath);

        #endregion

        #region Constructors

        public IniFile(String INIPath)
        {
            _path = INIPath;
        }

        #endregion 

        #region Methods public

        /// <summary>
        /// Writes a value to ini file
        /// </summary>
        /// <param name="Section">Section</param>
        /// <param name="Key">Key</param>
        /// <param name="Value">Value</param>
        public void WriteValue(string Section, String Key, String Value)
        {
            // A null Key removes the whole section and a null Value removes the key, as the Win32
            // call defines.
            WritePrivateProfileString(Section, Key, Value, _path);
        }

        /// <summary>
        /// Reads a value from ini file
        /// </summary>
        /// <param name="Section">Section</param>
        /// <param name="Key">Key</param>
        /// <returns>Value</returns>
        public String ReadValue(string Section, String Key)
        {
            // Allocation of bufffer
            StringBuilder sb = new StringBuilder(ReadBufferSize);

            // A missing file, section or key yields the empty default, which cannot be told apart
            // from a stored empty value. The returned character count is ignored.
            GetPrivateProfileString(Section, Key, "", sb, ReadBufferSize, _path);

            return sb.ToString();
        }

        #endregion 
    }
}
