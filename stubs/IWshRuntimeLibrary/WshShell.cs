// Stand-in for the Windows Script Host object library (IWshRuntimeLibrary), a Windows COM library
// that Mono cannot load. It holds only what AppNode calls: CreateShortcut on an existing .lnk file
// and the four properties read from it, parsed from the Shell Link (.lnk) binary format.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; }
        string Arguments { get; }
        string WorkingDirectory { get; }
        string IconLocation { get; }
    }

    public class WshShell : IWshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(File.ReadAllBytes(PathLink));
        }
    }

    class WshShortcut : IWshShortcut
    {
        // LinkFlags of the header that say which parts follow it
        const int HasLinkTargetIDList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, HasRelativePath = 0x8,
            HasWorkingDir = 0x10, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80;
        // LinkInfoFlags: the LinkInfo holds a VolumeID and a local base path
        const int VolumeIDAndLocalBasePath = 0x1;

        public string TargetPath { get; } = "";
        public string Arguments { get; } = "";
        public string WorkingDirectory { get; } = "";
        public string IconLocation { get; }

        public WshShortcut(byte[] b)
        {
            int flags = BitConverter.ToInt32(b, 20);
            int iconIndex = BitConverter.ToInt32(b, 56);
            int pos = BitConverter.ToInt32(b, 0);

            if ((flags & HasLinkTargetIDList) != 0)
            {
                pos += 2 + BitConverter.ToUInt16(b, pos);
            }
            if ((flags & HasLinkInfo) != 0)
            {
                if ((BitConverter.ToInt32(b, pos + 8) & VolumeIDAndLocalBasePath) != 0)
                {
                    // the local base path, then the common path suffix, both null-terminated
                    TargetPath = ansiString(b, pos + BitConverter.ToInt32(b, pos + 16))
                        + ansiString(b, pos + BitConverter.ToInt32(b, pos + 24));
                }
                pos += BitConverter.ToInt32(b, pos);
            }

            // StringData: the strings present, in this order, each a character count and its text
            string iconLocation = "";
            foreach (int flag in new int[] { HasName, HasRelativePath, HasWorkingDir, HasArguments, HasIconLocation })
            {
                if ((flags & flag) == 0) continue;
                int size = BitConverter.ToUInt16(b, pos) * ((flags & IsUnicode) != 0 ? 2 : 1);
                string s = ((flags & IsUnicode) != 0 ? Encoding.Unicode : Encoding.Default).GetString(b, pos + 2, size);
                pos += 2 + size;
                if (flag == HasWorkingDir) WorkingDirectory = s;
                if (flag == HasArguments) Arguments = s;
                if (flag == HasIconLocation) iconLocation = s;
            }
            IconLocation = iconLocation + "," + iconIndex;
        }

        private static string ansiString(byte[] b, int start)
        {
            int end = Array.IndexOf(b, (byte)0, start);
            return Encoding.Default.GetString(b, start, end - start);
        }
    }
}
