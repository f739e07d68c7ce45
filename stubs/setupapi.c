/*
 * Stand-in for Windows' setupapi.dll, built as an ELF file under that name beside the
 * programs. It holds the four SetupDi calls that RTedge's MDiagDeviceMgr makes, over a device
 * list file that SETUPAPI_DEVICES names: one device a line, its description, then its problem
 * flags as the last word (decimal or 0x hex), e.g. "USB Root Hub 0" or "Serial Port 0x16".
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SPDRP_DEVICEDESC 0x00
#define SPDRP_CONFIGFLAGS 0x0A
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259

typedef struct { char desc[256]; uint32_t flags; } device_t;
typedef struct { int count; device_t dev[256]; } devlist_t;
typedef struct { int32_t cbSize; uint8_t guid[16]; uint32_t devinst; void *reserved; } devinfo_t;

void *SetupDiGetClassDevs(void *guid, const char *enumerator, void *hwnd, int flags)
{
    const char *path = getenv("SETUPAPI_DEVICES");
    char line[300];
    devlist_t *list;
    FILE *f = path ? fopen(path, "r") : NULL;
    (void)guid; (void)enumerator; (void)hwnd; (void)flags;
    if (!f) return (void *)-1;           /* INVALID_HANDLE_VALUE */
    list = calloc(1, sizeof *list);
    while (list->count < 256 && fgets(line, sizeof line, f)) {
        char *end = line + strcspn(line, "\r\n"), *last;
        *end = 0;
        last = strrchr(line, ' ');
        if (!last) continue;
        *last = 0;
        snprintf(list->dev[list->count].desc, sizeof list->dev[0].desc, "%s", line);
        list->dev[list->count++].flags = (uint32_t)strtoul(last + 1, NULL, 0);
    }
    fclose(f);
    return list;
}

int SetupDiEnumDeviceInfo(void *set, int index, devinfo_t *data)
{
    devlist_t *list = set;
    if (!list || set == (void *)-1 || index < 0 || index >= list->count) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    data->devinst = (uint32_t)index;
    errno = 0;
    return 1;
}

int SetupDiGetDeviceRegistryPropertyW(void *set, devinfo_t *data, uint32_t prop, uint32_t *regtype, void *buf, uint32_t size, uint32_t *required)
{
    devlist_t *list = set;
    device_t *d;
    uint32_t need;
    if (!list || set == (void *)-1 || !data || data->devinst >= (uint32_t)list->count) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    d = &list->dev[data->devinst];
    need = prop == SPDRP_DEVICEDESC ? (uint32_t)(strlen(d->desc) + 1) * 2 : 4;
    if (prop != SPDRP_DEVICEDESC && prop != SPDRP_CONFIGFLAGS) return 0;
    if (required) *required = need;
    if (!buf || size < need) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    if (prop == SPDRP_DEVICEDESC) {      /* UTF-16: the descriptions are ASCII */
        uint32_t i;
        for (i = 0; i < need / 2; i++) ((uint16_t *)buf)[i] = (uint8_t)d->desc[i];
        if (regtype) *regtype = 1;       /* REG_SZ */
    } else {
        memcpy(buf, &d->flags, 4);
        if (regtype) *regtype = 4;       /* REG_DWORD */
    }
    errno = 0;
    return 1;
}

int SetupDiDestroyDeviceInfoList(void *set)
{
    if (set && set != (void *)-1) free(set);
    return 1;
}
