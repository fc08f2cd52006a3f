using System.Text;

namespace CalveVan
{
    /// <summary>
    /// Text framing of the serial API shared by the serial, networked and relay secondary links.
    /// A command goes out as its text, a ",h" and the sum of its characters, then a newline: the
    /// device answers HASH_FAIL when the sum does not match. Replies arrive one per line.
    /// </summary>
    public static class CalveVanWireFormat
    {
        public const char LINE_END = '\n';
        private const string HASH_PREFIX = ",h";

        public static string Frame(string commandText)
        {
            return commandText + HASH_PREFIX + Checksum(commandText) + LINE_END;
        }

        /// <summary>
        /// Sum of the character codes; e.g. "OK" gives 79 + 75 = 154.
        /// </summary>
        public static int Checksum(string commandText)
        {
            int sum = 0;
            foreach (char c in commandText)
            {
                sum += c;
            }
            return sum;
        }

        /// <summary>
        /// Collects received text and hands it back as whole lines, without their line endings.
        /// Empty lines are skipped.
        /// </summary>
        public class LineReader
        {
            private readonly StringBuilder pending = new StringBuilder();

            public void Append(string text)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    pending.Append(text);
                }
            }

            public void Append(byte[] data, int count)
            {
                Append(Encoding.ASCII.GetString(data, 0, count));
            }

            public string Next()
            {
                while (true)
                {
                    int end = -1;
                    for (int i = 0; i < pending.Length; i++)
                    {
                        if (pending[i] == LINE_END)
                        {
                            end = i;
                            break;
                        }
                    }
                    if (end < 0)
                    {
                        return null;
                    }
                    string line = pending.ToString(0, end).TrimEnd('\r');
                    pending.Remove(0, end + 1);
                    if (line.Length > 0)
                    {
                        return line;
                    }
                }
            }

            public void Clear()
            {
                pending.Clear();
            }
        }
    }
}
