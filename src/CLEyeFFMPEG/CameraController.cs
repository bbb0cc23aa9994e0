/*
 * Captures frames from one camera on a background thread and pipes each one, byte for byte, to an
 * encoder process. The constructor opens the camera and sizes both frame buffers. Stop ends the
 * loop first, then releases the camera and the encoder, and frees the native buffer last, once the
 * thread no longer writes to it.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using CLEyeMulticam;

namespace CLEyeFFMPEG {
    public class CameraController {
        private IntPtr _camera;
        private IntPtr _framePtr;
        private Thread _captureThread;
        /// <summary>
        /// Set from the caller's thread and read by the capture thread.
        /// </summary>
        private volatile bool _running;
        private int _width, _height, _frameSize;
        private byte[] _buffer;
        private FFmpegStreamer _streamer;

        public CameraController(Guid cameraId, CLEyeCameraColorMode colorMode,
                                CLEyeCameraResolution resolution, int framerate, string ffmpegArgs)
        {
            _camera = CLEyeMulticamAPI.CLEyeCreateCamera(cameraId, colorMode, resolution, framerate);
            CLEyeMulticamAPI.CLEyeCameraGetFrameDimensions(_camera, ref _width, ref _height);
            // Four bytes per pixel in every colour mode, so a 640x480 frame gives 1,228,800 bytes.
            _frameSize = _width * _height * 4;
            _buffer = new byte[_frameSize];
            _framePtr = Marshal.AllocHGlobal(_frameSize);

            _streamer = new FFmpegStreamer(ffmpegArgs);
            CLEyeMulticamAPI.CLEyeSetCameraParameter(_camera, CLEyeCameraParameter.CLEYE_AUTO_EXPOSURE, 1);
        }

        public void Start()
        {
            _running = true;
            CLEyeMulticamAPI.CLEyeCameraStart(_camera);
            _streamer.Start();

            _captureThread = new Thread(CaptureLoop);
            _captureThread.Start();
        }

        private void CaptureLoop()
        {
            while (_running)
            {
                // The 500 timeout lets the loop recheck _running when no frame comes, so an idle
                // camera cannot hold up Stop's Join.
                if (CLEyeMulticamAPI.CLEyeCameraGetFrame(_camera, _framePtr, 500))
                {
                    Marshal.Copy(_framePtr, _buffer, 0, _frameSize);
                    // Nothing more can be streamed once the encoder stops taking frames.
                    if (!_streamer.WriteFrame(_buffer))
                        break;
                }
            }
        }

        public void Stop()
        {
            _running = false;
            _captureThread.Join();
            CLEyeMulticamAPI.CLEyeCameraStop(_camera);
            CLEyeMulticamAPI.CLEyeDestroyCamera(_camera);
            _streamer.Stop();
            Marshal.FreeHGlobal(_framePtr);
        }
    }
}
