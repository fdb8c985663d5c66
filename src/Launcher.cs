/*
 * Unpacks the zip payload embedded in the executable into a fresh temp folder, checks it against
 * its SHA256SUMS manifest, and then either moves it into the per-version folder or, if that folder
 * already exists, checks the existing folder and requires it to match the new extraction. Only
 * after that does it run windows\Install.ps1 from the installed folder through Windows PowerShell
 * and return the script's exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

internal class Launcher {
    private static int Main(string[] args) {
        Console.OutputEncoding = Encoding.UTF8;
        Console.WriteLine("Codex 环境安装助手 v1.1.1");
        try {
            // A flag counts only when it is the sole argument, so any other non-empty argument
            // list falls through to the exception below.
            bool verify = args.Length == 1 && args[0] == "--verify-only";
            bool preview = args.Length == 1 && args[0] == "--preview";
            bool uiPreview = args.Length == 1 && args[0] == "--ui-preview";
            if (args.Length != 0 && !verify && !preview && !uiPreview) throw new Exception("不支持的参数。可用：--verify-only / --preview / --ui-preview");
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CodexSetup", "packages", "1.1.1");
            string temp = Path.Combine(Path.GetTempPath(), "CodexSetup-" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(temp);
            try {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read)) {
                    foreach (ZipArchiveEntry entry in archive.Entries) {
                        string output = Path.GetFullPath(Path.Combine(temp, entry.FullName));
                        // Entries that resolve outside the temp folder are rejected. The trailing
                        // separator stops a sibling such as "...abcd" from passing as being inside
                        // "...abc".
                        if (!output.StartsWith(temp + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new Exception("安装资源路径异常。");
                        Directory.CreateDirectory(Path.GetDirectoryName(output));
                        // Directory entries have an empty Name and only need the folder created
                        // above. No existing file is overwritten.
                        if (entry.Name.Length > 0) entry.ExtractToFile(output, false);
                    }
                }
                Check(temp);
                if (verify) { Console.WriteLine("PASS: 内置工作包完整性验证通过；未执行安装。"); return 0; }
                Directory.CreateDirectory(Path.GetDirectoryName(dir));
                // After the move, temp is nulled so the finally block does not delete the
                // installed folder. Otherwise the fresh extraction is only used for comparison and
                // is removed.
                if (!Directory.Exists(dir)) { Directory.Move(temp, dir); temp = null; }
                else { Check(dir); Compare(temp, dir); }
            } finally { if (temp != null && Directory.Exists(temp)) Directory.Delete(temp, true); }
            string powershell = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "WindowsPowerShell", "v1.0", "powershell.exe");
            var start = new ProcessStartInfo(powershell, "-NoLogo -NoProfile -STA -ExecutionPolicy Bypass -File \"" + Path.Combine(dir, "windows", "Install.ps1") + "\"" + (preview ? " -Preview" : (uiPreview ? " -UiPreview" : ""))) { UseShellExecute = false };
            using (Process process = Process.Start(start)) { process.WaitForExit(); return process.ExitCode; }
        } catch (Exception ex) { Console.WriteLine("安装未完成：" + ex.Message); if (args.Length == 0) { Console.WriteLine("按回车退出。"); Console.ReadLine(); } return 1; }
    }
    private static string Hash(string file) { using (SHA256 sha = SHA256.Create()) using (FileStream stream = File.OpenRead(file)) return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant(); }
    /// <summary>
    /// Each manifest line needs exactly 64 hash characters followed by two spaces, and a blank line
    /// gives -1 and throws. Listed paths must stay inside dir and match their hash.
    /// </summary>
    private static void Check(string dir) { foreach (string line in File.ReadAllLines(Path.Combine(dir, "SHA256SUMS"))) { int split = line.IndexOf("  "); if (split != 64) throw new Exception("校验清单格式异常。"); string file = Path.GetFullPath(Path.Combine(dir, line.Substring(split + 2).Replace('/', Path.DirectorySeparatorChar))); if (!file.StartsWith(dir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) || Hash(file) != line.Substring(0, split)) throw new Exception("资源校验失败，请重新取得原始安装包。"); } }
    /// <summary>
    /// Files found only in target are ignored. Substring drops the source prefix plus its separator
    /// to get the relative path.
    /// </summary>
    private static void Compare(string source, string target) { foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories)) { string other = Path.Combine(target, file.Substring(source.Length + 1)); if (!File.Exists(other) || Hash(file) != Hash(other)) throw new Exception("此版本的已解包资源与安装包不一致；请保留原目录并联系维护者。"); } }
}
