/*
 * Runs Program.Main end to end, checking a real GIMP run that produces a layered XCF and the
 * refusal of an incomplete layer group. WritePpm supplies the small solid-colour inputs.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace bLADE_Screen
{
    /// <summary>
    /// The start: arguments, GIMP's batch run and the script's removal.
    /// </summary>
    [Collection("Console")]
    public class ProgramTests
    {
        /// <summary>
        /// Writes a plain-text PPM image of one colour.
        /// </summary>
        private static String WritePpm(String dir, String name, int width, int height, String rgb)
        {
            String file = Path.Combine(dir, name);
            // Plain-text PPM holds width, height and maximum value 255, then one pixel per line,
            // so a 2 by 2 image gets four lines.
            StringBuilder text = new StringBuilder("P3\n" + width + " " + height + "\n255\n");
            for (int i = 0; i < width * height; i++)
            {
                text.Append(rgb + "\n");
            }
            File.WriteAllText(file, text.ToString());
            return file;
        }

        [Fact]
        public void Main_CombinesImagesIntoLayeredXcf()
        {
            String profile = Directory.CreateTempSubdirectory().FullName;
            String scripts = Directory.CreateDirectory(Path.Combine(profile, "scripts")).FullName;
            String output = Path.Combine(profile, "out.xcf");
            // Points GIMP's personal folder at the temporary profile, whose scripts subfolder
            // receives the script.
            Environment.SetEnvironmentVariable("GIMP2_DIRECTORY", profile);

            int code = Program.Main(new String[] { scripts, output,
                WritePpm(profile, "bg.ppm", 8, 6, "0 0 255"),
                WritePpm(profile, "a.ppm", 2, 2, "255 0 0"), "1", "2", "shown layer", "1",
                WritePpm(profile, "b.ppm", 3, 1, "0 255 0"), "4", "0", "hidden layer", "0" });

            Assert.Equal(0, code);
            // Latin1 maps each byte to one character, so the binary XCF can be searched as text.
            String xcf = Encoding.Latin1.GetString(File.ReadAllBytes(output));
            Assert.StartsWith("gimp xcf", xcf);
            Assert.Contains("shown layer", xcf);
            Assert.Contains("hidden layer", xcf);
            Assert.False(File.Exists(Path.Combine(scripts, "bladescreen.scm")));
        }

        [Fact]
        public void Main_RejectsLayerGroupShortOfFive()
        {
            String scripts = Directory.CreateTempSubdirectory().FullName;

            int code = Program.Main(new String[] { scripts, "out.xcf", "bg.ppm",
                "a.ppm", "1", "2", "caption" });

            // Seven arguments give (7 - 3) % 5 = 4, so Main returns before installing anything.
            Assert.Equal(1, code);
            Assert.Empty(Directory.GetFiles(scripts));
        }
    }
}
