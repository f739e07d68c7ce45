/*
 * Stand-in for the edge runtime's native API (eghgapiWin.dll), built as an ELF shared
 * library under that file name so that Mono loads it in place of the Windows DLL.
 * It is not the runtime: it keeps tags, datasets, collectors, mailboxes and services in
 * one store that every process on the machine shares (a file mapped into memory, with a
 * lock), and implements each _C_ function that RTedge's edge_API calls on that store.
 * The store file: EGHG_RTCD (a path, or a name in the temp folder), else "eghg_rtcd".
 */
#define _GNU_SOURCE
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <fcntl.h>
#include <errno.h>
#include <time.h>
#include <spawn.h>
#include <pthread.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/time.h>

extern char **environ;

/* return codes; EG_NO_UPDATE and EG_START_FAILED are the values of RTedge's EGDEFINE */
#define EG_OK 0
#define EG_NO_UPDATE 0x1001
#define EG_ERR_EXIST 0x1010
#define EG_ERR_NOTFOUND 0x1011
#define EG_ERR_FULL 0x1012
#define EG_ERR_PARAM 0x1013
#define EG_ERR_STORE 0x1014
#define EG_START_FAILED 0x2002

#define MAX_TAGS 4096
#define TAGDATA_SIZE (4u << 20)
#define MAX_DS 512
#define DS_LINKS 64
#define MAX_CL 64
#define MAX_MB 128
#define MAX_SV 64
#define MAX_TRIG 1024
#define MBDATA_SIZE (256ull << 20)
#define STORE_MAGIC 0x45474853u
#define HANDLE_CODE 0x72746364u
#define SERVICE_RSIZE 2048
#define SERVICE_RNUM 64
#define TRIGGER_MSG 200

typedef struct { int used; char name[49]; uint16_t type, size; char source[513]; char comment[49]; uint32_t off; } tag_t;
typedef struct { int used; char name[33]; uint32_t n; int32_t tags[DS_LINKS]; } ds_t;
typedef struct { int used; char name[9]; char owner[25]; uint32_t interval; uint8_t prio; uint32_t col, row; char ds[33]; } cl_t;
typedef struct { int used; char name[13]; uint32_t rsize, rnum, rpos, wpos, lost; uint64_t off; } mb_t;
typedef struct { int used; char name[25]; char path[261]; char arg[261]; char node[65]; uint16_t cls; char mbox[5]; int64_t pid; } sv_t;
typedef struct { int used; int32_t tag, sv; } trig_t;
typedef struct {
    uint32_t magic;
    uint32_t lim_tag, lim_ds, lim_cl, lim_mb, lim_sv, lim_trig;
    uint32_t data_used, mb_seq;
    uint64_t mb_used;
    tag_t tag[MAX_TAGS];
    ds_t ds[MAX_DS];
    cl_t cl[MAX_CL];
    mb_t mb[MAX_MB];
    sv_t sv[MAX_SV];
    trig_t trig[MAX_TRIG];
    uint8_t data[TAGDATA_SIZE];
} store_t;
/* a mailbox record: its header, then rsize bytes of data */
typedef struct { char sender[13]; int32_t no; uint32_t size; } rec_t;

/* structures of edge_API, as they are marshalled */
typedef struct { uint32_t reserve, offset; } objindex_t;
typedef struct { uint32_t code; void *hdr, *data, *mem, *sem1, *sem2; uint32_t access; } handle_t;
typedef struct { void *rtcd; uint64_t mem, sem1, sem2; char name[12]; } meminfo_t;
typedef struct {
    uint32_t record_num, record_size, read_pos, write_pos, write_mode, read_open, write_open, lost;
    uint64_t mem, lock_sem, notify_sem; char name[12]; uint8_t reserve[188];
} header_t;
typedef struct { const char *name; void *tag, *ds; uint16_t inst, offset; } dslink_t;
#pragma pack(push, 1)
typedef struct { char node[65]; uint16_t cls; } svconfig_t;
typedef struct { uint8_t debug, readxml; uint16_t prio; void *cb; char path[261]; char nill; uint8_t reserve[2]; void *cbex; } config_t;
#pragma pack(pop)
typedef int (*cbex_t)(const char *sender, int no, void *data, int size);

static store_t *S;
static int g_fd = -1;
static char g_store[512];
static pthread_mutex_t g_mx = PTHREAD_MUTEX_INITIALIZER;
static int g_sv = -1;                   /* this process's service slot */
static config_t g_cfg;
static pthread_t g_thread;
static volatile int g_running, g_stop;

static uint8_t *mbdata(void) { return (uint8_t *)S + ((sizeof(store_t) + 4095) & ~4095ul); }
static size_t store_bytes(void) { return ((sizeof(store_t) + 4095) & ~4095ul) + MBDATA_SIZE; }

static void store_path(char *out, size_t n)
{
    const char *name = g_store[0] ? g_store : getenv("EGHG_RTCD");
    const char *tmp = getenv("TMPDIR");
    if (!name || !*name) name = "eghg_rtcd";
    if (strchr(name, '/')) snprintf(out, n, "%s", name);
    else snprintf(out, n, "%s/%s", tmp && *tmp ? tmp : "/tmp", name);
}

/* takes the lock and maps the store; every call goes through enter/leave */
static int enter(void)
{
    pthread_mutex_lock(&g_mx);
    if (!S) {
        char path[600];
        struct stat st;
        void *p;
        store_path(path, sizeof path);
        g_fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
        if (g_fd < 0) goto fail;
        flock(g_fd, LOCK_EX);
        if (fstat(g_fd, &st) != 0 || ((size_t)st.st_size < store_bytes() && ftruncate(g_fd, store_bytes()) != 0)) {
            flock(g_fd, LOCK_UN);
            goto fail;
        }
        p = mmap(NULL, store_bytes(), PROT_READ | PROT_WRITE, MAP_SHARED, g_fd, 0);
        if (p == MAP_FAILED) { flock(g_fd, LOCK_UN); goto fail; }
        S = p;
        if (S->magic != STORE_MAGIC) {
            S->lim_tag = MAX_TAGS; S->lim_ds = MAX_DS; S->lim_cl = MAX_CL;
            S->lim_mb = MAX_MB; S->lim_sv = MAX_SV; S->lim_trig = MAX_TRIG;
            S->magic = STORE_MAGIC;
        }
        return 0;
    }
    flock(g_fd, LOCK_EX);
    return 0;
fail:
    if (g_fd >= 0) close(g_fd);
    g_fd = -1;
    pthread_mutex_unlock(&g_mx);
    return EG_ERR_STORE;
}
static int leave(int r) { flock(g_fd, LOCK_UN); pthread_mutex_unlock(&g_mx); return r; }
#define ENTER() do { if (enter()) return EG_ERR_STORE; } while (0)

static int bad_name(const char *s, size_t max) { return !s || !*s || strlen(s) > max; }
static void copy_str(char *dst, size_t n, const char *s) { snprintf(dst, n, "%s", s ? s : ""); }
static int put_str(void *buf, uint32_t n, const char *s)
{
    if (!buf || n == 0) return EG_ERR_PARAM;
    copy_str(buf, n, s);
    return 0;
}
static int put_num(void *buf, uint32_t n, const void *v, uint32_t size)
{
    if (!buf || n < size) return EG_ERR_PARAM;
    memcpy(buf, v, size);
    return 0;
}
static int put_u32(void *buf, uint32_t n, uint32_t v) { return put_num(buf, n, &v, 4); }

/* slot of a name in a table of records whose first members are used and name */
#define FIND(table, max, nm) find_slot(&(table)[0].used, sizeof((table)[0]), (char *)(table)[0].name - (char *)&(table)[0], max, nm)
static int find_slot(int *first, size_t stride, size_t nameoff, int max, const char *name)
{
    int i;
    if (!name) return -1;
    for (i = 0; i < max; i++) {
        int *used = (int *)((char *)first + i * stride);
        if (*used && strcmp((char *)used + nameoff, name) == 0) return i;
    }
    return -1;
}
#define FREE_SLOT(table, max, lim) free_slot(&(table)[0].used, sizeof((table)[0]), max, lim)
static int free_slot(int *first, size_t stride, int max, uint32_t lim)
{
    int i, n = 0, f = -1;
    for (i = 0; i < max; i++) {
        int used = *(int *)((char *)first + i * stride);
        if (used) n++;
        else if (f < 0) f = i;
    }
    return (uint32_t)n >= lim ? -1 : f;
}
#define COUNT(table, max, out) count_slots(&(table)[0].used, sizeof((table)[0]), max, 0, 0, out)
#define ENUM(table, max, buf, size, out) count_slots(&(table)[0].used, sizeof((table)[0]), max, buf, size, out)
static int count_slots(int *first, size_t stride, int max, void *buf, uint32_t size, uint32_t *out)
{
    int i;
    uint32_t n = 0;
    objindex_t *idx = buf;
    if (!out) return EG_ERR_PARAM;
    for (i = 0; i < max; i++) {
        if (!*(int *)((char *)first + i * stride)) continue;
        if (buf) {
            if ((n + 1) * sizeof(objindex_t) > size) break;
            idx[n].reserve = 0;
            idx[n].offset = i;
        }
        n++;
    }
    *out = n;
    return 0;
}
/* the slot that an EGOBJINDEX names, or -1 */
static int by_index(const void *p, int max, int *first, size_t stride)
{
    const objindex_t *idx = p;
    if (!idx || idx->offset >= (uint32_t)max || !*(int *)((char *)first + idx->offset * stride)) return -1;
    return idx->offset;
}
#define BY_INDEX(table, max, p) by_index(p, max, &(table)[0].used, sizeof((table)[0]))

/* ---------------------------------------------------------------- mailboxes */
static int mb_create(const char *name, uint32_t rsize, uint32_t rnum)
{
    int i;
    uint64_t bytes = (uint64_t)(sizeof(rec_t) + rsize) * rnum;
    if (bad_name(name, 8) || rsize == 0 || rnum == 0) return -EG_ERR_PARAM;
    if (FIND(S->mb, MAX_MB, name) >= 0) return -EG_ERR_EXIST;
    i = FREE_SLOT(S->mb, MAX_MB, S->lim_mb);
    if (i < 0 || S->mb_used + bytes > MBDATA_SIZE) return -EG_ERR_FULL;
    memset(&S->mb[i], 0, sizeof S->mb[i]);
    copy_str(S->mb[i].name, sizeof S->mb[i].name, name);
    S->mb[i].rsize = rsize;
    S->mb[i].rnum = rnum;
    S->mb[i].off = S->mb_used;
    S->mb_used += (bytes + 7) & ~7ull;
    S->mb[i].used = 1;
    return i;
}
static rec_t *mb_rec(mb_t *m, uint32_t pos) { return (rec_t *)(mbdata() + m->off + (uint64_t)(pos % m->rnum) * (sizeof(rec_t) + m->rsize)); }
static int mb_put(int slot, const char *sender, int no, const void *data, uint32_t size)
{
    mb_t *m = &S->mb[slot];
    rec_t *r;
    if (size > m->rsize) return EG_ERR_PARAM;
    if (m->wpos - m->rpos >= m->rnum) { m->lost++; return EG_ERR_FULL; }
    r = mb_rec(m, m->wpos);
    copy_str(r->sender, sizeof r->sender, sender);
    r->no = no;
    r->size = size;
    memset(r + 1, 0, m->rsize);
    if (data && size) memcpy(r + 1, data, size);
    m->wpos++;
    return 0;
}
/* waits up to timeout ms for a record; called without the lock */
static int mb_get(int slot, char *sender, uint32_t namesize, int *no, void *data, uint32_t dsize, int *size, uint32_t timeout)
{
    struct timespec t0, t;
    clock_gettime(CLOCK_MONOTONIC, &t0);
    for (;;) {
        mb_t *m;
        ENTER();
        m = &S->mb[slot];
        if (!m->used) return leave(EG_ERR_NOTFOUND);
        if (m->rpos != m->wpos) {
            rec_t *r = mb_rec(m, m->rpos);
            uint32_t n = dsize < m->rsize ? dsize : m->rsize;
            if (sender && namesize) copy_str(sender, namesize, r->sender);
            if (no) *no = r->no;
            if (size) *size = (int)r->size;
            if (data) memcpy(data, r + 1, n);
            m->rpos++;
            return leave(0);
        }
        leave(0);
        clock_gettime(CLOCK_MONOTONIC, &t);
        if ((t.tv_sec - t0.tv_sec) * 1000 + (t.tv_nsec - t0.tv_nsec) / 1000000 >= (long)timeout) return EG_NO_UPDATE;
        usleep(5000);
    }
}
static int handle_slot(const void *p)
{
    const handle_t *h = p;
    intptr_t slot;
    if (!h || h->code != HANDLE_CODE) return -1;
    slot = (intptr_t)h->mem - 1;
    if (slot < 0 || slot >= MAX_MB || !S->mb[slot].used) return -1;
    return (int)slot;
}

int _C_EgMailboxCreateEx(const char *name, uint32_t col, uint32_t row, void *info)
{
    int i;
    ENTER();
    i = mb_create(name, col, row);
    if (i < 0) return leave(-i);
    if (info) {
        meminfo_t *mi = info;
        memset(mi, 0, sizeof *mi);
        mi->rtcd = &S->mb[i];
        mi->mem = i + 1;
        copy_str(mi->name, sizeof mi->name, name);
    }
    return leave(0);
}
int _C_EgMailboxDelete(void *info)
{
    int i;
    ENTER();
    i = info ? FIND(S->mb, MAX_MB, ((meminfo_t *)info)->name) : -1;
    if (i < 0) return leave(EG_ERR_NOTFOUND);
    S->mb[i].used = 0;
    return leave(0);
}
int _C_EgMailboxOpen(const char *name, uint32_t access, void *handle)
{
    int i;
    handle_t *h = handle;
    ENTER();
    i = FIND(S->mb, MAX_MB, name);
    if (i < 0 || !h) return leave(EG_ERR_NOTFOUND);
    memset(h, 0, sizeof *h);
    h->code = HANDLE_CODE;
    h->hdr = &S->mb[i];
    h->data = mbdata() + S->mb[i].off;
    h->mem = (void *)(intptr_t)(i + 1);
    h->access = access;
    return leave(0);
}
int _C_EgMailboxClose(void *handle)
{
    int r;
    ENTER();
    r = handle_slot(handle) < 0 ? EG_ERR_PARAM : 0;
    return leave(r);
}
int _C_EgMailboxSend(void *handle, const char *sender, int32_t no, void *data, uint32_t size)
{
    int i;
    ENTER();
    i = handle_slot(handle);
    if (i < 0) return leave(EG_ERR_PARAM);
    return leave(mb_put(i, sender, no, data, size));
}
int _C_EgMailboxReceive(void *handle, char *sender, uint32_t namesize, int32_t *no, void *data, uint32_t size, uint32_t timeout)
{
    int i;
    ENTER();
    i = handle_slot(handle);
    leave(0);
    if (i < 0) return EG_ERR_PARAM;
    return mb_get(i, sender, namesize, no, data, size, NULL, timeout);
}
int _C_EgMailboxGetInfo(void *handle, void *info)
{
    int i;
    header_t *h = info;
    mb_t *m;
    ENTER();
    i = handle_slot(handle);
    if (i < 0 || !h) return leave(EG_ERR_PARAM);
    m = &S->mb[i];
    memset(h, 0, sizeof *h);
    h->record_num = m->rnum;
    h->record_size = m->rsize;
    h->read_pos = m->rpos % m->rnum;
    h->write_pos = m->wpos % m->rnum;
    h->lost = m->lost;
    h->mem = i + 1;
    copy_str(h->name, sizeof h->name, m->name);
    return leave(0);
}
static int mb_prop(int i, const char *prop, void *buf, uint32_t size)
{
    if (i < 0) return EG_ERR_NOTFOUND;
    if (!strcasecmp(prop, "ColSize")) return put_u32(buf, size, S->mb[i].rsize);
    if (!strcasecmp(prop, "RowSize")) return put_u32(buf, size, S->mb[i].rnum);
    if (!strcasecmp(prop, "Name")) return put_str(buf, size, S->mb[i].name);
    return EG_ERR_PARAM;
}
int _C_EgMailboxGetProperty(const char *name, const char *prop, void *buf, uint32_t size)
{
    ENTER();
    return leave(mb_prop(FIND(S->mb, MAX_MB, name), prop, buf, size));
}
int _C_EgMailboxGetPropertyByIndex(void *index, const char *prop, void *buf, uint32_t size)
{
    ENTER();
    return leave(mb_prop(BY_INDEX(S->mb, MAX_MB, index), prop, buf, size));
}
int _C_EgMailboxGetCount(uint32_t *n) { ENTER(); return leave(COUNT(S->mb, MAX_MB, n)); }
int _C_EgMailboxGetEnum(void *buf, uint32_t size, uint32_t *n) { ENTER(); return leave(ENUM(S->mb, MAX_MB, buf, size, n)); }

/* ---------------------------------------------------------------- services */
static int spawn(const char *path, const char *arg, pid_t *pid)
{
    char buf[262], *argv[64], *tok, *save = NULL;
    int n = 0;
    size_t len = strlen(path);
    if (len > 4 && !strcasecmp(path + len - 4, ".exe")) argv[n++] = "mono";
    argv[n++] = (char *)path;
    copy_str(buf, sizeof buf, arg);
    for (tok = strtok_r(buf, " ", &save); tok && n < 63; tok = strtok_r(NULL, " ", &save)) argv[n++] = tok;
    argv[n] = NULL;
    return posix_spawnp(pid, argv[0], NULL, NULL, argv, environ);
}
/* a service record with its own mailbox; returns the slot or -code */
static int sv_add(const char *name, const char *path, const char *arg, const char *node, uint16_t cls, int64_t pid)
{
    int i, m;
    char mbox[8];
    if (bad_name(name, 24) || !path || strlen(path) > 260 || (arg && strlen(arg) > 260)) return -EG_ERR_PARAM;
    if (FIND(S->sv, MAX_SV, name) >= 0) return -EG_ERR_EXIST;
    i = FREE_SLOT(S->sv, MAX_SV, S->lim_sv);
    if (i < 0) return -EG_ERR_FULL;
    do snprintf(mbox, sizeof mbox, "S%03u", S->mb_seq++ % 1000); while (FIND(S->mb, MAX_MB, mbox) >= 0);
    m = mb_create(mbox, SERVICE_RSIZE, SERVICE_RNUM);
    if (m < 0) return m;
    memset(&S->sv[i], 0, sizeof S->sv[i]);
    copy_str(S->sv[i].name, sizeof S->sv[i].name, name);
    copy_str(S->sv[i].path, sizeof S->sv[i].path, path);
    copy_str(S->sv[i].arg, sizeof S->sv[i].arg, arg);
    copy_str(S->sv[i].node, sizeof S->sv[i].node, node);
    copy_str(S->sv[i].mbox, sizeof S->sv[i].mbox, mbox);
    S->sv[i].cls = cls;
    S->sv[i].pid = pid;
    S->sv[i].used = 1;
    return i;
}
static int sv_create(const char *name, const char *path, const char *arg, int64_t *pid, const svconfig_t *cfg)
{
    pid_t child;
    int i;
    ENTER();
    i = sv_add(name, path, arg, cfg ? cfg->node : "", cfg ? cfg->cls : 0, 0);
    if (i < 0) return leave(-i);
    if (spawn(path, arg, &child) != 0) {
        S->mb[FIND(S->mb, MAX_MB, S->sv[i].mbox)].used = 0;
        S->sv[i].used = 0;
        return leave(EG_START_FAILED);
    }
    S->sv[i].pid = child;
    if (pid) *pid = child;
    return leave(0);
}
int _C_EgServiceCreate(const char *name, const char *path, const char *arg, int64_t *pid) { return sv_create(name, path, arg, pid, NULL); }
int _C_EgServiceCreateEx(const char *name, const char *path, const char *arg, int64_t *pid, void *cfg) { return sv_create(name, path, arg, pid, cfg); }
static int sv_prop(int i, const char *prop, void *buf, uint32_t size)
{
    if (i < 0) return EG_ERR_NOTFOUND;
    if (!strcasecmp(prop, "Path")) return put_str(buf, size, S->sv[i].path);
    if (!strcasecmp(prop, "Arg")) return put_str(buf, size, S->sv[i].arg);
    if (!strcasecmp(prop, "NodeName")) return put_str(buf, size, S->sv[i].node);
    if (!strcasecmp(prop, "Name")) return put_str(buf, size, S->sv[i].name);
    if (!strcasecmp(prop, "MailboxName")) return put_str(buf, size, S->sv[i].mbox);
    if (!strcasecmp(prop, "IndexValue")) return put_u32(buf, size, (uint32_t)i);
    return EG_ERR_PARAM;
}
int _C_EgServiceGetProperty(const char *name, const char *prop, void *buf, uint32_t size)
{
    ENTER();
    return leave(sv_prop(FIND(S->sv, MAX_SV, name), prop, buf, size));
}
int _C_EgServiceGetPropertyByIndex(void *index, const char *prop, void *buf, uint32_t size)
{
    ENTER();
    return leave(sv_prop(BY_INDEX(S->sv, MAX_SV, index), prop, buf, size));
}
int _C_EgServiceGetCount(uint32_t *n) { ENTER(); return leave(COUNT(S->sv, MAX_SV, n)); }
int _C_EgServiceGetEnum(void *buf, uint32_t size, uint32_t *n) { ENTER(); return leave(ENUM(S->sv, MAX_SV, buf, size, n)); }

/* ---------------------------------------------------------------- init / finalize */
/* the program's path and name: under Mono the .exe that it runs */
static void program(char *path, size_t pn, char *name, size_t nn)
{
    char cmd[4096], *a, *base, *dot;
    ssize_t len;
    int fd = open("/proc/self/cmdline", O_RDONLY);
    len = fd >= 0 ? read(fd, cmd, sizeof cmd - 1) : -1;
    if (fd >= 0) close(fd);
    if (len <= 0) len = 0;
    cmd[len] = 0;
    a = cmd;
    base = strrchr(a, '/') ? strrchr(a, '/') + 1 : a;
    if (!strncmp(base, "mono", 4)) {
        char *p;
        for (p = a + strlen(a) + 1; p < cmd + len; p += strlen(p) + 1) {
            size_t l = strlen(p);
            if (l > 4 && (!strcasecmp(p + l - 4, ".exe") || !strcasecmp(p + l - 4, ".dll"))) { a = p; break; }
        }
    }
    copy_str(path, pn, a);
    base = strrchr(a, '/') ? strrchr(a, '/') + 1 : a;
    copy_str(name, nn, base);
    dot = strrchr(name, '.');
    if (dot && dot != name) *dot = 0;
}
static void *deliver(void *arg)
{
    static uint8_t data[SERVICE_RSIZE];
    (void)arg;
    while (!g_stop) {
        char sender[13];
        int no = 0, size = 0, slot = -1;
        if (enter() == 0) {
            if (g_sv >= 0 && S->sv[g_sv].used) slot = FIND(S->mb, MAX_MB, S->sv[g_sv].mbox);
            leave(0);
        }
        if (slot < 0) { usleep(100000); continue; }
        if (mb_get(slot, sender, sizeof sender, &no, data, sizeof data, &size, 100) == 0 && !g_stop && g_cfg.cbex)
            ((cbex_t)g_cfg.cbex)(sender, no, data, size);
    }
    return NULL;
}
int _C_EgInit(void *config)
{
    char path[261], name[64];
    int i;
    if (config) memcpy(&g_cfg, config, sizeof g_cfg);
    program(path, sizeof path, name, sizeof name);
    name[24] = 0;
    ENTER();
    for (i = 0; i < MAX_SV; i++)
        if (S->sv[i].used && S->sv[i].pid == getpid()) break;
    if (i == MAX_SV) i = FIND(S->sv, MAX_SV, name);
    if (i < 0) {
        i = sv_add(name, path, "", "", 0, getpid());
        if (i < 0) return leave(-i);
    }
    S->sv[i].pid = getpid();
    g_sv = i;
    leave(0);
    if (!g_running) {
        g_stop = 0;
        if (pthread_create(&g_thread, NULL, deliver, NULL) != 0) return EG_ERR_FULL;
        g_running = 1;
    }
    return 0;
}
int _C_EgFinalize(void)
{
    if (g_running) {
        g_running = 0;
        g_stop = 1;
        if (pthread_equal(pthread_self(), g_thread)) pthread_detach(g_thread);
        else pthread_join(g_thread, NULL);
    }
    return 0;
}
int _C_EgSetRTCD(const char *name)
{
    if (bad_name(name, sizeof g_store - 1)) return EG_ERR_PARAM;
    pthread_mutex_lock(&g_mx);
    if (S) { munmap(S, store_bytes()); close(g_fd); S = NULL; g_fd = -1; }
    copy_str(g_store, sizeof g_store, name);
    pthread_mutex_unlock(&g_mx);
    return 0;
}
int _C__EgSysDefSetting(void *config)
{
    const uint32_t *c = config;     /* EDGESYSTEMCONFIG: 14 UInt32 */
    if (!c) return EG_ERR_PARAM;
    ENTER();
#define LIMIT(field, v, max) if (v) S->field = (v) < (max) ? (v) : (max)
    LIMIT(lim_ds, c[0], MAX_DS);
    LIMIT(lim_cl, c[2], MAX_CL);
    LIMIT(lim_sv, c[3], MAX_SV);
    LIMIT(lim_mb, c[4], MAX_MB);
    LIMIT(lim_trig, c[13], MAX_TRIG);
    return leave(0);
}

/* ---------------------------------------------------------------- tags */
static uint16_t type_size(uint16_t t)
{
    switch (t) {
    case 1: case 2: case 3: return 1;
    case 4: case 5: return 2;
    case 6: case 7: case 10: return 4;
    case 8: case 9: case 11: return 8;
    default: return 0;
    }
}
static int tag_new(const char *name, uint16_t type, uint16_t size, const char *source, const char *comment)
{
    int i;
    if (bad_name(name, 48) || (source && strlen(source) > 512) || size == 0) return -EG_ERR_PARAM;
    if (FIND(S->tag, MAX_TAGS, name) >= 0) return -EG_ERR_EXIST;
    i = FREE_SLOT(S->tag, MAX_TAGS, S->lim_tag);
    if (i < 0 || S->data_used + size > TAGDATA_SIZE) return -EG_ERR_FULL;
    memset(&S->tag[i], 0, sizeof S->tag[i]);
    copy_str(S->tag[i].name, sizeof S->tag[i].name, name);
    copy_str(S->tag[i].source, sizeof S->tag[i].source, source);
    copy_str(S->tag[i].comment, sizeof S->tag[i].comment, comment);
    S->tag[i].type = type;
    S->tag[i].size = size;
    S->tag[i].off = S->data_used;
    memset(S->data + S->data_used, 0, size);
    S->data_used += (size + 7) & ~7u;
    S->tag[i].used = 1;
    return i;
}
/* create, or link to an existing tag of the same type; the registered name goes back */
static int tag_link(const char *name, uint16_t type, uint16_t size, const char *source, const char *comment, void *buf, uint32_t bsize, uint16_t *isLink)
{
    int i;
    ENTER();
    i = FIND(S->tag, MAX_TAGS, name);
    if (i >= 0 && S->tag[i].type != type) return leave(EG_ERR_EXIST);
    if (isLink) *isLink = i >= 0;
    if (i < 0) i = tag_new(name, type, size, source, comment);
    if (i < 0) return leave(-i);
    if (buf && bsize) copy_str(buf, bsize, S->tag[i].name);
    return leave(0);
}
int _C_EgTagInit(uint32_t max)
{
    ENTER();
    S->lim_tag = max < MAX_TAGS ? max : MAX_TAGS;
    return leave(0);
}
int _C_EgTagCreate(const char *name, uint16_t type, uint16_t size, const char *source, const char *comment)
{
    int i;
    ENTER();
    i = tag_new(name, type, size ? size : type_size(type), source, comment);
    return leave(i < 0 ? -i : 0);
}
int _C_EgTagCreateEx(const char *name, uint16_t type, const char *source, const char *comment) { return _C_EgTagCreate(name, type, type_size(type), source, comment); }
int _C_EgTagCreateSp(const char *name, uint16_t type, const char *source, const char *comment, void *buf, uint32_t bsize, uint16_t *isLink)
{
    return tag_link(name, type, type_size(type), source, comment, buf, bsize, isLink);
}
int _C_EgTagCreateSegment(const char *name, uint16_t type, uint16_t size, const char *source, const char *comment, void *buf, uint32_t bsize, uint16_t *isLink)
{
    return tag_link(name, type, size, source, comment, buf, bsize, isLink);
}
int _C_EgTagInitSegment(void) { ENTER(); return leave(0); }
int _C_EgTagIsAliveSegment(const char *name) { ENTER(); return leave(FIND(S->tag, MAX_TAGS, name) < 0 ? EG_ERR_NOTFOUND : 0); }

/* a write to a trigger tag sends its service a message with the tag's name */
static void tag_written(int t)
{
    int i;
    char param[260];
    for (i = 0; i < MAX_TRIG; i++) {
        int sv = S->trig[i].sv, m;
        if (!S->trig[i].used || S->trig[i].tag != t || !S->sv[sv].used) continue;
        m = FIND(S->mb, MAX_MB, S->sv[sv].mbox);
        if (m < 0) continue;
        memset(param, 0, sizeof param);
        copy_str(param, sizeof param, S->tag[t].name);
        mb_put(m, g_sv >= 0 && S->sv[g_sv].used ? S->sv[g_sv].name : "RTCD", TRIGGER_MSG, param, sizeof param);
    }
}
static int tag_rw(int i, uint32_t off, void *buf, uint32_t size, int write)
{
    tag_t *t;
    uint32_t n;
    if (i < 0) return EG_ERR_NOTFOUND;
    t = &S->tag[i];
    if (!buf || off >= t->size) return EG_ERR_PARAM;
    n = size < t->size - off ? size : t->size - off;
    if (write) {
        memcpy(S->data + t->off + off, buf, n);
        tag_written(i);
    } else {
        memcpy(buf, S->data + t->off + off, n);
    }
    return 0;
}
static int tag_entry(void *entry)
{
    ptrdiff_t d = (char *)entry - (char *)S->tag;
    if (!entry || d < 0 || d % sizeof(tag_t) || d / sizeof(tag_t) >= MAX_TAGS || !S->tag[d / sizeof(tag_t)].used) return -1;
    return (int)(d / sizeof(tag_t));
}
#define TAG_IO(fn, slot, off, write) int fn { ENTER(); return leave(tag_rw(slot, off, buf, size, write)); }
TAG_IO(_C_EgTagWrite(const char *name, void *buf, uint16_t size), FIND(S->tag, MAX_TAGS, name), 0, 1)
TAG_IO(_C_EgTagRead(const char *name, void *buf, uint16_t size), FIND(S->tag, MAX_TAGS, name), 0, 0)
TAG_IO(_C_EgTagWriteByIndex(void *index, void *buf, uint16_t size), BY_INDEX(S->tag, MAX_TAGS, index), 0, 1)
TAG_IO(_C_EgTagReadByIndex(void *index, void *buf, uint16_t size), BY_INDEX(S->tag, MAX_TAGS, index), 0, 0)
TAG_IO(_C_EgTagWriteByEntry(void *entry, void *buf, uint16_t size), tag_entry(entry), 0, 1)
TAG_IO(_C_EgTagReadByEntry(void *entry, void *buf, uint16_t size), tag_entry(entry), 0, 0)
TAG_IO(_C_EgTagWriteSegment(const char *name, uint16_t off, void *buf, uint16_t size), FIND(S->tag, MAX_TAGS, name), off, 1)
TAG_IO(_C_EgTagReadSegment(const char *name, uint16_t off, void *buf, uint16_t size), FIND(S->tag, MAX_TAGS, name), off, 0)
TAG_IO(_C_EgTagWriteSegmentByIndex(void *index, uint16_t off, void *buf, uint16_t size), BY_INDEX(S->tag, MAX_TAGS, index), off, 1)
TAG_IO(_C_EgTagReadSegmentByIndex(void *index, uint16_t off, void *buf, uint16_t size), BY_INDEX(S->tag, MAX_TAGS, index), off, 0)
TAG_IO(_C_EgTagWriteSegmentByEntry(void *entry, uint16_t off, void *buf, uint16_t size), tag_entry(entry), off, 1)
TAG_IO(_C_EgTagReadSegmentByEntry(void *entry, uint16_t off, void *buf, uint16_t size), tag_entry(entry), off, 0)
int _C_EgTagReadString(const char *name, char *buf, uint16_t size)
{
    int i, r;
    ENTER();
    i = FIND(S->tag, MAX_TAGS, name);
    if (!buf || size == 0) return leave(EG_ERR_PARAM);
    r = tag_rw(i, 0, buf, size - 1, 0);
    if (r == 0) buf[size - 1 < S->tag[i].size ? size - 1 : S->tag[i].size] = 0;
    return leave(r);
}
int _C_EgTagWriteString(const char *name, const char *s)
{
    int i, r;
    ENTER();
    i = FIND(S->tag, MAX_TAGS, name);
    if (!s) return leave(EG_ERR_PARAM);
    r = tag_rw(i, 0, (void *)s, strlen(s) + 1, 1);
    return leave(r);
}
static uint64_t fnv(const char *s, uint64_t h)
{
    while (*s) { h ^= (uint8_t)*s++; h *= 1099511628211ull; }
    return h;
}
static int tag_prop(int i, const char *prop, void *buf, uint32_t size)
{
    tag_t *t;
    if (i < 0) return EG_ERR_NOTFOUND;
    t = &S->tag[i];
    if (!strcasecmp(prop, "Type")) return put_num(buf, size, &t->type, 2);
    if (!strcasecmp(prop, "Size")) return put_num(buf, size, &t->size, 2);
    if (!strcasecmp(prop, "Name")) return put_str(buf, size, t->name);
    if (!strcasecmp(prop, "Comment")) return put_str(buf, size, t->comment);
    if (!strcasecmp(prop, "Address") || !strcasecmp(prop, "Source")) return put_str(buf, size, t->source);
    if (!strcasecmp(prop, "Hash")) {
        uint64_t h[2] = { fnv(t->name, 14695981039346656037ull), fnv(t->name, 0x9e3779b97f4a7c15ull) };
        return put_num(buf, size, h, 16);
    }
    if (!strcasecmp(prop, "Entry")) { void *e = t; return put_num(buf, size, &e, sizeof e); }
    return EG_ERR_PARAM;
}
int _C_EgTagGetProperty(const char *name, const char *prop, void *buf, uint32_t size) { ENTER(); return leave(tag_prop(FIND(S->tag, MAX_TAGS, name), prop, buf, size)); }
int _C_EgTagGetPropertyByIndex(void *index, const char *prop, void *buf, uint32_t size) { ENTER(); return leave(tag_prop(BY_INDEX(S->tag, MAX_TAGS, index), prop, buf, size)); }
int _C_EgTagGetPropertyByEntry(void *entry, const char *prop, void *buf, uint32_t size) { ENTER(); return leave(tag_prop(tag_entry(entry), prop, buf, size)); }
int _C_EgTagGetCount(uint32_t *n) { ENTER(); return leave(COUNT(S->tag, MAX_TAGS, n)); }
int _C_EgTagGetEnum(void *buf, uint32_t size, uint32_t *n) { ENTER(); return leave(ENUM(S->tag, MAX_TAGS, buf, size, n)); }
int _C_EgTagSetDefaultValue(void)
{
    ENTER();
    memset(S->data, 0, S->data_used);
    return leave(0);
}
int _C_EgFW_AddTagTrigger(const char *name)
{
    int t, i;
    ENTER();
    t = FIND(S->tag, MAX_TAGS, name);
    if (t < 0) return leave(EG_ERR_NOTFOUND);
    if (g_sv < 0) return leave(EG_ERR_PARAM);
    i = FREE_SLOT(S->trig, MAX_TRIG, S->lim_trig);
    if (i < 0) return leave(EG_ERR_FULL);
    S->trig[i].tag = t;
    S->trig[i].sv = g_sv;
    S->trig[i].used = 1;
    return leave(0);
}

/* ---------------------------------------------------------------- datasets */
int _C_EgDatasetCreate(const char *name)
{
    int i;
    ENTER();
    if (bad_name(name, 32)) return leave(EG_ERR_PARAM);
    if (FIND(S->ds, MAX_DS, name) >= 0) return leave(EG_ERR_EXIST);
    i = FREE_SLOT(S->ds, MAX_DS, S->lim_ds);
    if (i < 0) return leave(EG_ERR_FULL);
    memset(&S->ds[i], 0, sizeof S->ds[i]);
    copy_str(S->ds[i].name, sizeof S->ds[i].name, name);
    S->ds[i].used = 1;
    return leave(0);
}
int _C_EgDatasetAddTag(const char *name, const char *tag)
{
    int d, t;
    ENTER();
    d = FIND(S->ds, MAX_DS, name);
    t = FIND(S->tag, MAX_TAGS, tag);
    if (d < 0 || t < 0) return leave(EG_ERR_NOTFOUND);
    if (S->ds[d].n >= DS_LINKS) return leave(EG_ERR_FULL);
    S->ds[d].tags[S->ds[d].n++] = t;
    return leave(0);
}
static uint32_t ds_size(int d)
{
    uint32_t i, n = 0;
    for (i = 0; i < S->ds[d].n; i++) n += S->tag[S->ds[d].tags[i]].size;
    return n;
}
int _C_EgDatasetGetSize(const char *name)
{
    int d;
    ENTER();
    d = FIND(S->ds, MAX_DS, name);
    return leave(d < 0 ? -EG_ERR_NOTFOUND : (int)ds_size(d));
}
/* the tags' data end to end, in the order they were added */
static int ds_binary(const char *name, uint8_t *buf, uint32_t size, int write)
{
    int d;
    uint32_t i, pos = 0;
    ENTER();
    d = FIND(S->ds, MAX_DS, name);
    if (d < 0) return leave(EG_ERR_NOTFOUND);
    if (!buf || size < ds_size(d)) return leave(EG_ERR_PARAM);
    for (i = 0; i < S->ds[d].n; i++) {
        tag_t *t = &S->tag[S->ds[d].tags[i]];
        if (write) memcpy(S->data + t->off, buf + pos, t->size);
        else memcpy(buf + pos, S->data + t->off, t->size);
        pos += t->size;
    }
    return leave(0);
}
int _C_EgDatasetSetBinary(const char *name, void *src, uint32_t size) { return ds_binary(name, src, size, 1); }
int _C_EgDatasetGetBinary(const char *name, void *dst, uint32_t size) { return ds_binary(name, dst, size, 0); }
static int ds_link(dslink_t *l, int d, uint32_t inst, uint32_t offset)
{
    int t;
    if (inst >= S->ds[d].n) return EG_ERR_NOTFOUND;
    t = S->ds[d].tags[inst];
    l->name = S->tag[t].name;
    l->tag = &S->tag[t];
    l->ds = &S->ds[d];
    l->inst = inst;
    l->offset = offset;
    return 0;
}
int _C_EgDatasetGetFirst(const char *name, void *link)
{
    int d;
    ENTER();
    d = FIND(S->ds, MAX_DS, name);
    if (d < 0 || !link) return leave(EG_ERR_NOTFOUND);
    return leave(ds_link(link, d, 0, 0));
}
int _C_EgDatasetGetNext(void *link)
{
    dslink_t *l = link;
    ptrdiff_t d;
    ENTER();
    d = l ? (ds_t *)l->ds - S->ds : -1;
    if (d < 0 || d >= MAX_DS || !S->ds[d].used || l->inst >= S->ds[d].n) return leave(EG_ERR_PARAM);
    return leave(ds_link(l, (int)d, l->inst + 1, l->offset + S->tag[S->ds[d].tags[l->inst]].size));
}
int _C_EgDatasetGetPropertyByIndex(void *index, const char *prop, void *buf, uint32_t size)
{
    int d;
    ENTER();
    d = BY_INDEX(S->ds, MAX_DS, index);
    if (d < 0) return leave(EG_ERR_NOTFOUND);
    if (!strcasecmp(prop, "ItemNum")) return leave(put_u32(buf, size, S->ds[d].n));
    if (!strcasecmp(prop, "Name")) return leave(put_str(buf, size, S->ds[d].name));
    return leave(EG_ERR_PARAM);
}
int _C_EgDatasetGetCount(uint32_t *n) { ENTER(); return leave(COUNT(S->ds, MAX_DS, n)); }
int _C_EgDatasetGetEnum(void *buf, uint32_t size, uint32_t *n) { ENTER(); return leave(ENUM(S->ds, MAX_DS, buf, size, n)); }

/* ---------------------------------------------------------------- collectors */
int _C_EgCollectorCreate(const char *name, const char *owner, uint32_t interval, uint8_t prio, uint32_t col, uint32_t row, const char *dsname)
{
    int i;
    ENTER();
    if (bad_name(name, 8) || (owner && strlen(owner) > 24) || (dsname && strlen(dsname) > 32)) return leave(EG_ERR_PARAM);
    if (FIND(S->cl, MAX_CL, name) >= 0) return leave(EG_ERR_EXIST);
    i = FREE_SLOT(S->cl, MAX_CL, S->lim_cl);
    if (i < 0) return leave(EG_ERR_FULL);
    memset(&S->cl[i], 0, sizeof S->cl[i]);
    copy_str(S->cl[i].name, sizeof S->cl[i].name, name);
    copy_str(S->cl[i].owner, sizeof S->cl[i].owner, owner);
    copy_str(S->cl[i].ds, sizeof S->cl[i].ds, dsname);
    S->cl[i].interval = interval;
    S->cl[i].prio = prio;
    S->cl[i].col = col;
    S->cl[i].row = row;
    S->cl[i].used = 1;
    return leave(0);
}
static int cl_prop(int i, const char *prop, void *buf, uint32_t size)
{
    if (i < 0) return EG_ERR_NOTFOUND;
    if (!strcasecmp(prop, "Interval")) return put_u32(buf, size, S->cl[i].interval);
    if (!strcasecmp(prop, "ColSize")) return put_u32(buf, size, S->cl[i].col);
    if (!strcasecmp(prop, "RowSize")) return put_u32(buf, size, S->cl[i].row);
    if (!strcasecmp(prop, "OwnerName")) return put_str(buf, size, S->cl[i].owner);
    if (!strcasecmp(prop, "DataSetName")) return put_str(buf, size, S->cl[i].ds);
    if (!strcasecmp(prop, "Priority")) return put_num(buf, size, &S->cl[i].prio, 1);
    if (!strcasecmp(prop, "Name")) return put_str(buf, size, S->cl[i].name);
    return EG_ERR_PARAM;
}
int _C_EgCollectorGetProperty(const char *name, const char *prop, void *buf, uint32_t size) { ENTER(); return leave(cl_prop(FIND(S->cl, MAX_CL, name), prop, buf, size)); }
int _C_EgCollectorGetPropertyByIndex(void *index, const char *prop, void *buf, uint32_t size) { ENTER(); return leave(cl_prop(BY_INDEX(S->cl, MAX_CL, index), prop, buf, size)); }
int _C_EgCollectorGetCount(uint32_t *n) { ENTER(); return leave(COUNT(S->cl, MAX_CL, n)); }
int _C_EgCollectorGetEnum(void *buf, uint32_t size, uint32_t *n) { ENTER(); return leave(ENUM(S->cl, MAX_CL, buf, size, n)); }

/* ---------------------------------------------------------------- time and addresses */
int _C_EgGetTime(void *p)
{
    struct { uint64_t time; uint16_t ms, us; } *ts = p;
    struct timeval tv;
    if (!ts) return EG_ERR_PARAM;
    gettimeofday(&tv, NULL);
    ts->time = tv.tv_sec;
    ts->ms = tv.tv_usec / 1000;
    ts->us = tv.tv_usec % 1000;
    return 0;
}
int _C_EgGetTimeVal(void *p)
{
    struct { uint64_t time; uint32_t us; } *tv = p;
    struct timeval now;
    if (!tv) return EG_ERR_PARAM;
    gettimeofday(&now, NULL);
    tv->time = now.tv_sec;
    tv->us = now.tv_usec;
    return 0;
}
/* an address is "offset:size[.bit]" */
char *_C_EgMakeAddress(int32_t offset, int16_t size, char *buf, uint32_t bsize)
{
    if (!buf || offset < 0 || size <= 0) return NULL;
    return (uint32_t)snprintf(buf, bsize, "%d:%d", offset, size) < bsize ? buf : NULL;
}
int _C_EgParseAddress(const char *fmt, int32_t *offset, uint32_t *size, int16_t *bit, uint8_t *typemode)
{
    int32_t o;
    uint32_t s;
    int16_t b = -1;
    int n = 0;
    if (!fmt || sscanf(fmt, "%d:%u%n", &o, &s, &n) != 2 || o < 0) return EG_ERR_PARAM;
    if (fmt[n] == '.' && (sscanf(fmt + n, ".%hd", &b) != 1 || b < 0 || b > 7)) return EG_ERR_PARAM;
    if (offset) *offset = o;
    if (size) *size = s;
    if (bit) *bit = b;
    if (typemode) *typemode = 0;
    return 0;
}
static int codec(uint8_t *dst, uint32_t dsize, const uint8_t *src, uint32_t ssize, const char *fmt, uint32_t *actual, int encode)
{
    int32_t off;
    uint32_t size;
    if (!dst || !src || _C_EgParseAddress(fmt, &off, &size, NULL, NULL)) return EG_ERR_PARAM;
    if (encode ? (uint64_t)off + size > dsize || size > ssize : (uint64_t)off + size > ssize || size > dsize) return EG_ERR_PARAM;
    if (encode) memcpy(dst + off, src, size);
    else memcpy(dst, src + off, size);
    if (actual) *actual = size;
    return 0;
}
int _C_EgDecode(void *dst, uint32_t dsize, void *src, uint32_t ssize, const char *fmt, uint32_t *actual) { return codec(dst, dsize, src, ssize, fmt, actual, 0); }
int _C_EgEncode(void *dst, uint32_t dsize, void *src, uint32_t ssize, const char *fmt, uint32_t *actual) { return codec(dst, dsize, src, ssize, fmt, actual, 1); }
