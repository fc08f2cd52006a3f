/*
 * Converts between whole frame counts and minutes, seconds and frames text, using the FPS of
 * AnimationManager's selected clip, so that clip must be set before any call except the three Get
 * helpers, which take FPS as a parameter. Two formatters build the same fields, one as plain
 * colon-separated text and one with TextMeshPro alpha tags on unit letters; the parser reads the
 * colon form back and can clamp to the clip's length.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

namespace JalveVio.Bottango
{
    namespace UI
    {
        public static class TimecodeTextHelper
        { 
            public static string FramesToString(int frames)
            {
                int FPS = AnimationManager.Instance.selectedAnimationClip.FPS;
                // Example at 30 FPS, 1835 frames: minutes floor(1835/1800) is 1, seconds
                // floor(61.17) minus 60 is 1, framesOnly 1835 % 30 is 5.
                int minutes = Mathf.FloorToInt(frames / (FPS * 60f));
                int seconds = Mathf.FloorToInt(frames / (float)FPS) - minutes * 60;
                int framesOnly = frames % FPS;

                string outputString = "";

                // Minutes are omitted when zero; seconds are padded to two digits only after a
                // minutes field, so 1835 gives "1:01:05", 45 gives "1:15" and 0 gives "0:00".
                if (minutes > 0)
                {
                    outputString += minutes.ToString() + ":";
                }

                if (seconds > 0)
                {
                    if (minutes > 0 && seconds < 10)
                    {
                        outputString += "0" + seconds.ToString() + ":";
                    }
                    else
                    {
                        outputString += seconds.ToString() + ":";
                    }
                }
                else
                {
                    if (minutes > 0)
                    {
                        outputString += "00:";
                    }
                    else
                    {
                        outputString += "0:";
                    }
                }

                // Frames are always padded to at least two digits.
                if (framesOnly < 10)
                {
                    outputString += "0" + framesOnly.ToString();
                }
                else
                {
                    outputString += framesOnly.ToString();
                }

                return outputString;
            }

            /// <summary>
            /// Same fields and padding as FramesToString, with each unit letter wrapped in an alpha
            /// tag so TextMeshPro draws it partly transparent; 1835 at 30 FPS reads as 1m : 01s :
            /// 05f.
            /// </summary>
            public static string FramesToLongString(int frames)
            {
                int FPS = AnimationManager.Instance.selectedAnimationClip.FPS;
                int minutes = Mathf.FloorToInt(frames / (FPS * 60f));
                int seconds = Mathf.FloorToInt(frames / (float)FPS) - minutes * 60;
                int framesOnly = frames % FPS;

                string outputString = "";

                if (minutes > 0)
                {
                    outputString += minutes.ToString() + "<alpha=#88>m</color> : ";
                }

                if (seconds > 0)
                {
                    if (minutes > 0 && seconds < 10)
                    {
                        outputString += "0" + seconds.ToString() + "<alpha=#88>s</color> : ";
                    }
                    else
                    {
                        outputString += seconds.ToString() + "<alpha=#88>s</color> : ";
                    }
                }
                else
                {
                    if (minutes > 0)
                    {
                        outputString += "00<alpha=#88>s</color> : ";
                    }
                    else
                    {
                        outputString += "0<alpha=#88>s</color> : ";
                    }
                }

                if (framesOnly < 10)
                {
                    outputString += "0" + framesOnly.ToString() + "<alpha=#88>f</color>";
                }
                else
                {
                    outputString += framesOnly.ToString() + "<alpha=#88>f</color>";
                }

                return outputString;
            }

            public static bool TryParseStringToFrames(string inString, bool capToDuration, out int frames)
            {
                int FPS = AnimationManager.Instance.selectedAnimationClip.FPS;
                // Anything other than digits and colons, including a minus sign or spaces, fails
                // before parsing.
                List<char> allowedChars = new List<char>() { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ':' };

                foreach (char c in inString)
                {
                    if (!allowedChars.Contains(c))
                    {
                        frames = 0;
                        return false;
                    }
                }

                // Empty segments become zero, so ":5" means 0 seconds 5 frames and an empty string
                // parses to 0 frames.
                string[] splitNumbers = inString.Split(':');
                for (int i = 0; i < splitNumbers.Length; i++)
                {
                    if (splitNumbers[i] == string.Empty)
                    {
                        splitNumbers[i] = "0";
                    }
                }

                int minutes = 0;
                int seconds = 0;
                int framesOnly = 0;

                // Segments fill from the right: one is frames, two are seconds:frames, three are
                // minutes:seconds:frames; four or more fail. A segment too large for int makes
                // int.Parse throw.
                switch (splitNumbers.Length)
                {
                    case 1:
                        framesOnly = int.Parse(splitNumbers[0]);
                        break;
                    case 2:
                        seconds = int.Parse(splitNumbers[0]);
                        framesOnly = int.Parse(splitNumbers[1]);
                        break;
                    case 3:
                        minutes = int.Parse(splitNumbers[0]);
                        seconds = int.Parse(splitNumbers[1]);
                        framesOnly = int.Parse(splitNumbers[2]);
                        break;
                    default:
                        frames = 0;
                        return false;
                }

                // Fields are not range-checked, so at 30 FPS "1:45" gives 30 + 45 = 75 and
                // "1:02:03" gives 1800 + 60 + 3 = 1863.
                int totalframes = minutes * 60 * FPS + seconds * FPS + framesOnly;

                // With capToDuration, values past the clip length clamp to durationInFrames; the
                // result still returns true.
                if (capToDuration && totalframes > AnimationManager.Instance.selectedAnimationClip.durationInFrames)
                {
                    frames = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
                }
                else
                {
                    frames = totalframes;
                }
                return true;
            }

            /// <summary>
            /// Example: 1500 ms at 30 FPS is 45 frames, shown as "1:15".
            /// </summary>
            public static string PlaytimeToFrameString(float playtime)
            {
                // Playtime is in milliseconds and rounds to the nearest frame.
                return FramesToString(Mathf.RoundToInt(playtime / 1000f * AnimationManager.Instance.selectedAnimationClip.FPS));
            }

            public static int GetMinutesOnlyFromTotalFrames(int frames, int FPS)
            {
                return Mathf.FloorToInt(frames / (60f * FPS));
            }

            /// <summary>
            /// Taking % 60 yields the same seconds field as the subtraction used in the formatters
            /// for non-negative frame counts.
            /// </summary>
            public static int GetSecondsOnlyFromTotalFrames(int frames, int FPS)
            {
                return Mathf.FloorToInt(frames / (float)FPS) % 60;
            }

            public static int GetFramesOnlyFromTotalFrames(int frames, int FPS)
            {
                // At 30 FPS, 1835 gives 5.
                return frames % FPS;
            }
        }
    }
}
