using System;
using System.Diagnostics;

namespace bLADE_Screen
{
    /// <summary>
    /// Installs the script, runs GIMP in batch mode to combine the images into one layered
    /// file, and removes the script again.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Arguments: scripts folder, output file, background image, then groups of five (image,
        /// x, y, caption, visible). Returns GIMP's exit code, or 1 when the arguments are wrong.
        /// </summary>
        public static int Main(String[] args)
        {
            // the script reads the layers in whole groups of five
            if (args.Length < 3 || (args.Length - 3) % 5 != 0)
            {
                Console.WriteLine("usage: <scripts folder> <output.xcf> <background image>"
                                + " [<image> <x> <y> <caption> <visible 0|1>]...");
                return 1;
            }

            // describe the layers as one scheme list
            String layers = "";
            for (int i = 3; i < args.Length; i += 5)
            {
                layers += " \"" + args[i] + "\" " + args[i + 1] + " " + args[i + 2]
                        + " \"" + args[i + 3] + "\" " + args[i + 4];
            }
            String batch = "(" + GimpScript.SCRIPTNAME + " \"" + args[1] + "\" \"" + args[2]
                         + "\" " + (args.Length - 3) / 5 + " '(" + layers.TrimStart() + "))";

            GimpScript.InstallScript(args[0]);

            // run gimp without its interface, calling the script and then quitting
            Process gimp = Process.Start("gimp", GimpScript.RUN_GIMP_WITHOUT_GUI
                    + GimpScript.RUN_GIMP_WITHOUT_TOOLS
                    + GimpScript.RUN_GIMP_BATCH_FILE + "\"" + batch.Replace("\"", "\\\"") + "\" "
                    + GimpScript.RUN_GIMP_BATCH_FILE + "\"" + GimpScript.QUIT_GIMP_BATCH_SCRIPT + "\"");
            gimp.WaitForExit();

            GimpScript.UninstallScript(args[0]);
            return gimp.ExitCode;
        }
    }
}
