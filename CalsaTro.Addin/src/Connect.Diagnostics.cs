/*
 * Diagnostic entry points on the add-in's connect class: SnapDialogs builds each dialog with
 * sample text and saves a PNG of it, ActivateRibbonTab switches the ribbon tab, SelfTestUpdate
 * runs the whole update path against a given server, and LoadedVersion reports the running and
 * on-disk versions. Failures come back as returned text starting with "LỖI: ", except in
 * ActivateRibbonTab, which swallows them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;

namespace CalsaTro.Addin
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        // Gỡ lỗi giao diện: mỗi lần gọi vẽ LẠI từng hộp thoại rồi chụp PNG vào $folder.
        public string SnapDialogs(string folder)
        {
            // Collects output from SelfTestDialogs; it stays empty when all snapshots succeed.
            var sb = new System.Text.StringBuilder();
            void Snap(System.Windows.Forms.Form f, string name)
            {
                SnapForm(f, Path.Combine(folder, name));
            }
            // The first exception stops the remaining snapshots and is appended to the returned
            // text.
            try
            {
                var settings = Core.Settings.CreateDefault();
                // Reaches a non-public constructor, the first one reflection returns, with a
                // message and two flags; the next line differs only in its last flag.
                Snap((System.Windows.Forms.Form)typeof(MessageForm).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)[0].Invoke(new object[] { "Đã chèn tiêu đề cơ quan và khối chữ ký theo Nghị định 30/2020/NĐ-CP. Bấm Hoàn tác để quay lại.", false, false }), "hop_thong_bao.png");
                Snap((System.Windows.Forms.Form)typeof(MessageForm).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)[0].Invoke(new object[] { "Xóa tất cả nhận xét trong văn bản, kể cả nhận xét của người dùng?", false, true }), "hop_xac_nhan.png");
                Snap(new UpdateReadyForm(Core.UpdateManifest.Parse("1.4.0\n- Sửa lỗi add-in bị bỏ tick sau khi cài\n- Giao diện hộp thoại mới")), "hop_cap_nhat.png");
                Snap(new AboutForm(true, null, null), "hop_gioi_thieu.png");
                SelfTestDialogs(folder, sb, settings);
            }
            catch (Exception e) { sb.AppendLine("LỖI: " + e); }
            return sb.ToString();
        }

        public void ActivateRibbonTab(string tab = null)
        {
            try
            {
                // Calls are late-bound through reflection, so a missing method or null ribbon
                // simply does nothing.
                if (tab == "TabHome") ribbon?.GetType().InvokeMember("ActivateTabMso", BindingFlags.InvokeMethod, null, ribbon, new object[] { "TabHome" });
                else ribbon?.GetType().InvokeMember("ActivateTab", BindingFlags.InvokeMethod, null, ribbon, new object[] { "tabKS" });
            }
            catch { }
        }

        public string SelfTestUpdate(string baseUrl)
        {
            try
            {
                // Sets the shared update address, so later AutoUpdate calls also use this server.
                AutoUpdate.BaseUrl = baseUrl;
                var m = AutoUpdate.FetchManifestAsync(System.Threading.CancellationToken.None).GetAwaiter().GetResult();
                if (!m.IsNewerThan(AutoUpdate.Current)) return "Không có bản mới (" + m.VersionText + " <= " + AutoUpdate.Current + ")";
                var steps = new System.Collections.Generic.List<string>();
                var folder = AutoUpdate.DownloadAsync(m, new SyncProgress(s => steps.Add(s)),
                                                     System.Threading.CancellationToken.None).GetAwaiter().GetResult();
                var timer = System.Diagnostics.Stopwatch.StartNew();
                // Installing on the thread pool keeps its awaits from needing the calling thread,
                // which GetResult blocks.
                System.Threading.Tasks.Task.Run(() => AutoUpdate.InstallNowAsync(m, folder, new SyncProgress(s => steps.Add(s))))
                                           .GetAwaiter().GetResult();
                var installed = Path.GetDirectoryName(typeof(Connect).Assembly.Location);
                // Reports the step mentioning "100%", else the first step; with no steps, nothing
                // is printed.
                return "Bản mới " + m.VersionText + " (Word đang chạy " + AutoUpdate.Current + "), tải: "
                       + (steps.FirstOrDefault(s => s.Contains("100%")) ?? steps.FirstOrDefault())
                       + "; cài xong sau " + timer.Elapsed.TotalSeconds.ToString("0.0") + " giây khi Word vẫn mở; tệp trên đĩa "
                       + AutoUpdate.InstalledOnDisk + "; tệp .old: "
                       + string.Join(", ", Directory.GetFiles(installed, "*.old").Select(Path.GetFileName))
                       + "; Word vẫn trả lời: " + ((int)app.Documents.Count >= 0).ToString();
            }
            catch (Exception e) { return "LỖI: " + e.Message; }
        }

        public string LoadedVersion()
        {
            // For example, running 1.3.2 with 1.4.0 installed yields "1.3.2 (trên đĩa 1.4.0)".
            return AutoUpdate.Current.ToString(3) + " (trên đĩa " + AutoUpdate.InstalledOnDisk.ToString(3) + ")";
        }
    }
}
