using System;
using System.Collections.Generic;
using System.Text;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>Thao tác trên Document Word đang mở.</summary>
    internal sealed partial class WordOps
    {
        /// <summary>Hai giá trị cách nhau dưới 3pt coi là trùng.</summary>
        static bool Near(float a, float b) => Math.Abs(a - b) < 3;
        /// <summary>Quy đổi kích thước tính bằng pt sang chuỗi mm hiển thị.</summary>
        static string ToMm(float pt) => (pt * 25.4 / 72).ToString("0.#");

        /// <summary>So sánh một lề thực tế (đơn vị pt, lấy từ Word) với giá trị quy chuẩn (đơn vị mm). Chênh quá 1mm thì ghi nhận là sai.</summary>
        static void CheckMargin(StringBuilder sb, ref int problems, string side, float actualPt, double expectedMm, string where)
        {
            // 72 pt is one inch, or 25.4 mm; for example, 85 pt gives about 30.0 mm.
            double actualMm = actualPt * 25.4 / 72;
            if (Math.Abs(actualMm - expectedMm) > 1.0)
            {
                problems++;
                sb.AppendLine($"✗ Lề {side}{where}: {actualMm:0.#} mm (quy chuẩn {expectedMm:0.#} mm)");
            }
        }

        /// <summary>Tên mọi font dùng trong vùng; khi font hỗn hợp thì xét từng từ, rồi từng ký tự.</summary>
        HashSet<string> CollectFonts(dynamic range)
        {
            // Names that differ only in case count as one font.
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (dynamic para in Paragraphs(range))
            {
                dynamic r = para.Range;
                // Word gives an empty name when the range mixes fonts, so an empty name sends this
                // paragraph to the per-word pass.
                string name = (string)r.Font.Name ?? "";
                if (name.Length > 0) { set.Add(name); continue; }
                // đoạn có nhiều font hỗn hợp → xét từng từ
                int n = (int)r.Words.Count;
                // Word collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int w = 1; w <= n; w++)
                {
                    string wn = (string)r.Words.Item(w).Font.Name ?? "";
                    if (wn.Length > 0) { set.Add(wn); continue; }
                    // từ có nhiều font → lấy từng ký tự
                    dynamic chars = r.Words.Item(w).Characters;
                    int m = (int)chars.Count;
                    for (int k = 1; k <= m; k++)
                    {
                        string fn = (string)chars.Item(k).Font.Name ?? "";
                        set.Add(fn);
                    }
                }
            }
            // Characters with no font name are added as "" above; removing it here leaves only
            // real names.
            set.Remove("");
            return set;
        }

        /// <summary>Chuyển font TCVN3/VNI sang Unicode.</summary>
        public int ConvertTcvn3()
        {
            dynamic doc = Doc;
            return Batch<int>("TCVN3, VNI → Unicode", () => new BatchConvertScope { owner = this, doc = doc }.Run());
        }
    }
}
