using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ModTool.Tests
{
    /// <summary>
    /// The ModTool folder in a temporary directory, laid out as the README's setup lines lay it:
    /// bin/ with the built programs, res/, source_xml/ and the game's mods from stubs/, the
    /// EditorFiles skeleton, Temp/, new_mods/ (the two stand-in mods) and modgraphics/.
    /// </summary>
    public sealed class Layout : IDisposable
    {
        public static readonly string Repo = FindRepo();
        public readonly string Root = Path.Combine(Path.GetTempPath(), "modtool-" + Guid.NewGuid().ToString("N"));

        public Layout()
        {
            foreach (string folder in new[] { "_tAll", "_lEffects", @"_lGlobalBuildMenu/org", "_pProductsMODs", "_tFarmsMODs", "_tFactoriesMODs", "_iItemsMODs", "_sShipsMODs", "_tPublicMODs", "_lSkinsMODs", "_lProdChainMODs", "_lMenuMODs", "_lEffectsMODs", "_tFarmfieldsMODs" })
            {
                Directory.CreateDirectory(Path.Combine(Root, "EditorFiles", folder));
            }
            foreach (string folder in new[] { "Temp", "modgraphics" })
            {
                Directory.CreateDirectory(Path.Combine(Root, folder));
            }
            CopyTree(Path.Combine(Repo, "bin"), Path.Combine(Root, "bin"));
            CopyTree(Path.Combine(Repo, "res"), Path.Combine(Root, "res"));
            CopyTree(Path.Combine(Repo, "stubs", "source_xml"), Path.Combine(Root, "source_xml"));
            CopyTree(Path.Combine(Repo, "stubs", "mods"), Path.Combine(Root, "game", "mods"));
            foreach (string mod in Directory.GetDirectories(Path.Combine(Repo, "stubs", "mods"), "*Stub*"))
            {
                CopyTree(mod, Path.Combine(Root, "new_mods", Path.GetFileName(mod)));
            }
        }

        public string Bin => Path.Combine(Root, "bin");

        /// <summary>A path below the layout's root, given with '/'.</summary>
        public string At(string relative) => Path.Combine(Root, relative);

        public string Read(string relative) => File.ReadAllText(At(relative));

        /// <summary>How often a text stands in a file of the layout.</summary>
        public int Count(string relative, string text) => Read(relative).Split(new[] { text }, StringSplitOptions.None).Length - 1;

        /// <summary>The one file in a folder of the layout whose name starts with "GUID [".</summary>
        public string Asset(string folder, string guid) => File.ReadAllText(Directory.GetFiles(At(folder), guid + " [*.xml").Single());

        /// <summary>Starts a program with mono in bin/, as the README does.</summary>
        public Process Start(string program, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", program + ".exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = Bin,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        /// <summary>Runs a program to its end and returns its console output and exit code.</summary>
        public (int Code, string Output) Run(string program, params string[] args)
        {
            using (Process process = Start(program, args))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException(program + " did not end");
                }
                return (process.ExitCode, output.Result + error.Result);
            }
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        public static void CopyTree(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyTree(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }

        private static string FindRepo()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "ModTool.sln")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            }
            return folder;
        }
    }
}
