/*
 * Reads and writes one INI file through the kernel32 private-profile functions, using the path
 * given to the constructor. The constructor only records whether the file exists; CreateIniFile
 * makes an empty one. Writes and single-value reads are delegated directly to Win32. Section lists
 * are read into an unmanaged 32767-character buffer that is copied to a string, split on NUL
 * characters and then freed.
 */
using System;
using System.Runtime.InteropServices;

namespace MES.InterfaceOpen
{
    /// <summary>
    /// INI文件读写类
    /// </summary>
    public class IniFileRW
    {
        /// <summary>
        /// 写INI文件
        /// </summary>
        /// <param name="section">欲写入的段名，与参数key配对使用</param>
        /// <param name="key">欲写入的键名，与参数section配对使用</param>
        /// <param name="val">键值（Default=0）</param>
        /// <param name="filePath">INI文件全路径</param>
        /// <returns></returns>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// 读INI文件指定
        /// </summary>
        /// <param name="section">欲读取的段名</param>
        /// <param name="key">欲读取的键名</param>
        /// <param name="def">读取异常返回的默认值</param>
        /// <param name="retVal">读取的键值</param>
        /// <param name="size">参数retVal的字节长度</param>
        /// <param name="filePath">INI文件全路径</param>
        /// <returns></returns>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileString(string section, string key, string def, out STRINGBUFFER retVal, int size, string filePath);

        /// <summary>
        /// 读INI文件所有的段名,一节一行
        /// </summary>
        /// <param name="lpszReturnBuffer">接收INI文件段名的缓冲区</param>
        /// <param name="nSize">缓冲区长度（以字节为单位）</param>
        /// <param name="lpFileName">INI文件名，如果此参数为NULL, 函数搜索"Win.ini"文件。</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern UInt32 GetPrivateProfileSectionNames(IntPtr lpszReturnBuffer, UInt32 nSize, string lpFileName);

        /// <summary>
        /// 读INI文件一段的数据,一行一个值
        /// </summary>
        /// <param name="lpAppName">section段名</param>
        /// <param name="lpReturnedString">接收INI文件数据的缓冲区</param>
        /// <param name="nSize">缓冲区长度（以字节为单位）</param>
        /// <param name="lpFileName">INI文件名，如果此参数为NULL, 函数搜索"Win.ini"文件。</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern UInt32 GetPrivateProfileSection(string lpAppName, IntPtr lpReturnedString, UInt32 nSize, string lpFileName);
        /// <summary>
        /// Lets GetPrivateProfileString write directly into an inline fixed-length character
        /// buffer, which the marshaller returns as a string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct STRINGBUFFER
        {
            /// <summary>
            /// Reserves 256 characters inline. IniReadValue passes 255 as the size, so a longer
            /// value is cut by the API and the buffer always keeps room for its terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szText;
        } 

        /// <summary>
        /// Set only by the constructor. CreateIniFile and writes do not update it, so it can be
        /// stale afterwards.
        /// </summary>
        public bool fileExistFlag { get; set; }

        private string _path;
        /// <summary>
        /// INI文件路径， 配置文件全名
        /// </summary>
        public string IniPath
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <param name="INIPath">配置文件全名</param>
        public IniFileRW(string INIPath)
        {
            _path = INIPath;
            // The constructor only checks for the file and never creates it; call CreateIniFile
            // when fileExistFlag is false.
            if (!System.IO.File.Exists(_path))
                fileExistFlag = false;
            else
                fileExistFlag = true;
        }
        /// <summary>
        /// 写指定的ini文件
        /// </summary>
        /// <param name="Section">要操作的密钥</param>
        /// <param name="Key">要操作的健</param>
        /// <param name="Value">插入的值</param>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // Win32 creates the file, section and key as needed, so this works even when
            // fileExistFlag is false. The API result is ignored.
            WritePrivateProfileString(Section, Key, Value, this._path);
        }
        /// <summary>
        /// 读指定的ini文件
        /// </summary>
        /// <param name="Section">要读取的密钥</param>
        /// <param name="Key">要读取的健</param>
        /// <returns></returns>
        public string IniReadValue(string Section, string Key)
        {
            STRINGBUFFER val;
            // With a null default, a missing key or file gives an empty string. The character
            // count the API returns is ignored.
            GetPrivateProfileString(Section, Key, null, out val, 255, this._path);
            string s = val.szText;
            // Surrounding whitespace is dropped, so a value of "  abc " reads back as "abc".
            return s.Trim();
        }

        /// <summary>
        /// 读段名
        /// </summary>
        /// <returns></returns>
        public string[] IniReadSection()
        {
            // The size is counted in characters. AllocCoTaskMem receives 32767 × 2 = 65534 bytes
            // because sizeof(char) is 2.
            UInt32 MAX_BUFFER = 32767;    //Allocate a buffer of 32K
            string[] sections = { };
            IntPtr pReturnedString = Marshal.AllocCoTaskMem((int)MAX_BUFFER * sizeof(char));
            // Names come back separated by NUL characters and ending in a double NUL. The returned
            // count excludes the final terminator, and 0 means none were found or the file is
            // missing.
            UInt32 bytesReturned = GetPrivateProfileSectionNames(pReturnedString, MAX_BUFFER, this._path);

            if (bytesReturned != 0)
            {
                // Copying exactly bytesReturned characters keeps the embedded NULs, and the Split
                // turns them into one entry per name. For example, "a\0b\0" becomes ["a","b"].
                string local = Marshal.PtrToStringAuto(pReturnedString, (int)bytesReturned);
                sections = local.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            }
            // The unmanaged buffer is released once its contents are in the managed string; the
            // array built from it stays valid.
            Marshal.FreeCoTaskMem(pReturnedString);
            return sections;

        }
        /// <summary> 
        /// 读段里面的所有数据
        /// </summary> 
        /// <returns></returns> 
        public string[] IniReadSectionValue(string Section)
        {
            UInt32 MAX_BUFFER = 32767;  
            string[] entries = {};
            IntPtr pReturnedString = Marshal.AllocCoTaskMem((int)MAX_BUFFER * sizeof(char));
            UInt32 bytesReturned = GetPrivateProfileSection(Section, pReturnedString, MAX_BUFFER, this._path);
            // GetPrivateProfileSection returns nSize − 2 (32765) when the data did not fit. That
            // case is skipped, so a truncated section yields an empty array. A count of 0 reads
            // nothing and also gives an empty array.
            if (bytesReturned != (MAX_BUFFER - 2) || bytesReturned == 0)//返回空
            {
                string returnstring = Marshal.PtrToStringAuto(pReturnedString, (int)bytesReturned);
                // Each entry keeps the raw "key=value" text, for example ["a=1","b=2"]; callers
                // split the key from the value themselves.
                entries = returnstring.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            }
            Marshal.FreeCoTaskMem(pReturnedString);
            return entries;
        }

        /// <summary>
        /// 创建配置文件 
        /// </summary>        
        public void CreateIniFile()
        {
            // File.CreateText truncates an existing file, so this erases any current settings at
            // _path rather than only creating a missing file.
            System.IO.StreamWriter sw = System.IO.File.CreateText(_path);
            // Nothing is written, so the file ends up zero bytes long with no byte-order mark.
            sw.Write("");
            sw.Flush();
            sw.Close();
        }
    }
}
