/*
 * Turns the What's New text into display lines: each line is trimmed, blank ones are skipped,
 * known headers set the current section, bullet lines pass through unchanged, and plain lines
 * under a section are prefixed with its bold name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WhatsNewParser
{
    private const string BULLET_POINT = "•";
    private static readonly string[] KNOWN_HEADERS = new[]
    {
        "Version",
        "Major Feature",
        "Feature",
        "Behavior Change",
        "Security",
        "Critical Bug Fix",
        "Bug Fix",
        "Optimization"
    };

    public static List<string> ParseWhatsNewText(TextAsset textAsset)
    {
        List<string> result = new List<string>();

        if (textAsset == null)
        {
            return result;
        }

        string currentHeader = "";
        // Splitting on newline and trimming each line also drops the trailing carriage return left
        // by Windows line endings.
        string[] lines = textAsset.text.Split(new[] { '\n' }, StringSplitOptions.None);

        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (string.IsNullOrEmpty(line))
                continue;

            if (IsHeader(line))
            {
                currentHeader = line;
                
                // Only the exact-case Version header consumes the next line as the version, e.g.
                // Version then 2.1 gives What's new in Version 2.1; other casings just set the
                // header.
                if (currentHeader == "Version" && i + 1 < lines.Length)
                {
                    string versionLine = lines[i + 1].Trim();
                    result.Add($"What's new in Version {versionLine}");
                    i++;
                }
            }
            else if (line.StartsWith(BULLET_POINT))
            {
                result.Add(line);
            }
            else if (!string.IsNullOrEmpty(line) && !string.IsNullOrEmpty(currentHeader) && currentHeader != "Version")
            {
                // Direct content after a header becomes a bullet to display the header and the content right next to each other: Header: Content
                result.Add($"<b>{currentHeader}</b>: {line}");
            }
        }

        // Text before the first header, and plain lines under Version, add nothing to the result.
        return result;
    }

    private static bool IsHeader(string line)
    {
        foreach (string header in KNOWN_HEADERS)
        {
            if (line.Equals(header, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }
}
