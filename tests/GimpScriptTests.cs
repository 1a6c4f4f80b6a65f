/*
 * Checks that GimpScript.InstallScript writes bladescreen.scm into a folder, replacing any
 * existing file, and that UninstallScript deletes it, or prints a WARNING: line instead of
 * throwing when the folder is missing. The shared Console collection keeps xUnit from running
 * these tests alongside ProgramTests while Console.Out is swapped.
 */
using System;
using System.IO;
using Xunit;

namespace bLADE_Screen
{
    /// <summary>
    /// Writing the script into a scripts folder and removing it again.
    /// </summary>
    [Collection("Console")]
    public class GimpScriptTests
    {
        [Fact]
        public void InstallScript_WritesScriptOverAnOlderFile()
        {
            String dir = Directory.CreateTempSubdirectory().FullName;
            String file = Path.Combine(dir, "bladescreen.scm");
            // Prior content shows the install overwrites the file rather than appending to it or
            // skipping it.
            File.WriteAllText(file, "older script");

            GimpScript.InstallScript(dir);

            String text = File.ReadAllText(file);
            Assert.Contains("(define (combine-images-into-layers", text);
            Assert.DoesNotContain("older script", text);
        }

        [Fact]
        public void UninstallScript_RemovesFileAndOnlyWarnsForMissingFolder()
        {
            String dir = Directory.CreateTempSubdirectory().FullName;
            GimpScript.InstallScript(dir);

            GimpScript.UninstallScript(dir);
            Assert.False(File.Exists(Path.Combine(dir, "bladescreen.scm")));

            // a folder that does not exist is reported, not thrown
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                GimpScript.UninstallScript(Path.Combine(dir, "missing"));
            }
            finally
            {
                // Restoring in finally keeps later tests from writing into this StringWriter even
                // if the call throws.
                Console.SetOut(console);
            }
            Assert.StartsWith("WARNING: ", output.ToString());
        }
    }
}
