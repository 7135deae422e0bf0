/*
 * Stand-in for the native engine "miletec_output" (renderer, media player, NDI sender, capture reader)
 * that Miletec.Infrastructure.Interop's six Native* classes call. The real engine can't be had here;
 * this header states the contract those classes hold it to: cdecl, UTF-8 strings as bytes plus a length,
 * 0 = OK unless an entry point says otherwise.
 */
#ifndef MILETEC_OUTPUT_H
#define MILETEC_OUTPUT_H

#include <stddef.h>
#include <stdint.h>

#if defined(_WIN32)
#define MILETEC_API __declspec(dllexport)
#define MILETEC_CALL __cdecl
#else
#define MILETEC_API __attribute__((visibility("default")))
#define MILETEC_CALL
#endif

/* Return codes. */
#define MILETEC_OK 0
#define MILETEC_INVALID_ARGUMENT 1
#define MILETEC_NOT_FOUND 2
#define MILETEC_NOTHING_OPEN 3
#define MILETEC_BAD_HANDLE 4
#define MILETEC_NOT_AVAILABLE 5
#define MILETEC_NO_MEMORY 6

/* Miletec.Core.Playback.PlaybackState, as miletec_player_status reports it. */
#define MILETEC_STATE_EMPTY 0
#define MILETEC_STATE_IDLE 1
#define MILETEC_STATE_OPENING 2
#define MILETEC_STATE_PLAYING 3
#define MILETEC_STATE_PAUSED 4
#define MILETEC_STATE_ENDED 5
#define MILETEC_STATE_FAILED 6

/* Miletec.Core.Output.DisplayHealth, as miletec_output_health reports it (only Ok and Occluded come from here). */
#define MILETEC_HEALTH_OK 0
#define MILETEC_HEALTH_OCCLUDED 1
#define MILETEC_HEALTH_LOST 2
#define MILETEC_HEALTH_OFF 3
#define MILETEC_HEALTH_DISABLED 4
#define MILETEC_HEALTH_RUNTIME_UNAVAILABLE 5

/* Miletec.Core.Capture.CaptureKind, the kind argument of the capture calls. */
#define MILETEC_CAPTURE_VIDEO 0
#define MILETEC_CAPTURE_AUDIO 1

/* Miletec.Core.Playback.RepeatMode: the engine gets 1 for repeat, 0 for off. */
#define MILETEC_REPEAT_OFF 0
#define MILETEC_REPEAT_ONE 1

/* miletec_player_command commands. */
#define MILETEC_CMD_PLAY 1
#define MILETEC_CMD_PAUSE 2
#define MILETEC_CMD_SEEK 3
#define MILETEC_CMD_VOLUME 4
#define MILETEC_CMD_MUTED 5
#define MILETEC_CMD_REPEAT 6
#define MILETEC_CMD_HEARD 7

/* What miletec_player_status fills in; the C# side reads it as PlayerReading. */
typedef struct miletec_player_status_data
{
    uint64_t generation;  /* the id miletec_player_open handed out */
    double position;      /* seconds */
    double duration;      /* seconds, 0 when unknown */
    int32_t state;        /* MILETEC_STATE_* */
    int32_t has_video;
    int32_t reserved;
    int32_t reserved_extra;
} miletec_player_status_data;

/* Player: one open file at a time. */
MILETEC_API int MILETEC_CALL miletec_player_open(const uint8_t *path, size_t path_length, int repeat_all,
    double volume, int muted, uint64_t *generation);
MILETEC_API int MILETEC_CALL miletec_player_command(int command, double value);
MILETEC_API int MILETEC_CALL miletec_player_close(void);
MILETEC_API int MILETEC_CALL miletec_player_status(miletec_player_status_data *status);
/* 1 = a new frame (4 bytes a pixel) was copied, 0 = none newer than seen. */
MILETEC_API int MILETEC_CALL miletec_player_preview(uint8_t *buffer, size_t buffer_length, int max_width,
    int max_height, uint64_t seen, uint64_t *frame, int *width, int *height);

/* NDI senders. */
MILETEC_API int MILETEC_CALL miletec_ndi_available(void); /* 1 = runtime present */
MILETEC_API int MILETEC_CALL miletec_ndi_source(uint8_t *buffer, size_t buffer_length); /* bytes of the library path */
/* lines: 0 (auto), 320, 480, 720 or 1080. */
MILETEC_API int MILETEC_CALL miletec_ndi_open(const uint8_t *name, size_t name_length, int width, int height,
    int lines, uint64_t *handle);
MILETEC_API int MILETEC_CALL miletec_ndi_rename(uint64_t handle, const uint8_t *name, size_t name_length);
MILETEC_API int MILETEC_CALL miletec_ndi_quality(uint64_t handle, int lines);
MILETEC_API int MILETEC_CALL miletec_ndi_scene(uint64_t handle, const uint8_t *scene_json, size_t length);
MILETEC_API int MILETEC_CALL miletec_ndi_close(uint64_t handle);
MILETEC_API int MILETEC_CALL miletec_ndi_close_all(void);

/* 1 = a still was copied (4 bytes a pixel); negative = -error code. */
MILETEC_API int MILETEC_CALL miletec_video_still(const uint8_t *path, size_t path_length, uint32_t at_ms,
    int max_width, int max_height, uint8_t *buffer, size_t buffer_length, int *width, int *height);

/* Output surfaces: one window per display. */
MILETEC_API int MILETEC_CALL miletec_output_open(int left, int top, int width, int height, uint64_t *handle);
MILETEC_API int MILETEC_CALL miletec_output_scene(uint64_t handle, const uint8_t *scene_json, size_t length);
MILETEC_API int MILETEC_CALL miletec_output_move(uint64_t handle, int left, int top, int width, int height);
MILETEC_API int MILETEC_CALL miletec_output_close(uint64_t handle);
MILETEC_API int MILETEC_CALL miletec_output_close_all(void);
MILETEC_API int MILETEC_CALL miletec_output_health(uint64_t handle, int *health);

/* 1 = levels read (0..1 each side). Keys are at most 64 bytes. */
MILETEC_API int MILETEC_CALL miletec_meter_read(const uint8_t *key, size_t key_length, float *left, float *right);

/* Bytes of JSON [{"id":..,"name":..}] written, negative on error. */
MILETEC_API int MILETEC_CALL miletec_capture_devices(int kind, uint8_t *buffer, size_t capacity);
/* 0 = no signal, 1 = receiving, anything else = unknown. */
MILETEC_API int MILETEC_CALL miletec_capture_receiving(int kind, const uint8_t *device, size_t length);

#endif
