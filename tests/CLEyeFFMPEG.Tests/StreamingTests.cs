/*
 * Integration tests that run a real CameraController for camera 0 against ffmpeg processes on the
 * local machine. The streaming test starts an ffmpeg RTMP listener on a free loopback port and
 * waits until that port is listening. It then streams for two seconds, stops the camera and reads
 * the recorded FLV with ffprobe. The failure test streams with nothing listening, or with ffmpeg
 * removed from PATH, and checks that no unhandled exception reaches the AppDomain.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using CLEyeMulticam;
using Xunit;

namespace CLEyeFFMPEG.Tests {
    public class StreamingTests {
        /// <summary>
        /// Binding port 0 makes the OS pick an unused port, which is read back and released so the
        /// RTMP listener can bind it.
        /// </summary>
        static int FreePort() {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Camera 0 as MainWindow opens it, with the encoder arguments it builds.
        static CameraController OpenCamera(int port) {
            var ffmpegArgs = $"-f rawvideo -pixel_format bgra -video_size 640x480 -framerate 15 -i - "
                           + $"-c:v libx264 -preset ultrafast -tune zerolatency -pix_fmt yuv420p " + $"-f flv \"rtmp://127.0.0.1:{port}/camera0\"";
            return new CameraController(CLEyeMulticamAPI.CLEyeGetCameraUUID(0), CLEyeCameraColorMode.CLEYE_COLOR,
                                        CLEyeCameraResolution.CLEYE_VGA, 15, ffmpegArgs);
        }

        static Process Run(string program, string args) {
            var info = new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true };
            return Process.Start(info);
        }

        // Stop lets the encoder finish; a Stop that hangs fails the test instead of the run.
        static bool StopsWithin10Seconds(CameraController camera) {
            var stop = new Thread(camera.Stop);
            stop.Start();
            return stop.Join(10000);
        }

        [Fact]
        public void StreamsH264ToTheRtmpServerUntilStopped() {
            var port = FreePort();
            var received = Path.Combine(Path.GetTempPath(), $"camera0-{port}.flv");
            var server = Run("ffmpeg", $"-y -loglevel error -listen 1 -i rtmp://127.0.0.1:{port}/camera0 -c copy \"{received}\"");
            // Polls up to 100 times at 100 ms each, about ten seconds, until the port appears
            // among the active TCP listeners; if it never appears the test continues and fails at
            // a later assert.
            for (var tries = 0; tries < 100 && !IPGlobalProperties.GetIPGlobalProperties()
                     .GetActiveTcpListeners().Any(endPoint => endPoint.Port == port); tries++)
                Thread.Sleep(100);

            var camera = OpenCamera(port);
            camera.Start();
            // At 15 fps, two seconds gives the encoder roughly 30 frames.
            Thread.Sleep(2000);
            Assert.True(StopsWithin10Seconds(camera));

            // The listener exits after the RTMP connection closes, so the FLV is finished before
            // ffprobe reads it.
            Assert.True(server.WaitForExit(10000));
            var probe = Run("ffprobe", "-v error -select_streams v:0 -count_frames "
                                     + $"-show_entries stream=codec_name,width,height,nb_read_frames -of csv=p=0 \"{received}\"");
            // With csv=p=0 ffprobe prints one line such as "h264,640,480,30", which splits into
            // codec, width, height and counted frames.
            var fields = probe.StandardOutput.ReadToEnd().Trim().Split(',');
            // The file is deleted before the asserts, so a failed assert leaves no file in the
            // temp directory.
            File.Delete(received);
            Assert.Equal(new[] { "h264", "640", "480" }, fields.Take(3));
            Assert.True(int.Parse(fields[3]) > 0);
        }

        // The encoder exits at once when nothing listens, and does not start when ffmpeg is not on PATH.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EncoderFailuresAreSwallowed(bool ffmpegOnPath) {
            object raised = null;
            // Captures any exception that reaches the AppDomain unhandled, such as one thrown on a
            // capture thread.
            UnhandledExceptionEventHandler onCaptureFault = (_, e) => raised = e.ExceptionObject;
            AppDomain.CurrentDomain.UnhandledException += onCaptureFault;
            var path = Environment.GetEnvironmentVariable("PATH");
            // The temp directory takes the place of PATH, so "ffmpeg" cannot be found; with true,
            // the free port has no listener instead.
            if (!ffmpegOnPath) Environment.SetEnvironmentVariable("PATH", Path.GetTempPath());
            try {
                var camera = OpenCamera(FreePort());
                camera.Start();
                Thread.Sleep(1000);
                Assert.True(StopsWithin10Seconds(camera));
            } finally {
                // Runs in finally, so PATH and the handler are restored even when Start or Stop
                // throws.
                Environment.SetEnvironmentVariable("PATH", path);
                AppDomain.CurrentDomain.UnhandledException -= onCaptureFault;
            }
            Assert.Null(raised);
        }
    }
}
