/*
 * Wraps the Win32 private-profile functions for one INI file path, which FilePath can change
 * later. Write stores values lower-cased, Read returns a key's text, and ReadList returns the key
 * names of a section.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Interrogator
{
    // Create a New INI file to store or load data
    public class INIFile
    {
        private string filePath;

        public INIFile(string filePath)
        {
            this.filePath = filePath;
        }

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, byte[] retVal, int size, string filePath);
        
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        // Write Data to the INI File
      
        public void Write(string section, string key, string value)
        {
            // Values are lower-cased before storing, so Read returns lower-case text for anything
            // written here.
            WritePrivateProfileString(section, key, value.ToLower(), filePath);
        }
     
        public string Read(string section, string key)
        {
            StringBuilder sb = new StringBuilder(1024);
            // A missing key yields the empty default, and a longer value is cut to fit the
            // 1024-character buffer.
            int index=GetPrivateProfileString(section, key, "", sb, 1024, filePath);
            return sb.ToString();
        }
       
        public StringBuilder[] ReadList(string section)
        {
            byte[] buf = new byte[(uint)short.MaxValue];
            // A null key makes the API return every key name in the section, each ending in a zero
            // byte; ret counts the bytes copied, not counting the final zero.
            int ret = GetPrivateProfileString(section, null, "", buf, short.MaxValue, filePath);
            StringBuilder[] data = new StringBuilder[1] { new StringBuilder("") };
            int i = 0;
            // Trace: keys a and bc give the bytes a,0,b,c,0,0 with ret 5, producing ["a", "bc",
            // ""]. The result always ends with one empty builder, and an empty section yields just
            // [""].
            for (int j = 0; j < ret; j++)
            {
                while (buf[j] != 0)
                {
                    data[i].Append((char)buf[j]);
                    j++;
                }
                i++;
                Array.Resize(ref data, i + 1);
                data[i] = new StringBuilder("");
            }
            return data;
        }
   
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }
    }
}
