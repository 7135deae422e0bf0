/*
 * Stand-in for the native engine "miletec_output": the renderer, media player, NDI sender and capture
 * reader that Miletec.Infrastructure.Interop's Native* classes call, which can't be had here. It does
 * plain work behind the same entry points (see miletec_output.h for the contract): a player that opens an
 * existing file, keeps its play/pause/seek/volume/mute/repeat state and reports the position from elapsed
 * time; output surfaces and NDI senders kept as handles with their last scene, always healthy; stills and
 * previews that are a plain black frame of the asked size; meters at silence; no capture devices.
 * Built by tests/Miletec.Tests into libmiletec_output.so: gcc -shared -fPIC -o libmiletec_output.so miletec_output.c
 */
#define _GNU_SOURCE
#include "miletec_output.h"

#include <dlfcn.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define MAX_HANDLES 64
#define MAX_METER_KEY 64

static pthread_mutex_t gate = PTHREAD_MUTEX_INITIALIZER;

/* ------------------------------------------------------------------ player */

static struct
{
    uint64_t generation; /* 0 = nothing open */
    int playing;
    double at;           /* position when last started, paused or sought */
    double since;        /* clock when last started */
    double volume;
    int muted;
    int repeat;
    int heard;
} player;

static uint64_t last_generation;

static double now_seconds(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (double)ts.tv_sec + ts.tv_nsec / 1e9;
}

static double player_position(void)
{
    return player.playing ? player.at + (now_seconds() - player.since) : player.at;
}

/* A regular file at the UTF-8 path given as bytes. */
static int is_file(const uint8_t *path, size_t length)
{
    struct stat info;
    char *copy;
    int found;

    if (path == NULL || length == 0 || memchr(path, 0, length) != NULL)
        return 0;
    copy = malloc(length + 1);
    if (copy == NULL)
        return 0;
    memcpy(copy, path, length);
    copy[length] = 0;
    found = stat(copy, &info) == 0 && S_ISREG(info.st_mode);
    free(copy);
    return found;
}

static void plain_frame(uint8_t *buffer, int width, int height)
{
    size_t pixels = (size_t)width * (size_t)height;
    for (size_t i = 0; i < pixels; i++)
    {
        buffer[i * 4] = 0;
        buffer[i * 4 + 1] = 0;
        buffer[i * 4 + 2] = 0;
        buffer[i * 4 + 3] = 255;
    }
}

MILETEC_API int MILETEC_CALL miletec_player_open(const uint8_t *path, size_t path_length, int repeat_all,
    double volume, int muted, uint64_t *generation)
{
    if (generation == NULL)
        return MILETEC_INVALID_ARGUMENT;
    if (!is_file(path, path_length))
        return MILETEC_NOT_FOUND;

    pthread_mutex_lock(&gate);
    player.generation = ++last_generation;
    player.playing = 0;
    player.at = 0;
    player.volume = volume;
    player.muted = muted != 0;
    player.repeat = repeat_all != 0;
    *generation = player.generation;
    pthread_mutex_unlock(&gate);
    return MILETEC_OK;
}

MILETEC_API int MILETEC_CALL miletec_player_command(int command, double value)
{
    int result = MILETEC_OK;

    pthread_mutex_lock(&gate);
    switch (command)
    {
    case MILETEC_CMD_PLAY:
    case MILETEC_CMD_PAUSE:
    case MILETEC_CMD_SEEK:
        if (player.generation == 0)
        {
            result = MILETEC_NOTHING_OPEN;
            break;
        }
        if (command == MILETEC_CMD_SEEK)
        {
            if (!(value >= 0))
            {
                result = MILETEC_INVALID_ARGUMENT;
                break;
            }
            player.at = value;
        }
        else
        {
            player.at = player_position();
            player.playing = command == MILETEC_CMD_PLAY;
        }
        player.since = now_seconds();
        break;
    case MILETEC_CMD_VOLUME:
        if (!(value >= 0 && value <= 1))
            result = MILETEC_INVALID_ARGUMENT;
        else
            player.volume = value;
        break;
    case MILETEC_CMD_MUTED:
        player.muted = value != 0;
        break;
    case MILETEC_CMD_REPEAT:
        player.repeat = value != 0;
        break;
    case MILETEC_CMD_HEARD:
        player.heard = value != 0;
        break;
    default:
        result = MILETEC_INVALID_ARGUMENT;
    }
    pthread_mutex_unlock(&gate);
    return result;
}

MILETEC_API int MILETEC_CALL miletec_player_close(void)
{
    pthread_mutex_lock(&gate);
    player.generation = 0;
    player.playing = 0;
    player.at = 0;
    pthread_mutex_unlock(&gate);
    return MILETEC_OK;
}

MILETEC_API int MILETEC_CALL miletec_player_status(miletec_player_status_data *status)
{
    if (status == NULL)
        return MILETEC_INVALID_ARGUMENT;

    pthread_mutex_lock(&gate);
    memset(status, 0, sizeof *status);
    status->generation = player.generation;
    if (player.generation == 0)
    {
        status->state = MILETEC_STATE_IDLE;
    }
    else
    {
        status->position = player_position();
        status->state = player.playing ? MILETEC_STATE_PLAYING : MILETEC_STATE_PAUSED;
        status->has_video = 1;
    }
    pthread_mutex_unlock(&gate);
    return MILETEC_OK;
}

MILETEC_API int MILETEC_CALL miletec_player_preview(uint8_t *buffer, size_t buffer_length, int max_width,
    int max_height, uint64_t seen, uint64_t *frame, int *width, int *height)
{
    uint64_t current;

    if (buffer == NULL || frame == NULL || width == NULL || height == NULL || max_width < 1 || max_height < 1
        || buffer_length < (size_t)max_width * (size_t)max_height * 4)
        return -MILETEC_INVALID_ARGUMENT;

    pthread_mutex_lock(&gate);
    current = player.generation;
    pthread_mutex_unlock(&gate);

    /* One plain frame for each file opened. */
    *frame = current;
    *width = max_width;
    *height = max_height;
    if (current == 0 || current == seen)
        return 0;
    plain_frame(buffer, max_width, max_height);
    return 1;
}

/* ------------------------------------------------------------------ handles */

typedef struct
{
    uint64_t handle; /* 0 = free */
    char *name;
    int width, height, left, top, lines;
    uint8_t *scene;
    size_t scene_length;
} slot;

static slot senders[MAX_HANDLES];
static slot surfaces[MAX_HANDLES];
static uint64_t last_handle;

static slot *find(slot *table, uint64_t handle)
{
    if (handle == 0)
        return NULL;
    for (int i = 0; i < MAX_HANDLES; i++)
        if (table[i].handle == handle)
            return &table[i];
    return NULL;
}

static slot *claim(slot *table)
{
    slot *free_slot = NULL;
    for (int i = 0; free_slot == NULL && i < MAX_HANDLES; i++)
        if (table[i].handle == 0)
            free_slot = &table[i];
    if (free_slot != NULL)
    {
        memset(free_slot, 0, sizeof *free_slot);
        free_slot->handle = ++last_handle;
    }
    return free_slot;
}

static void release(slot *entry)
{
    free(entry->name);
    free(entry->scene);
    memset(entry, 0, sizeof *entry);
}

static char *copy_text(const uint8_t *text, size_t length)
{
    char *copy = malloc(length + 1);
    if (copy != NULL)
    {
        memcpy(copy, text, length);
        copy[length] = 0;
    }
    return copy;
}

static int keep_scene(slot *table, uint64_t handle, const uint8_t *json, size_t length)
{
    slot *entry;
    uint8_t *copy;
    int result = MILETEC_OK;

    if (json == NULL || length == 0 || json[0] != '{')
        return MILETEC_INVALID_ARGUMENT;

    pthread_mutex_lock(&gate);
    entry = find(table, handle);
    copy = entry != NULL ? malloc(length) : NULL;
    if (entry == NULL)
        result = MILETEC_BAD_HANDLE;
    else if (copy == NULL)
        result = MILETEC_NO_MEMORY;
    else
    {
        memcpy(copy, json, length);
        free(entry->scene);
        entry->scene = copy;
        entry->scene_length = length;
    }
    pthread_mutex_unlock(&gate);
    return result;
}

static int close_one(slot *table, uint64_t handle)
{
    slot *entry;
    int result = MILETEC_OK;

    pthread_mutex_lock(&gate);
    entry = find(table, handle);
    if (entry == NULL)
        result = MILETEC_BAD_HANDLE;
    else
        release(entry);
    pthread_mutex_unlock(&gate);
    return result;
}

static int close_all(slot *table)
{
    pthread_mutex_lock(&gate);
    for (int i = 0; i < MAX_HANDLES; i++)
        if (table[i].handle != 0)
            release(&table[i]);
    pthread_mutex_unlock(&gate);
    return MILETEC_OK;
}

/* ------------------------------------------------------------------ NDI */

static int valid_lines(int lines)
{
    return lines == 0 || lines == 320 || lines == 480 || lines == 720 || lines == 1080;
}

MILETEC_API int MILETEC_CALL miletec_ndi_available(void)
{
    return 1;
}

MILETEC_API int MILETEC_CALL miletec_ndi_source(uint8_t *buffer, size_t buffer_length)
{
    Dl_info info;
    size_t length;

    if (buffer == NULL || dladdr((void *)miletec_ndi_source, &info) == 0 || info.dli_fname == NULL)
        return 0;
    length = strlen(info.dli_fname);
    if (length > buffer_length)
        return 0;
    memcpy(buffer, info.dli_fname, length);
    return (int)length;
}

MILETEC_API int MILETEC_CALL miletec_ndi_open(const uint8_t *name, size_t name_length, int width, int height,
    int lines, uint64_t *handle)
{
    slot *entry;
    int result = MILETEC_OK;

    if (name == NULL || name_length == 0 || width < 1 || height < 1 || !valid_lines(lines) || handle == NULL)
        return MILETEC_INVALID_ARGUMENT;

    pthread_mutex_lock(&gate);
    entry = claim(senders);
    if (entry == NULL)
        result = MILETEC_NO_MEMORY;
    else if ((entry->name = copy_text(name, name_length)) == NULL)
    {
        release(entry);
        result = MILETEC_NO_MEMORY;
    }
    else
    {
        entry->width = width;
        entry->height = height;
        entry->lines = lines;
        *handle = entry->handle;
    }
    pthread_mutex_unlock(&gate);
    return result;
}

MILETEC_API int MILETEC_CALL miletec_ndi_rename(uint64_t handle, const uint8_t *name, size_t name_length)
{
    slot *entry;
    char *copy;
    int result = MILETEC_OK;

    if (name == NULL || name_length == 0)
        return MILETEC_INVALID_ARGUMENT;

    pthread_mutex_lock(&gate);
    entry = find(senders, handle);
    if (entry == NULL)
        result = MILETEC_BAD_HANDLE;
    else if ((copy = copy_text(name, name_length)) == NULL)
        result = MILETEC_NO_MEMORY;
    else
    {
        free(entry->name);
        entry->name = copy;
    }
    pthread_mutex_unlock(&gate);
    return result;
}

MILETEC_API int MILETEC_CALL miletec_ndi_quality(uint64_t handle, int lines)
{
    slot *entry;
    int result = MILETEC_OK;

    if (!valid_lines(lines))
        return MILETEC_INVALID_ARGUMENT;

    pthread_mutex_lock(&gate);
    entry = find(senders, handle);
    if (entry == NULL)
        result = MILETEC_BAD_HANDLE;
    else
        entry->lines = lines;
    pthread_mutex_unlock(&gate);
    return result;
}

MILETEC_API int MILETEC_CALL miletec_ndi_scene(uint64_t handle, const uint8_t *scene_json, size_t length)
{
    return keep_scene(senders, handle, scene_json, length);
}

MILETEC_API int MILETEC_CALL miletec_ndi_close(uint64_t handle)
{
    return close_one(senders, handle);
}

MILETEC_API int MILETEC_CALL miletec_ndi_close_all(void)
{
    return close_all(senders);
}

/* ------------------------------------------------------------------ stills */

MILETEC_API int MILETEC_CALL miletec_video_still(const uint8_t *path, size_t path_length, uint32_t at_ms,
    int max_width, int max_height, uint8_t *buffer, size_t buffer_length, int *width, int *height)
{
    (void)at_ms;
    if (buffer == NULL || width == NULL || height == NULL || max_width < 1 || max_height < 1
        || buffer_length < (size_t)max_width * (size_t)max_height * 4)
        return -MILETEC_INVALID_ARGUMENT;
    if (!is_file(path, path_length))
        return -MILETEC_NOT_FOUND;

    plain_frame(buffer, max_width, max_height);
    *width = max_width;
    *height = max_height;
    return 1;
}

/* ------------------------------------------------------------------ output surfaces */

MILETEC_API int MILETEC_CALL miletec_output_open(int left, int top, int width, int height, uint64_t *handle)
{
    slot *entry;
    int result = MILETEC_OK;

    if (width < 1 || height < 1 || handle == NULL)
        return MILETEC_INVALID_ARGUMENT;

    pthread_mutex_lock(&gate);
    entry = claim(surfaces);
    if (entry == NULL)
        result = MILETEC_NO_MEMORY;
    else
    {
        entry->left = left;
        entry->top = top;
        entry->width = width;
        entry->height = height;
        *handle = entry->handle;
    }
    pthread_mutex_unlock(&gate);
    return result;
}

MILETEC_API int MILETEC_CALL miletec_output_scene(uint64_t handle, const uint8_t *scene_json, size_t length)
{
    return keep_scene(surfaces, handle, scene_json, length);
}

MILETEC_API int MILETEC_CALL miletec_output_move(uint64_t handle, int left, int top, int width, int height)
{
    slot *entry;
    int result = MILETEC_OK;

    if (width < 1 || height < 1)
        return MILETEC_INVALID_ARGUMENT;

    pthread_mutex_lock(&gate);
    entry = find(surfaces, handle);
    if (entry == NULL)
        result = MILETEC_BAD_HANDLE;
    else
    {
        entry->left = left;
        entry->top = top;
        entry->width = width;
        entry->height = height;
    }
    pthread_mutex_unlock(&gate);
    return result;
}

MILETEC_API int MILETEC_CALL miletec_output_close(uint64_t handle)
{
    return close_one(surfaces, handle);
}

MILETEC_API int MILETEC_CALL miletec_output_close_all(void)
{
    return close_all(surfaces);
}

MILETEC_API int MILETEC_CALL miletec_output_health(uint64_t handle, int *health)
{
    int result;

    if (health == NULL)
        return MILETEC_INVALID_ARGUMENT;

    pthread_mutex_lock(&gate);
    result = find(surfaces, handle) != NULL ? MILETEC_OK : MILETEC_BAD_HANDLE;
    pthread_mutex_unlock(&gate);
    *health = result == MILETEC_OK ? MILETEC_HEALTH_OK : MILETEC_HEALTH_LOST;
    return result;
}

/* ------------------------------------------------------------------ meters and capture */

MILETEC_API int MILETEC_CALL miletec_meter_read(const uint8_t *key, size_t key_length, float *left, float *right)
{
    if (key == NULL || key_length == 0 || key_length > MAX_METER_KEY || left == NULL || right == NULL)
        return -MILETEC_INVALID_ARGUMENT;

    /* Nothing plays through a sound card here: silence. */
    *left = 0.0f;
    *right = 0.0f;
    return 1;
}

MILETEC_API int MILETEC_CALL miletec_capture_devices(int kind, uint8_t *buffer, size_t capacity)
{
    static const char none[] = "[]";

    if ((kind != MILETEC_CAPTURE_VIDEO && kind != MILETEC_CAPTURE_AUDIO) || buffer == NULL
        || capacity < sizeof none - 1)
        return -MILETEC_INVALID_ARGUMENT;

    memcpy(buffer, none, sizeof none - 1);
    return (int)(sizeof none - 1);
}

MILETEC_API int MILETEC_CALL miletec_capture_receiving(int kind, const uint8_t *device, size_t length)
{
    if ((kind != MILETEC_CAPTURE_VIDEO && kind != MILETEC_CAPTURE_AUDIO) || device == NULL || length == 0)
        return -MILETEC_INVALID_ARGUMENT;

    /* No device is attached, so none receives. */
    return 0;
}
