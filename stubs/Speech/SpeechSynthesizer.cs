// Stand-in for Windows speech (System.Speech.Synthesis.SpeechSynthesizer): speaks through Debian's espeak-ng.
using System.Diagnostics;

namespace System.Speech.Synthesis
{
    public sealed class SpeechSynthesizer : IDisposable
    {
        /// <summary>音量 0-100</summary>
        public int Volume { get; set; } = 100;
        /// <summary>语速 -10 到 10, 0 为正常</summary>
        public int Rate { get; set; }

        /// <summary>
        /// 用 espeak-ng 朗读并等待结束。音量 0-100 即振幅 0-100(100 为正常);
        /// 语速每 10 级快或慢 3 倍, 以 175 词/分为正常, 限于 80-450。
        /// </summary>
        public void Speak(string textToSpeak)
        {
            ArgumentNullException.ThrowIfNull(textToSpeak);
            // Out-of-range Volume and Rate are clamped here, whereas the Windows setters throw
            // ArgumentOutOfRangeException.
            int wpm = (int)Math.Clamp(175 * Math.Pow(3, Math.Clamp(Rate, -10, 10) / 10.0), 80, 450);
            var psi = new ProcessStartInfo("espeak-ng") { RedirectStandardInput = true, RedirectStandardError = true, StandardInputEncoding = new System.Text.UTF8Encoding(false) };
            foreach (string a in new[] { "--stdin", "-b", "1", "-a", Math.Clamp(Volume, 0, 100).ToString(), "-s", wpm.ToString() })
                psi.ArgumentList.Add(a);
            using Process p = Process.Start(psi);
            p.StandardInput.Write(textToSpeak);
            p.StandardInput.Close();
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new InvalidOperationException($"espeak-ng exit {p.ExitCode}: {err}");
        }

        /// <summary>
        /// Does nothing in this stub, whereas the Windows class releases its resources here.
        /// </summary>
        public void Dispose() { }
    }
}
