/*
 * Runs the built program under mono as a separate process and checks what it does. Run starts it
 * from stubs/ with standard input closed, waits up to a minute, requires exit code zero and
 * returns its output. One test checks the prompt shown when no argument is given. The other writes
 * a four-language table to a fresh temp folder and checks the files left in its dist subfolder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Climbs four levels from the test output directory to the root that holds src/ and stubs/.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

    // Starts the program as the README does: mono with MONO_IOMAP=all, from stubs/, standard input closed.
    static string Run(string arguments)
    {
        // The arguments are appended straight to the exe path, so callers begin them with a space,
        // as " " + table does.
        var start = new ProcessStartInfo("mono", Path.Combine(Root, "src/bin/Debug/net48/VelteNo.exe") + arguments)
        {
            WorkingDirectory = Path.Combine(Root, "stubs"),
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["MONO_IOMAP"] = "all";
        using var program = Process.Start(start);
        // With input closed, any read gets end-of-input, so a prompt cannot wait for typing.
        program.StandardInput.Close();
        // Output is read to the end before waiting, so a full pipe cannot stall the child.
        string output = program.StandardOutput.ReadToEnd();
        Assert.True(program.WaitForExit(60000));
        Assert.Equal(0, program.ExitCode);
        return output;
    }

    [Fact]
    public void WithoutArgumentAsksForTheInputFile()
    {
        Assert.Contains("Please enter path of input file", Run(""));
    }

    [Fact]
    public void TableBecomesLanguageFilesAndDist()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string dist = Path.Combine(folder, "dist");
        Directory.CreateDirectory(Path.Combine(dist, "keep"));
        File.WriteAllText(Path.Combine(dist, "old.txt"), "from before");
        string table = Path.Combine(folder, "table.txt");
        // Each row repeats a key, value and comment per language, tab-separated; the English s3
        // cell holds a CRLF that the expected output keeps.
        File.WriteAllText(table,
            "s:\t\"0-9\"\t// chars\ts:\t\"0-9\"\t// chars\ts:\t\"0-9\"\t// chars\ts:\t\"0-9\"\t// chars\r\n" +
            "s1:\tEnglish-EN-Arial-12\t// lang\ts1:\tDeutsch-DE-Arial-12\t// lang\ts1:\tFrançais-FR-Arial-12\t// lang\ts1:\tEspañol-SP-Arial-12\t// lang\r\n" +
            "s2:\tHello\t// hi\ts2:\tHallo\t// hi\ts2:\tBonjour\t// hi\ts2:\tHola\t// hi\r\n" +
            "s3:\tLine one\r\nline two\t// two\ts3:\tZeile\t// two\ts3:\tLigne\t// two\ts3:\tLínea\t// two\r\n\r\n");

        Run(" " + table);

        Assert.Equal(
            "<tr><td>0</td><td>English</td><td>Deutsch</td><td>Français</td><td>Español</td></tr>\n" +
            "<tr><td>1</td><td>EN.BIN</td><td>DE.BIN</td><td>FR.BIN</td><td>SP.BIN</td></tr>\n" +
            "<tr><td>2</td><td>Hello</td><td>Hallo</td><td>Bonjour</td><td>Hola</td></tr>\n" +
            "<tr><td>3</td><td>Line one\r\nline two</td><td>Zeile</td><td>Ligne</td><td>Línea</td></tr>\n",
            File.ReadAllText(Path.Combine(dist, "LANG.TXT")));
        // SLANG.TXT expects the same rows without the Deutsch column.
        Assert.Equal(
            "<tr><td>0</td><td>English</td><td>Français</td><td>Español</td></tr>\n" +
            "<tr><td>1</td><td>EN.BIN</td><td>FR.BIN</td><td>SP.BIN</td></tr>\n" +
            "<tr><td>2</td><td>Hello</td><td>Bonjour</td><td>Hola</td></tr>\n" +
            "<tr><td>3</td><td>Line one\r\nline two</td><td>Ligne</td><td>Línea</td></tr>\n",
            File.ReadAllText(Path.Combine(dist, "SLANG.TXT")));
        foreach (string exe in new[] { "EN", "DE", "FR", "SP" })
        {
            Assert.True(File.Exists(Path.Combine(dist, exe + ".BIN")), exe);
        }
        // Generated .BIN files must appear only in dist, not beside the table.
        Assert.Empty(Directory.GetFiles(folder, "*.BIN"));
        // Old files in dist are removed while its subdirectory survives.
        Assert.False(File.Exists(Path.Combine(dist, "old.txt")));
        Assert.True(Directory.Exists(Path.Combine(dist, "keep")));
        Directory.Delete(folder, true);
    }
}
