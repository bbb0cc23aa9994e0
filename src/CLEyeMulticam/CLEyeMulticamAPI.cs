/*
 * Declares the native camera library's entry points and the integer codes it takes. A caller
 * counts the cameras, gets a UUID for each index, creates a camera handle from it, reads its frame
 * size, may set parameters and starts it. It then repeatedly fills a buffer it owns with frames;
 * stopping and destroying the handle end its use. Every import uses the cdecl calling convention.
 */
using System;
using System.Runtime.InteropServices;

namespace CLEyeMulticam
{
    public enum CLEyeCameraColorMode : int
    {
        CLEYE_GRAYSCALE = 0,
        CLEYE_COLOR = 1,
    }

    /// <summary>
    /// These are sent as plain ints, so each member must keep the number the native side expects.
    /// </summary>
    public enum CLEyeCameraParameter : int
    {
        CLEYE_AUTO_GAIN = 0,
        CLEYE_GAIN = 1,
        CLEYE_AUTO_EXPOSURE = 2,
        CLEYE_EXPOSURE = 3,
        CLEYE_AUTO_WHITEBALANCE = 4,
        CLEYE_WHITEBALANCE_RED = 5,
        CLEYE_WHITEBALANCE_GREEN = 6,
        CLEYE_WHITEBALANCE_BLUE = 7,
        CLEYE_HFLIP = 8,
        CLEYE_VFLIP = 9,
        CLEYE_HKEYSTONE = 10,
        CLEYE_VKEYSTONE = 11,
        CLEYE_XOFFSET = 12,
        CLEYE_YOFFSET = 13,
        CLEYE_ROTATION = 14,
        CLEYE_ZOOM = 15,
        CLEYE_LENSCORRECTION1 = 16,
        CLEYE_LENSCORRECTION2 = 17,
        CLEYE_LENSCORRECTION3 = 18,
        CLEYE_LENSBRIGHTNESS = 19,
    }

    public enum CLEyeCameraResolution : int
    {
        CLEYE_QVGA = 0,
        CLEYE_VGA = 1,
    }

    public static class CLEyeMulticamAPI
    {
        [DllImport("CLEyeMulticam.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CLEyeGetCameraCount();

        /// <summary>
        /// The index runs from 0 up to one below CLEyeGetCameraCount.
        /// </summary>
        [DllImport("CLEyeMulticam.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Guid CLEyeGetCameraUUID(int camIndex);

        /// <summary>
        /// frameRate is a float; CameraController's int is widened implicitly, so 15 arrives as
        /// 15.0.
        /// </summary>
        [DllImport("CLEyeMulticam.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CLEyeCreateCamera(
            Guid camUUID,
            CLEyeCameraColorMode mode,
            CLEyeCameraResolution res,
            float frameRate);

        [DllImport("CLEyeMulticam.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CLEyeDestroyCamera(IntPtr camera);

        [DllImport("CLEyeMulticam.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CLEyeCameraStart(IntPtr camera);

        [DllImport("CLEyeMulticam.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CLEyeCameraStop(IntPtr camera);

        [DllImport("CLEyeMulticam.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CLEyeSetCameraParameter(
            IntPtr camera,
            CLEyeCameraParameter param,
            int value);

        [DllImport("CLEyeMulticam.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CLEyeGetCameraParameter(
            IntPtr camera,
            CLEyeCameraParameter param);

        /// <summary>
        /// Width and height come back through the ref arguments, and callers size their frame
        /// buffer from them.
        /// </summary>
        [DllImport("CLEyeMulticam.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CLEyeCameraGetFrameDimensions(
            IntPtr camera,
            ref int width,
            ref int height);

        /// <summary>
        /// pData must point to a caller-owned block big enough for one frame; CameraController
        /// copies out of it only when this returns true.
        /// </summary>
        [DllImport("CLEyeMulticam.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CLEyeCameraGetFrame(
            IntPtr camera,
            IntPtr pData,
            int waitTimeout);
    }
}
