// Stand-in for XDevkit, the Xbox 360 development kit's COM API (xdevkit.dll), with the members PIX calls (004_Pix:
// Pix/ConsoleConnection.cs, Pix/MainWindow.cs, Pix/XboxSelector.cs, PixieConnection.cs).
// Nothing goes over a network: a console is the stand-in console (the team's CONSOLE.md), shared with the xbdm stand-in:
//   root = $XBOX_STANDIN_DIR, else <temp dir>/xbox-standin; the default console is the first line of <root>/default;
//   console N is the folder <root>/N/ and exists iff that folder does (else a COMException XBDM_CANNOTCONNECT);
//   "drive:\dir\file" on it is <root>/N/<drive lower-cased>/dir/file.
// What a title on the console answers is read from files a test or a person put in <root>/N/replies/:
//   <C>         the reply to the text command C: its first line is the response ("200- PIX!OK", "203- OK 64"); a 4xx response
//               fails with its HRESULT (0x82DA0000 + code-400). No such file: "407- unknown command" (XBDM_INVALIDCMD), as when
//               nothing on the console handles C.
//   <C>.bin     the bytes the title sends after replying to C: ReceiveBinary on that connection reads them in turn.
//   <C>.notify  the text notifications the title sends after replying to C, one "Source!Text" a line (e.g. "PIX!done"),
//               raised as OnTextNotify(Source, Text) before SendTextCommand returns.
// What a title writes (a capture e:\pix\unnamed.pix2, a crash dump) is the file put in the console's drive folder.
// Reboot(title) keeps the title's name in <root>/N/title; a console whose title is a pixie.xex on it answers its "pixie"
// connection as PIX's analysis title does (Pixie.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace XDevkit
{
    public enum XboxDebugEventType { ExecStateChange = 3 }

    public enum XboxExecutionState { Rebooting = 2, RebootingTitle = 4 }

    [Flags]
    public enum XboxRebootFlags { Title = 0 }

    public struct XBOX_EVENT_INFO
    {
        public XboxDebugEventType Event;
        public XboxExecutionState ExecState;
    }

    public interface IXboxEventInfo
    {
        XBOX_EVENT_INFO Info { get; }
    }

    public interface IXboxFile
    {
        ulong Size { get; }
    }

    public interface IXboxConsole
    {
        void MakeDirectory(string Name);
    }

    public delegate void XboxEvents_OnTextNotifyEventHandler(string Source, string Notification);
    public delegate void XboxEvents_OnStdNotifyEventHandler(XboxDebugEventType EventCode, IXboxEventInfo EventInformation);

    public interface XboxManager
    {
        string DefaultConsole { get; set; }
        XboxConsole OpenConsole(string XboxName);
    }

    public class XboxManagerClass : XboxManager
    {
        public string DefaultConsole
        {
            get
            {
                string file = Path.Combine(XboxConsole.Root, "default");
                string[] lines = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
                if (lines.Length == 0 || lines[0] == string.Empty)
                    throw new COMException("No Xbox development kit name has been set.", unchecked((int)0x82DA0108));
                return lines[0];
            }
            set
            {
                Directory.CreateDirectory(XboxConsole.Root);
                File.WriteAllText(Path.Combine(XboxConsole.Root, "default"), value + "\n");
            }
        }

        public XboxConsole OpenConsole(string XboxName)
        {
            XboxConsole console = new XboxConsole(XboxName);
            console.Folder();
            return console;
        }
    }

    public class XboxConsole : IXboxConsole
    {
        const int XBDM_NOSUCHFILE = unchecked((int)0x82DA0002);
        const int XBDM_ALREADYEXISTS = unchecked((int)0x82DA000A);
        const int XBDM_CANNOTCONNECT = unchecked((int)0x82DA0100);
        const int XBDM_CONNECTIONLOST = unchecked((int)0x82DA0101);

        readonly string _Name;
        readonly Dictionary<uint, Stream> _Connections = new Dictionary<uint, Stream>();   // what the title sent last on each
        uint _NextConnection = 1;
        Pixie _Pixie;
        uint _PixieConnection;

        public event XboxEvents_OnTextNotifyEventHandler OnTextNotify;
        public event XboxEvents_OnStdNotifyEventHandler OnStdNotify;

        internal XboxConsole(string name)
        {
            _Name = name;
        }

        internal static string Root
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("XBOX_STANDIN_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "xbox-standin") : dir;
            }
        }

        internal string Folder()
        {
            string dir = Path.Combine(Root, _Name ?? string.Empty);
            if (string.IsNullOrEmpty(_Name) || !Directory.Exists(dir))
                throw new COMException("Cannot connect to the Xbox development kit '" + _Name + "'.", XBDM_CANNOTCONNECT);
            return dir;
        }

        string Map(string path)
        {
            int colon = path.IndexOf(':');
            string rel = colon < 0 ? path : path.Substring(0, colon).ToLowerInvariant() + path.Substring(colon + 1);
            return Path.Combine(Folder(), rel.Replace('\\', '/').TrimStart('/'));
        }

        string Existing(string path)
        {
            string file = Map(path);
            if (!File.Exists(file))
                throw new COMException("The file '" + path + "' does not exist.", XBDM_NOSUCHFILE);
            return file;
        }

        Stream Connection(uint connection)
        {
            lock (_Connections)
            {
                Stream data;
                if (!_Connections.TryGetValue(connection, out data))
                    throw new COMException("The connection to the Xbox development kit was lost.", XBDM_CONNECTIONLOST);
                return data;
            }
        }

        public uint OpenConnection(string Handle)
        {
            string title = Path.Combine(Folder(), "title");
            lock (_Connections)
            {
                if (Handle == "pixie" && File.Exists(title) && File.ReadAllText(title).EndsWith(@"\pixie.xex") && File.Exists(Map(File.ReadAllText(title))))
                {
                    _Pixie = new Pixie();
                    _PixieConnection = _NextConnection;
                }
                _Connections[_NextConnection] = Stream.Null;
                return _NextConnection++;
            }
        }

        public void CloseConnection(uint Connection)
        {
            lock (_Connections)
                _Connections.Remove(Connection);
        }

        public void SendTextCommand(uint Connection, string Command, out string Response)
        {
            this.Connection(Connection);
            string reply = Path.Combine(Folder(), "replies", Command);
            byte[] binary = null;
            string[] lines = Connection == _PixieConnection ? new string[] { _Pixie.Command(Command, out binary) }
                : File.Exists(reply) ? File.ReadAllLines(reply) : new string[] { "407- unknown command" };
            Response = lines.Length > 0 ? lines[0] : string.Empty;
            int code;
            int.TryParse(Response.Substring(0, Math.Min(3, Response.Length)), out code);
            if (code >= 400)
                throw new COMException(Response, unchecked((int)0x82DA0000) + code - 400);
            if (binary != null || File.Exists(reply + ".bin"))
                lock (_Connections)
                    _Connections[Connection] = new MemoryStream(binary ?? File.ReadAllBytes(reply + ".bin"));
            if (File.Exists(reply + ".notify"))
                foreach (string line in File.ReadAllLines(reply + ".notify"))
                {
                    string[] parts = line.Split(new char[] { '!' }, 2);
                    OnTextNotify?.Invoke(parts[0], parts.Length > 1 ? parts[1] : string.Empty);
                }
        }

        // What is sent goes to the title, whose answers are the files above: nothing keeps it, but pixie (Pixie.cs).
        public void SendBinary(uint Connection, byte[] Bytes, uint Length)
        {
            this.Connection(Connection);
            if (Connection == _PixieConnection)
                OnTextNotify?.Invoke("PIXGUI", _Pixie.Request(Bytes, Length).ToString());
        }

        public void ReceiveBinary(uint Connection, byte[] Bytes, uint Length, out uint BytesReceived)
        {
            Stream data = this.Connection(Connection);
            BytesReceived = (uint)data.Read(Bytes, 0, (int)Length);
        }

        public void ReceiveFile(string LocalName, string RemoteName)
        {
            File.Copy(Existing(RemoteName), LocalName, true);
        }

        public void SendFile(string LocalName, string RemoteName)
        {
            File.Copy(LocalName, Map(RemoteName), true);
        }

        public void DeleteFile(string Name)
        {
            File.Delete(Existing(Name));
        }

        public IXboxFile GetFileObject(string Name)
        {
            return new XboxFile { Size = (ulong)new FileInfo(Existing(Name)).Length };
        }

        public void ReadFileBytes(string FileName, uint FileOffset, uint Count, byte[] Data, out uint BytesRead)
        {
            using (FileStream file = File.OpenRead(Existing(FileName)))
            {
                file.Position = FileOffset;
                BytesRead = (uint)file.Read(Data, 0, (int)Count);
            }
        }

        public void MakeDirectory(string Name)
        {
            string dir = Map(Name);
            if (Directory.Exists(dir))
                throw new COMException("The directory '" + Name + "' already exists.", XBDM_ALREADYEXISTS);
            Directory.CreateDirectory(dir);
        }

        // The folder has nothing to restart; the console tells its listeners that it reboots, as a console does.
        public void Reboot(string Name, string MediaDirectory, string CmdLine, XboxRebootFlags Flags)
        {
            File.WriteAllText(Path.Combine(Folder(), "title"), Name ?? string.Empty);
            XboxEventInfo info = new XboxEventInfo();
            info.Info.Event = XboxDebugEventType.ExecStateChange;
            info.Info.ExecState = Flags == XboxRebootFlags.Title ? XboxExecutionState.RebootingTitle : XboxExecutionState.Rebooting;
            OnStdNotify?.Invoke(XboxDebugEventType.ExecStateChange, info);
        }

        class XboxFile : IXboxFile
        {
            public ulong Size { get; set; }
        }

        class XboxEventInfo : IXboxEventInfo
        {
            public XBOX_EVENT_INFO Info;
            XBOX_EVENT_INFO IXboxEventInfo.Info { get { return Info; } }
        }
    }
}
