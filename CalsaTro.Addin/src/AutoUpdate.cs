using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CalsaTro.Core;
using Microsoft.Win32;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Checks, downloads and installs new versions of the add-in. The server holds ver.txt and the
    /// package CalsaTro-&lt;version&gt;.zip (the add-in's files) side by side under BaseUrl.
    /// </summary>
    internal static class AutoUpdate
    {
        static readonly HttpClient http = new HttpClient();

        /// <summary>The update address: HKCU\Software\CalsaTro\UpdateUrl when set, else the product's own.</summary>
        public static string BaseUrl { get; set; } = ReadBaseUrl();

        /// <summary>Version of the running add-in, in three parts.</summary>
        public static Version Current
        {
            get { return ThreeParts(typeof(AutoUpdate).Assembly.GetName().Version); }
        }

        /// <summary>Version of CalsaTro.Addin.dll in the add-in's folder, read without loading it.</summary>
        public static Version InstalledOnDisk
        {
            get
            {
                // Read from a copy: Mono answers GetAssemblyName for the path of a loaded assembly
                // from the loaded image, so a file installed over it would still show the old version.
                string copy = Path.GetTempFileName();
                try
                {
                    File.Copy(Path.Combine(AddinFolder, "CalsaTro.Addin.dll"), copy, true);
                    return ThreeParts(AssemblyName.GetAssemblyName(copy).Version);
                }
                catch { return Current; }
                finally { try { File.Delete(copy); } catch { } }
            }
        }

        public static string LogPath
        {
            get { return Health.LogPath; }
        }

        public static void Log(string line)
        {
            Health.Log(line);
        }

        static string AddinFolder
        {
            get { return Path.GetDirectoryName(typeof(AutoUpdate).Assembly.Location); }
        }

        static string UpdatesFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalsaTro", "Updates"); }
        }

        static string ReadBaseUrl()
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\CalsaTro"))
                {
                    string url = rk?.GetValue("UpdateUrl") as string;
                    if (!string.IsNullOrEmpty(url)) return url;
                }
            }
            catch { }
            return "https://phanmem.example/calsatro/";
        }

        static Version ThreeParts(Version v)
        {
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0));
        }

        /// <summary>GET BaseUrl + "ver.txt" and parse it.</summary>
        public static async Task<UpdateManifest> FetchManifestAsync(CancellationToken ct)
        {
            string text;
            try
            {
                using (HttpResponseMessage r = await http.GetAsync(BaseUrl + "ver.txt", ct).ConfigureAwait(false))
                {
                    r.EnsureSuccessStatusCode();
                    text = await r.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (HttpRequestException e)
            {
                throw new UpdateException("Không kết nối được máy chủ cập nhật: " + (e.InnerException ?? e).Message, e);
            }
            try { return UpdateManifest.Parse(text); }
            catch (FormatException e) { throw new UpdateException("Tệp ver.txt trên máy chủ cập nhật không hợp lệ.", e); }
        }

        /// <summary>
        /// Download CalsaTro-&lt;version&gt;.zip and unpack it into Updates\&lt;version&gt; in the
        /// add-in's data folder; returns that folder. A folder unpacked earlier is used again.
        /// </summary>
        public static async Task<string> DownloadAsync(UpdateManifest m, IProgress<string> progress, CancellationToken ct)
        {
            string dir = Path.Combine(UpdatesFolder, m.VersionText);
            // The folder only gets its final name once the package is fully unpacked.
            if (Directory.Exists(dir))
            {
                progress?.Report("Bản " + m.VersionText + " đã được tải trước đó: 100%");
                return dir;
            }
            string name = "CalsaTro-" + m.VersionText + ".zip";
            string zip = Path.Combine(UpdatesFolder, name);
            Directory.CreateDirectory(UpdatesFolder);
            try
            {
                using (HttpResponseMessage r = await http.GetAsync(BaseUrl + name, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false))
                {
                    r.EnsureSuccessStatusCode();
                    long? total = r.Content.Headers.ContentLength;
                    using (Stream src = await r.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (FileStream dst = File.Create(zip))
                    {
                        byte[] buf = new byte[81920];
                        long done = 0;
                        int last = -1, n;
                        while ((n = await src.ReadAsync(buf, 0, buf.Length, ct).ConfigureAwait(false)) > 0)
                        {
                            await dst.WriteAsync(buf, 0, n, ct).ConfigureAwait(false);
                            done += n;
                            int pct = total > 0 ? (int)(done * 100 / total.Value) : 0;
                            if (pct != last)
                            {
                                last = pct;
                                progress?.Report("Đang tải bản " + m.VersionText + ": " + pct + "%");
                            }
                        }
                        if (last != 100) progress?.Report("Đang tải bản " + m.VersionText + ": 100%");
                    }
                }
                string part = dir + ".part";
                if (Directory.Exists(part)) Directory.Delete(part, true);
                ZipFile.ExtractToDirectory(zip, part);
                Directory.Move(part, dir);
                File.Delete(zip);
            }
            catch (HttpRequestException e)
            {
                throw new UpdateException("Không tải được gói cập nhật " + name + ": " + (e.InnerException ?? e).Message, e);
            }
            catch (InvalidDataException e)
            {
                throw new UpdateException("Gói cập nhật " + name + " bị hỏng: " + e.Message, e);
            }
            catch (IOException e)
            {
                throw new UpdateException("Không lưu được gói cập nhật " + name + ": " + e.Message, e);
            }
            Log("Đã tải bản " + m.VersionText + " vào " + dir);
            return dir;
        }

        /// <summary>
        /// Install the unpacked files while the add-in is loaded: each installed file is renamed
        /// to *.old (a loaded DLL can be renamed but not overwritten) and the new one copied in.
        /// OnStartupComplete deletes the *.old files at the next start. On failure the files
        /// already replaced are put back.
        /// </summary>
        public static Task InstallNowAsync(UpdateManifest m, string folder, IProgress<string> progress)
        {
            return Task.Run(() =>
            {
                string target = AddinFolder;
                string[] files = Directory.GetFiles(folder);
                var done = new List<string>();
                try
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        string name = Path.GetFileName(files[i]);
                        progress?.Report("Đang cài " + name + " (" + (i + 1) + "/" + files.Length + ")");
                        string dest = Path.Combine(target, name);
                        if (File.Exists(dest))
                        {
                            if (File.Exists(dest + ".old")) File.Delete(dest + ".old");
                            File.Move(dest, dest + ".old");
                        }
                        done.Add(dest);
                        File.Copy(files[i], dest);
                    }
                }
                catch (Exception e)
                {
                    foreach (string dest in done)
                    {
                        try
                        {
                            if (File.Exists(dest)) File.Delete(dest);
                            if (File.Exists(dest + ".old")) File.Move(dest + ".old", dest);
                        }
                        catch { }
                    }
                    throw new UpdateException("Không cài được bản " + m.VersionText + " vào " + target + ": " + e.Message, e);
                }
                progress?.Report("Đã cài xong bản " + m.VersionText);
                Log("Đã cài bản " + m.VersionText + " vào " + target + " (" + files.Length + " tệp).");
            });
        }
    }
}
