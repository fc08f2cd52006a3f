// Stand-in for the Unity engine's video decoder: reads a video file's size, frame count and length from
// its MP4/QuickTime boxes (no frames are decoded).
using System;
using System.IO;

namespace UnityEngine.Video
{
    internal sealed class VideoFileInfo
    {
        public uint width;
        public uint height;
        public ulong frameCount;
        public double length;

        public double frameRate
        {
            get { return length > 0 ? frameCount / length : 0; }
        }

        /// <summary>The first video track's details, or null when the file is missing or not MP4/QuickTime.</summary>
        public static VideoFileInfo Read(string path)
        {
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    VideoFileInfo info = new VideoFileInfo();
                    // Only MP4/QuickTime boxes are read here, so a WebM file, which Unity itself
                    // can play, gives null in this stub.
                    return info.ReadBoxes(stream, stream.Length, null) && info.length > 0 ? info : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Track being read: its handler type, and the values found so far.
        private sealed class Track
        {
            public string handler;
            public uint width;
            public uint height;
            public ulong samples;
            public double length;
        }

        /// <summary>Walks the boxes up to end; true once a video track has been read.</summary>
        private bool ReadBoxes(FileStream stream, long end, Track track)
        {
            byte[] header = new byte[16];
            while (stream.Position + 8 <= end)
            {
                long start = stream.Position;
                stream.ReadExactly(header, 0, 8);
                long size = BigEndian(header, 0, 4);
                string type = System.Text.Encoding.ASCII.GetString(header, 4, 4);
                if (size == 1)
                {
                    stream.ReadExactly(header, 8, 8);
                    size = BigEndian(header, 8, 8);
                }
                else if (size == 0)
                {
                    size = end - start;
                }
                long boxEnd = start + size;
                if (size < 8 || boxEnd > end)
                {
                    return false;
                }
                if (type == "moov" || type == "mdia" || type == "minf" || type == "stbl")
                {
                    if (ReadBoxes(stream, boxEnd, track))
                    {
                        return true;
                    }
                }
                else if (type == "trak")
                {
                    Track t = new Track();
                    ReadBoxes(stream, boxEnd, t);
                    if (t.handler == "vide")
                    {
                        width = t.width;
                        height = t.height;
                        frameCount = t.samples;
                        length = t.length;
                        return true;
                    }
                }
                else if (track != null && (type == "hdlr" || type == "tkhd" || type == "mdhd" || type == "stts"))
                {
                    byte[] body = new byte[(int)Math.Min(boxEnd - stream.Position, 1 << 20)];
                    stream.ReadExactly(body, 0, body.Length);
                    ReadTrackBox(type, body, track);
                }
                stream.Position = boxEnd;
            }
            return false;
        }

        private static void ReadTrackBox(string type, byte[] b, Track track)
        {
            bool version1 = b.Length > 0 && b[0] == 1;
            if (type == "hdlr" && b.Length >= 12)
            {
                track.handler = System.Text.Encoding.ASCII.GetString(b, 8, 4);
            }
            else if (type == "tkhd")
            {
                int at = version1 ? 88 : 76;
                if (b.Length >= at + 8)
                {
                    track.width = (uint)(BigEndian(b, at, 4) >> 16);
                    track.height = (uint)(BigEndian(b, at + 4, 4) >> 16);
                }
            }
            else if (type == "mdhd")
            {
                int at = version1 ? 20 : 12;
                if (b.Length >= at + (version1 ? 12 : 8))
                {
                    long timescale = BigEndian(b, at, 4);
                    long duration = BigEndian(b, at + 4, version1 ? 8 : 4);
                    track.length = timescale > 0 ? (double)duration / timescale : 0;
                }
            }
            else if (type == "stts" && b.Length >= 8)
            {
                long entries = BigEndian(b, 4, 4);
                for (int i = 0; i < entries && 8 + i * 8 + 8 <= b.Length; i++)
                {
                    track.samples += (ulong)BigEndian(b, 8 + i * 8, 4);
                }
            }
        }

        private static long BigEndian(byte[] b, int at, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | b[at + i];
            }
            return value;
        }
    }
}
