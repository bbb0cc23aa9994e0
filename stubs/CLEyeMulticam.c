/*
 * Stand-in for the CL-Eye driver's native CLEyeMulticam.dll and its PS3 Eye cameras, for machines
 * that have neither. Built with gcc into libCLEyeMulticam.so, which Mono loads for
 * DllImport("CLEyeMulticam.dll"). The number of cameras comes from CLEYE_CAMERA_COUNT (1 when
 * unset); each camera yields frames computed from the frame's number, paced at its frame rate.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;

typedef struct {
    int width, height, bytes_per_pixel, started;
    float frame_rate;
    double start_ms;
    long frame_number;
    int parameters[20];
} Camera;

static double now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000.0 + ts.tv_nsec / 1e6;
}

int CLEyeGetCameraCount(void)
{
    const char *count = getenv("CLEYE_CAMERA_COUNT");
    return count ? atoi(count) : 1;
}

GUID CLEyeGetCameraUUID(int camIndex)
{
    GUID uuid = { 0x5053e000u, 0x3345, 0x7965, { 0, 0, 0, 0, 0, 0, 0, (uint8_t)camIndex } };
    return uuid;
}

void *CLEyeCreateCamera(GUID camUUID, int mode, int res, float frameRate)
{
    for (int i = 0; i < CLEyeGetCameraCount(); i++) {
        GUID known = CLEyeGetCameraUUID(i);
        if (memcmp(&known, &camUUID, sizeof known) == 0) {
            Camera *camera = calloc(1, sizeof *camera);
            camera->width = res == 1 ? 640 : 320;
            camera->height = res == 1 ? 480 : 240;
            camera->bytes_per_pixel = mode == 1 ? 4 : 1;
            camera->frame_rate = frameRate;
            return camera;
        }
    }
    return NULL;
}

int CLEyeDestroyCamera(Camera *camera)
{
    free(camera);
    return camera != NULL;
}

int CLEyeCameraStart(Camera *camera)
{
    if (!camera) return 0;
    camera->started = 1;
    camera->start_ms = now_ms();
    camera->frame_number = 0;
    return 1;
}

int CLEyeCameraStop(Camera *camera)
{
    if (!camera) return 0;
    camera->started = 0;
    return 1;
}

int CLEyeSetCameraParameter(Camera *camera, int param, int value)
{
    if (!camera || param < 0 || param >= 20) return 0;
    camera->parameters[param] = value;
    return 1;
}

int CLEyeGetCameraParameter(Camera *camera, int param)
{
    return camera && param >= 0 && param < 20 ? camera->parameters[param] : 0;
}

int CLEyeCameraGetFrameDimensions(Camera *camera, int *width, int *height)
{
    if (!camera) return 0;
    *width = camera->width;
    *height = camera->height;
    return 1;
}

int CLEyeCameraGetFrame(Camera *camera, uint8_t *pData, int waitTimeout)
{
    if (!camera || !camera->started) return 0;
    double due = camera->start_ms + camera->frame_number * 1000.0 / camera->frame_rate;
    double wait = due - now_ms();
    double sleep_ms = wait < waitTimeout ? wait : waitTimeout;
    if (sleep_ms > 0) {
        struct timespec ts = { (time_t)(sleep_ms / 1000), (long)(sleep_ms * 1e6) % 1000000000L };
        nanosleep(&ts, NULL);
    }
    if (wait > waitTimeout) return 0;
    long n = camera->frame_number++;
    for (int y = 0; y < camera->height; y++)
        for (int x = 0; x < camera->width; x++) {
            uint8_t *pixel = pData + (y * camera->width + x) * camera->bytes_per_pixel;
            pixel[0] = (uint8_t)(x + y + n);
            if (camera->bytes_per_pixel == 4) {
                pixel[1] = (uint8_t)(y - n);
                pixel[2] = (uint8_t)(x + 2 * n);
                pixel[3] = 255;
            }
        }
    return 1;
}
