/*
 * Reads a line-structured input file whose records begin with "s:", "s1:", "s2:" and so on, and
 * splits each record into one column per language. It writes every column to its own text file,
 * runs grc.jar through a bundled Java runtime on each file, and turns the generated .C file into
 * HTML table cells. Glue then joins the per-language cell files row by row into LANG.TXT and
 * SLANG.TXT in a dist folder, where the .BIN outputs are also moved. LanguageExe, FileLanguage,
 * FileCode and generatedList are parallel lists: index n in each refers to the same language
 * column, so their order must stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace VelteNo
{
    class Program
    {
        /// <summary>
        /// Returns one logical record, which can span several physical lines, or null at end of
        /// file. A CRLF ends the record only once at least expected_comments "//" pairs have been
        /// counted; with 0, the first CRLF ends it. If the file ends right after a '/' or a '\r',
        /// null is returned and the partial text is dropped.
        /// </summary>
        static string myReadLine(StreamReader file, int expected_comments)
        {
            int i;
            int comments = 0;
            i = file.Read();
            if (i == -1)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            char ch;

            do
            {
                ch = (char)i;
                // The first '/' is kept and the next character is read ahead; a second '/' counts
                // one comment and is appended at the bottom of the loop.
                if (ch == '/')
                {
                    sb.Append(ch);
                    i = file.Read();
                    if (i == -1)
                    {
                        return null;
                    }
                    ch = (char)i;
                    if (ch == '/')
                    {
                        comments++;
                    }
                }
                if (ch == '\r' && comments >= expected_comments)
                {
                    i = file.Read();
                    if (i == -1)
                    {
                       return null;
                    }
                    else
                    {
                        ch = (char)i;
                        if (ch == '\n')
                        {
                            return sb.ToString();
                        }
                        else
                        {
                            // A '\r' not followed by '\n' stays in the text, followed by the
                            // character that was read after it.
                            sb.Append('\r');
                        }
                    }
                }
                sb.Append(ch);
            }
            while ((i = file.Read()) != -1);

            // Reached when the file ends without a closing CRLF; the text gathered so far is
            // returned as the last record.
            return sb.ToString();
        }


        /// <summary>
        /// Scans inFile for "const XCHAR" declarations and writes one "&lt;td&gt;…&lt;/td&gt;" line
        /// per declaration, holding the characters whose hex codes appear between its braces.
        /// </summary>
        static void CToText(string inFile, string outFile)
        {

            StreamReader C = new StreamReader(inFile);
            string input;
            StreamWriter text = new StreamWriter(outFile, false, Encoding.Unicode);

            while ((input = C.ReadLine()) != null)
            {
                if (input.StartsWith("const XCHAR"))
                {

                    StringBuilder sb = new StringBuilder();
                    sb.Append(@"<td>");
                    int start = input.IndexOf('{') + 1;
                    // A declaration spanning several lines is joined until a '}' appears; ReadLine
                    // returning null here would throw.
                    while (!input.Contains('}'))
                    {
                        input += C.ReadLine();
                    }
                    // The substring excludes both braces and also the character just before '}'.
                    int finish = input.IndexOf('}') - 1;
                    string str = input.Substring(start, finish - start);
                    foreach (string key in str.Split(','))
                    {
                        // Each entry must contain an 'x', or indexing [1] throws; for example "
                        // 0x0048, 0x0069, 0x0000" yields "Hi".
                        string HEX = key.Split('x')[1].Trim();
                        UInt16 unicode = Convert.ToUInt16(HEX, 16);
                        // Zero entries add nothing, so a trailing 0x0000 does not appear in the
                        // cell.
                        if (unicode != 0)
                        {
                            char keyChar = (char)unicode;
                            sb.Append(keyChar);
                        }
                    }
                    sb.Append("</td>");
                    text.WriteLine(sb.ToString());
                }
            }
            C.Close();
            text.Close();
        }

        static string StripQuotes(string value)
        {
            // Removes every double quote and backslash so the value can sit inside the quoted
            // command-line arguments.
            return value.Replace("\"", "").Replace("\\", "");
        }

        static void Main(string[] args)
        {
            List<string> LanguageExe = new List<string>();
            List<string> FileLanguage = new List<string>();
            List<string> FileCode = new List<string>();
            int sVar = 0;

            string build = "";
            Console.WriteLine("FENVANO Language Machine");

            if (args.Length == 0)
            {
                Console.WriteLine("Please enter path of input file");
                Console.ReadLine();
            }
            else
            {
                StreamReader file = new StreamReader(args[0]);
                // build is the input file's folder; all generated, converted and dist paths are
                // built from it with '\' separators.
                build = Path.GetDirectoryName(((FileStream)file.BaseStream).Name);
                List<List<string>> allLines = new List<List<string>>();
                List<StreamWriter> generatedList = new List<StreamWriter>();
                Console.WriteLine("file reading...");
                string line;
                int expected_comments = 0;
                while ((line = myReadLine(file, expected_comments)) != null)
                {
                    // Record n is split on "s" + n + ":" (record 0 on "s:"), and the text before
                    // the first marker is dropped; " s: A // s: B //" gives two segments.
                    List<string> sLines = new List<string> (Regex.Split(line, @"s" + ((sVar==0)?"":sVar.ToString()) + ":"));
                    sLines.RemoveRange(0, 1);
                    // The first record's segment count sets how many "//" pairs every later record
                    // needs before a CRLF can end it.
                    if (expected_comments == 0) expected_comments = sLines.Count;

                    // Record 1 lists the languages: each segment before its first tab is split on
                    // '-' into four fields, so it must hold at least three dashes, and field 1
                    // names that language's output .txt file.
                    if (sVar == 1)
                    {
                        List<string> sNew = new List<string>();
                        foreach (string si in sLines)
                        {
                            string[] tokens = si.Trim().Split('\t')[0].Split('-');
                            LanguageExe.Add(tokens[1]);
                            FileLanguage.Add(tokens[2]);
                            FileCode.Add(tokens[3]);
                            string new_txtFile = build + "\\" + tokens[1] + ".txt";
                            Console.WriteLine("Open " + new_txtFile);
                            generatedList.Add(new StreamWriter(new_txtFile, false, Encoding.Unicode));
                            // The language record is replaced by a row holding only field 0, so it
                            // is written like the other records.
                            sNew.Add("\"\t" + tokens[0].Trim() + "\t// Language\t");
                        }
                        sLines = sNew;
                    }
                    allLines.Add(sLines);
                    sVar++;
                }

                file.Close();

                Console.WriteLine("file read...");
                sVar = 0;
                foreach (List<string> Lines in allLines)
                {
                    // sVar advances only for non-empty records, so the "s"/"sN:" prefixes written
                    // here are numbered by non-empty records.
                    if (Lines.Count > 0)
                    {
                        int i = 0;
                        foreach (StreamWriter channel in generatedList)
                        {

                            // Each record needs at least as many segments as there are language
                            // files, or Lines[i] throws; quotes are stripped from every record
                            // except the first.
                            string txt = (sVar > 0) ? Lines[i].Replace("\"", "") : Lines[i];
                            channel.WriteLine("s" + ((sVar == 0) ? "" : sVar.ToString()) + ":\t" + txt);
                            i = i + 1;
                        }
                        sVar++;
                    }
                }
                sVar = 0;
                foreach (StreamWriter channel in generatedList)
                {
                    channel.Flush();
                    FileStream channelStream = (FileStream)channel.BaseStream;
                    string jarfile = "grc.jar";
                    // Arguments are joined from the three parallel lists at the same index as this
                    // writer.
                    string build_command = "-jar \"" + jarfile + "\" -T F -U I -N \"" + StripQuotes(FileLanguage[sVar]) + "\" -Z \"" + StripQuotes(FileCode[sVar]) + "\"  -B C30 -R \"" + channelStream.Name + "\" -F B -O \"" + build + "\\" + LanguageExe[sVar] + ".BIN\" -X \"" + StripQuotes(FileLanguage[sVar]) + "_" + StripQuotes(FileCode[sVar]) + "\"";
                    Console.WriteLine(build_command);
                    Console.WriteLine("Generating " + LanguageExe[sVar]);
                    // The writer is closed before Java starts so the converter reads the finished
                    // file.
                    channel.Close();
                    Process p = new Process();
                    p.StartInfo.FileName = @"JRE\BIN\java";
                    p.StartInfo.Arguments = build_command;
                    p.StartInfo.ErrorDialog = true;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                    p.Start();
                    // Polls until the converter exits, because CToText below reads the .C file it
                    // produces.
                    do
                    {
                    }
                    while (!p.HasExited);
                    p.Close();
                    CToText(build + "\\" + LanguageExe[sVar] + ".C", build + "\\" + LanguageExe[sVar] + "_.txt");
                    sVar++;
                }

                /////////////////////////////
                // Prepare dist folder     // 
                /////////////////////////////

                string dist = Path.Combine(build, "dist");
                // An existing dist folder has its files deleted; subfolders are left as they are.
                if (!Directory.Exists(dist))
                {
                    Directory.CreateDirectory(dist);
                }
                else
                {
                    DirectoryInfo dir = new DirectoryInfo(dist);

                    // Get all the files in directory
                    foreach (FileInfo file2 in dir.GetFiles())
                    {
                        file2.Delete();
                    }
                }

                Glue(dist, build, "LANG", LanguageExe);
                // SLANG is glued from EN_.txt, FR_.txt and SP_.txt in the build folder, so those
                // files must already exist.
                Glue(dist, build, "SLANG", new List<string>() { "EN", "FR", "SP" });

                /////////////////////////////
                // Move BIN files to dist // 
                /////////////////////////////

                var BIN_files = Directory.GetFiles(build, "*.BIN");
                // The "*.BIN" pattern matches the converter's outputs, also where names are matched
                // with their case.
                for (int i = 0; i < BIN_files.Length; i++)
                {
                    // dist was emptied above, so moving a .BIN file under the same name there does
                    // not collide.
                    File.Move(BIN_files[i], Path.Combine(dist, Path.GetFileName(BIN_files[i])));
                }

                Console.WriteLine("Distribution file created :-");
                BIN_files = Directory.GetFiles(dist);
                for (int i = 0; i < BIN_files.Length; i++)
                {
                    Console.WriteLine(BIN_files[i]);
                }

                Console.WriteLine("Finished");
                Console.ReadLine();
            }

        }

        /// <summary>
        /// Reads one "&lt;td&gt;…&lt;/td&gt;" cell at a time from each source's "_.txt" file and
        /// writes their concatenation as a numbered table row into destination.TXT. source must not
        /// be empty, and every other file needs at least as many cells as the first.
        /// </summary>
        static void Glue(string distPath, string working_directory, string destination, List<string> source)
        {
            // based on path/name given by source it generate a txt file with all infos

            Console.WriteLine("Creating " + destination + ".TXT in " + distPath);
            string aLine;
            StreamWriter df = new StreamWriter(distPath + "\\" + destination + ".TXT", false, Encoding.Unicode);

            List<StreamReader> dlgFiles = new List<StreamReader>();
            foreach (string f in source)
            {
                dlgFiles.Add(new StreamReader(working_directory + "\\" + f + "_.txt"));
            }
            int i = 0;
            // The first file drives the loop; a cell continues over further lines until "</td>"
            // appears.
            while ((aLine = dlgFiles[0].ReadLine()) != null)
            {
                while (!aLine.Contains("</td>")) aLine += "\r\n" + dlgFiles[0].ReadLine();
                for (int j = 1; j < dlgFiles.Count; j++)
                {
                    string bLine = dlgFiles[j].ReadLine();
                    while (!bLine.Contains("</td>")) bLine += "\r\n" + dlgFiles[j].ReadLine();
                    aLine += bLine;
                }
                // Rows are numbered: the first cell set is skipped, the second is written as row
                // 0, a file-name row follows as row 1, and the third cell set becomes row 2, since
                // i jumps from 2 to 3.
                if (i > 0) df.WriteLine("<tr><td>" + (i-1).ToString() + "</td>" + aLine + "</tr>");
                i++;
                if (i == 2)
                {
                    aLine = "<tr><td>1</td>";
                    foreach (string f in source)
                    {
                        aLine += "<td>" + f + ".BIN</td>";
                    }
                    aLine += "</tr>";
                    df.WriteLine(aLine);
                    i++;
                }
            }
            df.Close();

            foreach (StreamReader f in dlgFiles)
            {
                f.Close();
            }
        }

    }
}
