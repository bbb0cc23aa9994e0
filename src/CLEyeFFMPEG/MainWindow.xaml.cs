/*
 * Starts one capture-and-stream controller per connected camera when the window loads, and stops
 * them all when it closes. Each camera streams to the host named in stream_ip.txt.
 */
using System.IO;
using System.Windows;
using System.Collections.Generic;
using CLEyeMulticam;

namespace CLEyeFFMPEG {
    public partial class MainWindow : Window {
        List<CameraController> _controllers = new List<CameraController>();
        /// <summary>
        /// Read once as the window is built; surrounding whitespace and any quote marks are
        /// stripped before the value goes into the URL.
        /// </summary>
        string ip = File.ReadAllText("stream_ip.txt").Trim().Replace("\"", "");

        public MainWindow() {
            InitializeComponent();
            Loaded += (_, __) => InitCameras();
            Closing += (_, __) => StopAll();

            var count = CLEyeMulticamAPI.CLEyeGetCameraCount();
            for (int i = 0; i < count; i++) {
                info_label.Content += $"PS3EyeCamera #{i} UUID: {CLEyeMulticamAPI.CLEyeGetCameraUUID(i)}\n";
            }
        }

        private void InitCameras() {
            var count = CLEyeMulticamAPI.CLEyeGetCameraCount();
            for (int i = 0; i < count; i++) {
                var uuid = CLEyeMulticamAPI.CLEyeGetCameraUUID(i);
                // The input side must match what CameraController writes: raw BGRA at 640x480 and
                // 15 fps, matching its 4-byte frames and the 15 passed below. Camera index 1
                // publishes to camera1.
                var ffmpegArgs = "-f rawvideo -pixel_format bgra -video_size 640x480 -framerate 15 -i - "
                               + $"-c:v libx264 -preset ultrafast -tune zerolatency -pix_fmt yuv420p -f flv \"rtmp://{ip}/camera{i}\"";
                var cam = new CameraController(uuid, CLEyeCameraColorMode.CLEYE_COLOR,
                                               CLEyeCameraResolution.CLEYE_VGA, 15, ffmpegArgs);
                cam.Start();
                _controllers.Add(cam);
            }
        }

        private void StopAll() {
            foreach (var ctrl in _controllers)
                ctrl.Stop();
        }
    }
}
