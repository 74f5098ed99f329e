// Stands in for the fan's firmware (not rebuilt): its file transfer (0x67 0x14) over the files kept
// in memory by name in FanSettings.Files.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace FanFirmware
{
    public partial class FanDevice
    {
        private sealed class OpenFile
        {
            public string Name;
            public int Position;
        }

        private readonly Dictionary<byte, OpenFile> handles = new Dictionary<byte, OpenFile>();
        private byte lastHandle;
        private Queue<string> listing = new Queue<string>();

        /// <summary>
        /// 0x00 open (mode 1 read, 2 write, 3 append), 0x01 read, 0x02 write, 0x04 close,
        /// 0x08 delete/rename/start, 0x10 size and file list. Unknown files and handles get exception 02.
        /// </summary>
        private byte[] FileTransfer(byte[] pdu)
        {
            var files = Settings.Files;
            OpenFile file;
            switch (pdu[2])
            {
                case 0x00:
                    string name = Read(pdu, 5, out _);
                    if (pdu[3] == 2 || pdu[3] == 3 && !files.ContainsKey(name))
                        files[name] = new byte[0];
                    else if (!files.ContainsKey(name))
                        return Refuse(pdu, 2);
                    lastHandle = (byte)(lastHandle % 255 + 1);
                    handles[lastHandle] = new OpenFile { Name = name };
                    return new byte[] { 0x67, 0x14, 0x00, lastHandle };
                case 0x01:
                    if (!handles.TryGetValue(pdu[3], out file))
                        return Refuse(pdu, 2);
                    byte[] data = files[file.Name].Skip(file.Position).Take(pdu[4]).ToArray();
                    file.Position += data.Length;
                    return pdu.Take(4).Append((byte)data.Length).Concat(data).ToArray();
                case 0x02:
                    if (!handles.TryGetValue(pdu[3], out file))
                        return Refuse(pdu, 2);
                    byte[] written = pdu.Skip(5).Take(pdu[4]).ToArray();
                    files[file.Name] = files[file.Name].Concat(written).ToArray();
                    return pdu.Take(4).Append((byte)written.Length).ToArray();
                case 0x04:
                    return handles.Remove(pdu[3]) ? pdu.Take(4).ToArray() : Refuse(pdu, 2);
                case 0x08:
                    string source = Read(pdu, 4, out int end);
                    if (!files.TryGetValue(source, out byte[] content))
                        return Refuse(pdu, 2);
                    if (pdu[3] == 0)
                        files.Remove(source);
                    else if (pdu[3] == 1)
                    {
                        files.Remove(source);
                        files[Read(pdu, end, out _)] = content;
                    }
                    else if (pdu[3] != 2)
                        return null;
                    else if (InBootloader)
                    {
                        // The bootloader starts the new firmware: the application runs again.
                        Firmware = content;
                        InBootloader = false;
                        Fan.Store.InputRegisters[ProductCodeRegister] = productCode;
                    }
                    return pdu.Take(4).ToArray();
                case 0x10:
                    string text;
                    if (pdu[3] == 0)
                    {
                        if (!files.TryGetValue(Read(pdu, 4, out _), out content))
                            return Refuse(pdu, 2);
                        text = content.Length.ToString();
                    }
                    else if (pdu[3] == 2)
                    {
                        // '*' and '?' as wildcards; an empty filter lists every file.
                        string pattern = Read(pdu, 4, out _);
                        var filter = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
                        listing = new Queue<string>(files.Keys.Where(key => pattern == "" || filter.IsMatch(key)));
                        text = listing.Count > 0 ? listing.Dequeue() : "";
                    }
                    else if (pdu[3] == 4)
                        text = listing.Count > 0 ? listing.Dequeue() : "";
                    else
                        return null;
                    return pdu.Take(4).Concat(Text.GetBytes(text)).Append((byte)0).ToArray();
            }
            return null;
        }
    }
}
