using System.Diagnostics;
using System.IO;

namespace CLEyeFFMPEG {
    public class FFmpegStreamer {
        private Process _ffmpeg;
        private Stream _stdin;
        private string _args;

        public FFmpegStreamer(string args) {
            _args = args;
        }

        /// <summary>
        /// Every failure is swallowed; if the process does not start, _stdin stays null and frames
        /// are dropped.
        /// </summary>
        public void Start() {
            try {
                _ffmpeg = new Process();
                _ffmpeg.StartInfo.FileName = "ffmpeg";
                _ffmpeg.StartInfo.Arguments = _args;
                _ffmpeg.StartInfo.UseShellExecute = false;
                _ffmpeg.StartInfo.RedirectStandardInput = true;
                _ffmpeg.StartInfo.CreateNoWindow = true;
                if (_ffmpeg.Start())
                    _stdin = _ffmpeg.StandardInput.BaseStream;
            } catch { }
        }

        /// <summary>
        /// Writes block while the encoder's input pipe is full, which throttles the capture loop.
        /// Returns false once a write fails, as when the encoder has exited.
        /// </summary>
        public bool WriteFrame(byte[] frame) {
            try {
                if (_stdin != null) {
                    _stdin.Write(frame, 0, frame.Length);
                    _stdin.Flush();
                }
                return true;
            } catch { return false; }
        }

        /// <summary>
        /// Closing stdin signals end of input so the encoder can finish; waiting then blocks until
        /// it exits.
        /// </summary>
        public void Stop() {
            try {
                if (_stdin != null) _stdin.Close();
                if (_ffmpeg != null && !_ffmpeg.HasExited) _ffmpeg.WaitForExit();
            } catch { }
        }
    }
}
