// Stand-in for pixie.xex, the analysis title PIX copies to the analysis console and reboots it into
// (004_Pix: Source/pix_Final/Source/PixieConnection.cs, GpuDoc.GetGPURequest/SetGpuData in GpuDoc.cs).
// A console of the stand-in (XDevkit.cs) runs it after Reboot("...\pixie.xex") when that file is on it; it answers on the
// connection opened as "pixie". It renders nothing: it replays the capture it was sent and measures that replay.
//   Text commands: PIXIE!{Connect}, {Ping}, {VerifyBeta} answer "200- OK"; {CommandBuffer} {n} answers "204-" and takes the
//   next SendBinary as a request; {ResponseBuffer} answers "200- OK" while a reply waits, and ReceiveBinary then reads a
//   30-byte header (zeros) and the reply. Each request ends with the notification "PIXGUI!<reply bytes>".
//   Requests and replies are big-endian words; a reply is [0x40000000 | the request's opcode without bit 31, status (0 ok,
//   1 done: nothing to give), the number of words after this one, ...].
//     0x80000002 version, 0x80000013 preload data: [reply, 0, 0]
//     0x80000001 a command buffer segment (the capture words, little-endian, after 3 header words): kept; [reply, 0, 0]
//     0x80000011 render data: [reply, 0, n, start, cycles of each event] (the replay below)
//     4 STATISTICS [4, 2, column, request]: [reply, 0, n, request, events, a float a event]: column 13 (measured start) the
//       event's start, any other column the event's cycles
//     0x14 READ_WARNING, 0x15 READ_OVERVIEW [op, 1, request]: [reply, 0, n, request, count, remaining, items]: one item a
//       reply, remaining counts it; then count 0, remaining 0. Warning item: index, item (below), priority, p0..p5; overview
//       item: index, p0..p5 (index into the item names below, PIX's PixieItems)
//     anything else (loop, image, mesh, vertex, pixel): [reply, 1, 0]
//   The replay reads the capture in pixcpp's record layout (stubs/pixcpp/pixcpp.c): each word of an event's records is one
//   GPU cycle, events one after another; the RWARNING and OVERVIEW records naming an item below are what it finds (pixcpp
//   reports the capture's other warnings and overview records), each warning with its event's item (-1: scene): the
//   event's row in PIX's event list, where groups (BEGIN) and markers are rows too.
using System;
using System.Collections.Generic;
using System.Text;

namespace XDevkit
{
    class Pixie
    {
        static readonly string[] Warnings = ("Event_FloatDepth Scene_FloatDepth Event_DoubleDepth Scene_DoubleDepth " +
            "Scene_ShaderGPRAllocation Scene_SqInputArbPriority Scene_SqGprManagement Scene_SmallPages Event_AvoidCenterCentroid1x " +
            "Scene_AvoidCenterCentroid1x Event_AvoidCenterCentroid2x4x Scene_AvoidCenterCentroid2x4x Scene_TriClamp " +
            "Scene_ClipGuardBand Scene_Buffer2Frames Event_HighPrecisionBlendEnable Scene_HighPrecisionBlendEnable").Split(' ');
        static readonly string[] Overview = { "HierarchicalBenefit" };

        readonly List<uint> _Capture = new List<uint>();
        readonly int[] _Read = new int[2];      // warnings, overview items given so far
        byte[] _Reply;

        internal string Command(string command, out byte[] binary)
        {
            binary = null;
            if (command == "PIXIE!{Connect}" || command == "PIXIE!{Ping}" || command == "PIXIE!{VerifyBeta}")
                return "200- OK";
            if (command.StartsWith("PIXIE!{CommandBuffer} {"))
                return "204- send binary data";
            if (command != "PIXIE!{ResponseBuffer}" || _Reply == null)
                return "407- unknown command";
            binary = new byte[30 + _Reply.Length];
            _Reply.CopyTo(binary, 30);
            _Reply = null;
            return "200- OK";
        }

        // A request; gives the length of the reply it makes.
        internal int Request(byte[] bytes, uint length)
        {
            uint op = Word(bytes, 0);
            var reply = new List<uint> { 0x40000000 | op & 0x7fffffff, 0, 0 };
            List<float[]> events = Replay();
            if (op == 0x80000001)
                for (int i = 12; i + 4 <= length; i += 4)
                    _Capture.Add(BitConverter.ToUInt32(bytes, i));
            else if (op == 0x80000011)
                foreach (float[] e in events)
                    reply.AddRange(new uint[] { (uint)e[0], (uint)e[1] });
            else if (op == 4)
            {
                reply.AddRange(new uint[] { Word(bytes, 12), (uint)events.Count });
                foreach (float[] e in events)
                    reply.Add(BitConverter.ToUInt32(BitConverter.GetBytes(Word(bytes, 8) == 13 ? e[0] : e[1]), 0));
            }
            else if (op == 0x14 || op == 0x15)
            {
                List<uint[]> items = op == 0x14 ? Found(9, "PixWarning_", Warnings) : Found(10, "PixOverview_", Overview);
                int read = _Read[op - 0x14]++, left = Math.Max(items.Count - read, 0);
                reply.AddRange(new uint[] { Word(bytes, 8), left > 0 ? 1u : 0, (uint)left });
                if (left > 0 && op == 0x14)
                    reply.AddRange(items[read]);
                else if (left > 0)
                    reply.AddRange(new uint[] { items[read][0], items[read][3], items[read][4], items[read][5], items[read][6], items[read][7], items[read][8] });
            }
            else if (op != 0x80000002 && op != 0x80000013)
                reply[1] = 1;
            reply[2] = (uint)reply.Count - 3;
            _Reply = new byte[4 * reply.Count];
            for (int i = 0; i < reply.Count; i++)
                for (int b = 0; b < 4; b++)
                    _Reply[4 * i + b] = (byte)(reply[i] >> (24 - 8 * b));
            return _Reply.Length;
        }

        static uint Word(byte[] bytes, int at)
        {
            return (uint)(bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3]);
        }

        // Each event's start and cycles: the words of its records up to and with its EVENT record.
        List<float[]> Replay()
        {
            var events = new List<float[]>();
            int start = 0;
            for (int i = 0; i < _Capture.Count && _Capture[i] != 0; i += 1 + (int)(_Capture[i] & 0xffffff))
                if (_Capture[i] >> 24 == 1)
                {
                    int end = i + 1 + (int)(_Capture[i] & 0xffffff);
                    events.Add(new float[] { start, end - start });
                    start = end;
                }
            return events;
        }

        // The records of a kind (RWARNING 9, OVERVIEW 10: event, priority, p0..p5, id) whose id is an item: [index, event's
        // item, priority, p0..p5].
        List<uint[]> Found(uint kind, string prefix, string[] names)
        {
            var found = new List<uint[]>();
            var rows = new List<uint>();     // each event's row: EVENT, BEGIN and MARKER records are rows
            for (int i = 0, row = 0; i < _Capture.Count && _Capture[i] != 0; i += 1 + (int)(_Capture[i] & 0xffffff))
            {
                int n = (int)(_Capture[i] & 0xffffff);
                if (_Capture[i] >> 24 == 1)
                    rows.Add((uint)row);
                if (_Capture[i] >> 24 == 1 || _Capture[i] >> 24 == 2 || _Capture[i] >> 24 == 4)
                    row++;
                if (_Capture[i] >> 24 != kind || n < 9)
                    continue;
                byte[] id = new byte[4 * (n - 8)];
                for (int w = 0; w < n - 8; w++)
                    BitConverter.GetBytes(_Capture[i + 9 + w]).CopyTo(id, 4 * w);
                string name = Encoding.UTF8.GetString(id).Split('\0')[0];
                int index = name.StartsWith(prefix) ? Array.IndexOf(names, name.Substring(prefix.Length)) : -1;
                if (index >= 0)
                    found.Add(new uint[] { (uint)index, _Capture[i + 1], _Capture[i + 2], _Capture[i + 3], _Capture[i + 4],
                        _Capture[i + 5], _Capture[i + 6], _Capture[i + 7], _Capture[i + 8] });
            }
            foreach (uint[] f in found)
                f[1] = f[1] < rows.Count ? rows[(int)f[1]] : f[1];     // a scene warning's -1 stays
            return found;
        }
    }
}
