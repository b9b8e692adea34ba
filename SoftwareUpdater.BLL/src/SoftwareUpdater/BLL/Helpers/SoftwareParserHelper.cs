/*
 * Turns the text output of two command-line software listings into lists of Software entities. The
 * first method reads one app per line, written as "id  name (version)" or "id  name (old->new)".
 * The second method reads chunks separated by "*". In each chunk, the first line is a package
 * label and the second line is "name (version)", optionally followed by comma-separated size and
 * flag text. Each call builds a new list and shares no state with the other.
 */
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using System.Collections.Generic;

namespace SoftwareUpdater.BLL.Helpers
{
    public static class SoftwareParserHelper
    {
        public static List<Software> ExtractMasSoftwareListFromStardardOutput(string standardOutput)
        {
            var listOfSoftware = new List<Software>();
            // Null or empty output yields an empty list instead of an exception.
            if (!string.IsNullOrEmpty(standardOutput))
            {
                var lines = standardOutput.Split('\n');

                foreach (var line in lines)
                {
                    // Blank lines are skipped, including the one after a trailing "\n" and lines
                    // that hold only whitespace such as "\r".
                    if (!string.IsNullOrEmpty(line.Trim()))
                    {
                        //Sample 1: '784173609  Factornio (4.2.2)'
                        //Sample 2: '458034879  Swift Playgrounds (3.1.2->3.1.3)'

                        var masId = line.Split(' ')[0].Trim();
                        // The name starts after the first space. Any extra spaces left by a double
                        // space are removed by the Trim on the name.
                        var indexOfSpace = line.IndexOf(' ');
                        var indexOfLeftParen = line.IndexOf('(');
                        // Takes the text from after the first space up to one character before
                        // "(", trimmed: "784173609  Factornio (4.2.2)" gives "Factornio".
                        var appName = line.Substring(indexOfSpace + 1, indexOfLeftParen - indexOfSpace - 2).Trim();

                        var version = string.Empty;
                        var newVersion = string.Empty;

                        // Turning "->" into a single "|" lets one Split separate the old and new
                        // versions: "(3.1.2->3.1.3)" becomes "(3.1.2|3.1.3)".
                        var newLine = line.Replace("->", "|");
                        if (!newLine.Contains("|"))
                        {
                            // With no "->", newLine equals line. The text from after "(" up to the
                            // last character is taken, which drops the closing ")": "(4.2.2)"
                            // gives "4.2.2".
                            version = newLine.Substring(indexOfLeftParen + 1, line.Length - indexOfLeftParen - 2).Trim();
                        }
                        else
                        {
                            // newLine is one character shorter than line because the two-character
                            // "->" became "|". Subtracting 3 from line.Length therefore still
                            // drops the closing ")". For example, "(3.1.2|3.1.3)" gives
                            // "3.1.2|3.1.3", which splits into "3.1.2" and "3.1.3".
                            var versions = newLine.Substring(indexOfLeftParen + 1, line.Length - indexOfLeftParen - 3).Split('|');
                            version = versions[0].Trim();
                            newVersion = versions[1].Trim();
                        }

                        // SoftwareType is left at its default here; only the built-in parser sets
                        // it.
                        listOfSoftware.Add(new Software() { MasId = masId, Name = appName, Version = version, NewVersion = newVersion });
                    }
                }
            }

            return listOfSoftware;
        }

        public static List<Software> ExtractBuiltInSoftwareListFromStardardOutput(string standardOutput)
        {
            var listOfSoftware = new List<Software>();

            // Everything before the first "*" is dropped. When there is no "*" at all, an empty
            // list is returned.
            var indx = standardOutput.IndexOf("*", System.StringComparison.InvariantCultureIgnoreCase);
            if (indx != -1)
            {
                //SAMPLE
                //* iTunesX-12.9.2
                //iTunes (12.9.2), 425MiB

                var chunks = standardOutput.Substring(indx).Split('*');
                // The text handed to Split begins with "*", so the first chunk is empty and is
                // skipped by the check below.
                foreach (var chunk in chunks)
                {
                    if (!string.IsNullOrEmpty(chunk))
                    {
                        var sw = new Software() { SoftwareType = SoftwareType.BuiltIn };
                        var lines = chunk.Split('\n');
                        // The chunk for the sample is " iTunesX-12.9.2\niTunes (12.9.2), 425MiB",
                        // so the label becomes "iTunesX-12.9.2".
                        sw.BuiltInPackageName = lines[0].TrimStart();
                        // Everything after the name and version (the size and the flags, in one
                        // comma field or several) is checked for the recommended and restart words.
                        var tmpLines = lines[1].Split(',');
                        var flags = lines[1].Substring(tmpLines[0].Length);
                        indx = tmpLines[0].IndexOf('(');
                        // The name is the text before "(" in the first comma field: "iTunes
                        // (12.9.2)" gives "iTunes".
                        sw.Name = tmpLines[0].Substring(0, indx).Trim();

                        var indxEnd = tmpLines[0].IndexOf(')');
                        // The version is the text between "(" and ")": "iTunes (12.9.2)" gives
                        // "12.9.2".
                        sw.Version = tmpLines[0].Substring(indx + 1, indxEnd - indx - 1).Trim();

                        // flags is empty only when the second line has no comma, because the whole
                        // line then forms the first field.
                        if (!string.IsNullOrEmpty(flags))
                        {
                            //recommended
                            //restart requiered

                            if (flags.Contains("recommended"))
                                sw.IsUpdateRecommended = true;

                            // Both checks are case-sensitive substring matches on the text after
                            // the first comma field.
                            if (flags.Contains("restart"))
                                sw.IsRestartRequired = true;
                        }

                        listOfSoftware.Add(sw);
                    }
                }
            }
            
            return listOfSoftware;
        }
    }
}
