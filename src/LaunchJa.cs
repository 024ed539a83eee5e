/*
 * Launches the game executable that sits next to this launcher under a Japanese code page, without
 * changing the system locale. Main first checks for randro.exe. If the active ANSI code page is
 * already 932, it starts the game directly. Otherwise it copies the LRProc.exe helper files into
 * an ASCII cache folder, adds a directory junction there that points at the install folder, and
 * has LRProc.exe start the game through that junction. Each failure shows a message box and
 * returns 1, while a started launch returns 0 without waiting for the game.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal static class LaunchJa {
    /// <summary>
    /// Passed as the first argument to LRProc.exe, ahead of the quoted game path.
    /// </summary>
    private const string Profile = "688d4946-eed5-4983-9915-a0022f0f759c";
    [DllImport("kernel32.dll")] private static extern int GetACP();

    private static int Main() {
        string root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        string emulator = Path.Combine(root, "转区");
        string randro = Path.Combine(root, "randro.exe");
        if (!File.Exists(randro)) {
            MessageBox.Show("不要去系统设置里把电脑改成日文区域。\r\n\r\n请把「启动游戏.exe」、转区文件夹、patch.xp3 和 zhvideo 文件夹复制到 randro.exe 旁边，然后只双击「启动游戏.exe」。", "书包症候群", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return 1;
        }

        try {
            // Code page 932 is Shift-JIS, so the game needs no emulation and runs straight from
            // the install folder.
            if (GetACP() == 932) {
                StartGame(randro, root);
                return 0;
            }

            string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // A user name with non-ASCII characters puts local app data, and the junction in it,
            // off ASCII; the shared app data folder is ASCII then.
            if (data.Any(c => c > 0x7F)) data = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string cache = Path.Combine(data, "RSLocale");
            Directory.CreateDirectory(cache);
            string[] files = { "LRProc.exe", "LRHookx32.dll", "LRSubMenus.dll", "LRConfig.xml" };
            foreach (string file in files) {
                string source = Path.Combine(emulator, file);
                if (!File.Exists(source)) {
                    MessageBox.Show("转区文件夹里缺少 " + file + "。不要改系统区域，把完整的转区文件夹放回游戏目录即可。", "书包症候群", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return 1;
                }
                // Overwrites existing copies, so each launch refreshes the cache from the emulator
                // folder.
                File.Copy(source, Path.Combine(cache, file), true);
            }
            string game = Path.Combine(cache, "game");
            // The game is started through this junction so its path under app data is ASCII,
            // even when the install folder has non-ASCII characters.
            ReplaceJunction(game, root);
            string exe = Path.Combine(game, "randro.exe");
            var si = new ProcessStartInfo();
            si.FileName = Path.Combine(cache, "LRProc.exe");
            // The result is the profile id, a space, then the quoted path ending in
            // RSLocale\game\randro.exe.
            si.Arguments = Profile + " \"" + exe + "\"";
            si.WorkingDirectory = cache;
            si.UseShellExecute = false;
            Process p = Process.Start(si);
            if (p == null) throw new InvalidOperationException("转区程序没有启动。");
            return 0;
        } catch (Exception ex) {
            MessageBox.Show("没有改动你的系统区域。启动失败：\r\n" + ex.Message, "书包症候群", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }

    private static void StartGame(string game, string folder) {
        var si = new ProcessStartInfo();
        si.FileName = game;
        si.WorkingDirectory = folder;
        si.UseShellExecute = false;
        Process.Start(si);
    }

    private static void ReplaceJunction(string link, string target) {
        if (Directory.Exists(link)) {
            // A junction is a reparse point, so a real folder at this path is refused and its
            // contents are left alone.
            if ((File.GetAttributes(link) & FileAttributes.ReparsePoint) == 0) throw new IOException("英文启动路径被一个普通文件夹占用：" + link);
            // A non-recursive delete of a junction removes only the link, not the install folder
            // it pointed at.
            Directory.Delete(link);
        }
        var si = new ProcessStartInfo();
        si.FileName = "cmd.exe";
        si.Arguments = "/c mklink /J \"" + link + "\" \"" + target + "\"";
        si.UseShellExecute = false;
        si.CreateNoWindow = true;
        Process p = Process.Start(si);
        // Waiting lets the exit code and the new folder be checked before Main builds the game
        // path through the link.
        p.WaitForExit();
        if (p.ExitCode != 0 || !Directory.Exists(link)) throw new IOException("无法为游戏目录建立英文路径。游戏可以放在中文文件夹里，但这一步失败了。");
    }
}
