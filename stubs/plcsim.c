/*
 * Stand-in for a PLC (a device): serves the MC protocol (binary 3E and 4E frames: batch read
 * and write in word and bit units) or FINS/TCP (node address handshake; memory area read,
 * write and multiple read) on a loopback address and port, over word memory per device or
 * area. Start values come on the command line and more on standard input, one a word:
 *   NAME ADDR [.BIT] [:l|:f|:d] = VALUE      e.g. D100=-5  M3=1  D102:l=70000  D104:f=1.5  CIO0.03=1
 * (:l 32-bit, :f float, :d double, low word first; bit devices of MC take bit numbers).
 * Each write that a client sends is printed.
 *   usage: plcsim mc|fins ADDRESS PORT [values...]
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <ctype.h>
#include <unistd.h>
#include <poll.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <sys/socket.h>

#define WORDS 65536
#define MAXCONN 16

typedef struct { const char *name; uint8_t mc, fins_word, fins_bit, bitdev; uint16_t *w; } area_t;
static area_t areas[] = {
    { "SM", 0x91, 0, 0, 1 }, { "SD", 0xA9, 0, 0, 0 }, { "X", 0x9C, 0, 0, 1 }, { "Y", 0x9D, 0, 0, 1 },
    { "M", 0x90, 0, 0, 1 }, { "L", 0x92, 0, 0, 1 }, { "F", 0x93, 0, 0, 1 }, { "V", 0x94, 0, 0, 1 },
    { "B", 0xA0, 0, 0, 1 }, { "D", 0xA8, 0x82, 0x02, 0 }, { "W", 0xB4, 0xB1, 0x31, 0 }, { "TS", 0xC1, 0, 0, 1 },
    { "TC", 0xC0, 0, 0, 1 }, { "TN", 0xC2, 0, 0, 0 }, { "STS", 0xC7, 0, 0, 1 }, { "STC", 0xC6, 0, 0, 1 },
    { "STN", 0xC8, 0, 0, 0 }, { "CS", 0xC4, 0, 0, 1 }, { "CC", 0xC3, 0, 0, 1 }, { "CN", 0xC5, 0, 0, 0 },
    { "SB", 0xA1, 0, 0, 1 }, { "SW", 0xB5, 0, 0, 0 }, { "S", 0x98, 0, 0, 1 }, { "DX", 0xA2, 0, 0, 1 },
    { "DY", 0xA3, 0, 0, 1 }, { "Z", 0xCC, 0, 0, 0 }, { "R", 0xAF, 0, 0, 0 }, { "ZR", 0xB0, 0, 0, 0 },
    { "CIO", 0, 0xB0, 0x30, 0 }, { "H", 0, 0xB2, 0x32, 0 }, { "A", 0, 0xB3, 0x33, 0 },
};
#define NAREAS (int)(sizeof areas / sizeof areas[0])
static int fins;        /* 1: FINS/TCP, 0: MC */

static area_t *area_by(const char *name, int code, int *bit)
{
    int i;
    for (i = 0; i < NAREAS; i++) {
        area_t *a = &areas[i];
        if (name ? (!strcmp(a->name, name) && (fins ? a->fins_word : a->mc)) :
            fins ? (code == a->fins_word || code == a->fins_bit) : code == a->mc) {
            if (bit) *bit = fins ? code == a->fins_bit : a->bitdev;
            if (!a->w) a->w = calloc(WORDS, 2);
            return a;
        }
    }
    return NULL;
}
static int get_bit(area_t *a, uint32_t n) { return n / 16 < WORDS ? (a->w[n / 16] >> (n % 16)) & 1 : 0; }
static void set_bit(area_t *a, uint32_t n, int v)
{
    if (n / 16 >= WORDS) return;
    if (v) a->w[n / 16] |= 1u << (n % 16);
    else a->w[n / 16] &= ~(1u << (n % 16));
}

/* NAME ADDR[.BIT][:type]=VALUE */
static int set_value(const char *spec)
{
    char name[8] = "", type = 'w';
    const char *p = spec, *eq = strchr(spec, '=');
    int n = 0, bit = -1, isbit;
    unsigned long addr;
    area_t *a;
    uint16_t words[4];
    int count = 1, i;
    while (isalpha((unsigned char)*p) && n < 7) name[n++] = *p++;
    addr = strtoul(p, (char **)&p, 10);
    if (*p == '.') bit = strtol(p + 1, (char **)&p, 10);
    if (*p == ':') type = p[1];
    a = area_by(name, 0, &isbit);
    if (!eq || !a || addr >= WORDS * (isbit ? 16ul : 1ul)) { fprintf(stderr, "bad value '%s'\n", spec); return -1; }
    if (bit >= 0 || isbit) {
        set_bit(a, bit >= 0 ? addr * 16 + bit : addr, atoi(eq + 1) != 0);
        return 0;
    }
    if (type == 'l') { uint32_t v = (uint32_t)strtoll(eq + 1, NULL, 0); memcpy(words, &v, 4); count = 2; }
    else if (type == 'f') { float v = strtof(eq + 1, NULL); memcpy(words, &v, 4); count = 2; }
    else if (type == 'd') { double v = strtod(eq + 1, NULL); memcpy(words, &v, 8); count = 4; }
    else words[0] = (uint16_t)strtol(eq + 1, NULL, 0);
    for (i = 0; i < count && addr + i < WORDS; i++) a->w[addr + i] = words[i];
    return 0;
}
static void print_write(const char *area, uint32_t addr, int bit, const uint16_t *w, int count, int bits)
{
    int i;
    if (bit >= 0) printf("%s write %s%u.%02d (%d bits):", fins ? "FINS" : "MC", area, addr, bit, count);
    else printf("%s write %s%u (%d %s):", fins ? "FINS" : "MC", area, addr, count, bits ? "bits" : "words");
    for (i = 0; i < count; i++) printf(bits ? " %u" : " 0x%04X", w[i]);
    printf("\n");
    fflush(stdout);
}

/* ---------------------------------------------------------------- MC */
/* handles one request frame; returns the response length */
static int mc_frame(const uint8_t *q, int sub, uint8_t *r)
{
    const uint8_t *d = q + sub + 7;      /* timer, command, subcommand, device data */
    int cmd = d[2] | d[3] << 8, sc = d[4] | d[5] << 8, bit, i, len = 0;
    uint32_t head = d[6] | d[7] << 8 | d[8] << 16, pts = d[10] | d[11] << 8;
    uint16_t end = 0, vals[960];
    area_t *a = area_by(NULL, d[9], &bit);
    uint8_t *out = r + sub + 9;
    memcpy(r, q, sub + 5);
    r[0] = q[0] | 0x80;
    if ((cmd != 0x0401 && cmd != 0x1401) || sc > 1 || pts == 0 || pts > 960) end = 0xC059;
    else if (!a) end = 0xC05C;
    else if (sc == 1 ? head + pts > WORDS * 16ul : (bit ? head % 16 || head / 16 + pts > WORDS : head + pts > WORDS)) end = 0xC056;
    else if (cmd == 0x0401 && sc == 1) {
        for (i = 0; i < (int)pts; i++) out[i / 2] = (i % 2 ? out[i / 2] | get_bit(a, head + i) : get_bit(a, head + i) << 4);
        len = (pts + 1) / 2;
    } else if (cmd == 0x0401) {
        for (i = 0; i < (int)pts; i++) { uint16_t v = a->w[(bit ? head / 16 : head) + i]; out[2 * i] = v; out[2 * i + 1] = v >> 8; }
        len = 2 * pts;
    } else if (sc == 1) {
        for (i = 0; i < (int)pts; i++) set_bit(a, head + i, vals[i] = (d[12 + i / 2] >> (i % 2 ? 0 : 4)) & 1);
        print_write(a->name, head, -1, vals, pts, 1);
    } else {
        for (i = 0; i < (int)pts; i++) a->w[(bit ? head / 16 : head) + i] = vals[i] = d[12 + 2 * i] | d[13 + 2 * i] << 8;
        print_write(a->name, head, -1, vals, pts, 0);
    }
    if (end) {                           /* error information: the request's header and command */
        memcpy(out, q + sub, 5);
        memcpy(out + 5, d + 2, 4);
        len = 9;
    }
    r[sub + 7] = end;
    r[sub + 8] = end >> 8;
    r[sub + 5] = (len + 2);
    r[sub + 6] = (len + 2) >> 8;
    return sub + 9 + len;
}
/* a complete frame in buf: its size, else 0 (or -1 when it is no MC frame) */
static int mc_size(const uint8_t *b, int n, int *sub)
{
    if (n < 1) return 0;
    if (b[0] != 0x50 && b[0] != 0x54) return -1;
    *sub = b[0] == 0x54 ? 6 : 2;
    if (n < *sub + 7) return 0;
    return *sub + 7 + (b[*sub + 5] | b[*sub + 6] << 8);
}

/* ---------------------------------------------------------------- FINS/TCP */
static uint32_t be32(const uint8_t *p) { return (uint32_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]; }
static void put32(uint8_t *p, uint32_t v) { p[0] = v >> 24; p[1] = v >> 16; p[2] = v >> 8; p[3] = v; }
static int fins_frame(const uint8_t *q, int n, uint8_t *r, int conn)
{
    const uint8_t *h = q + 16, *d = q + 28;
    int len = 0, bit, i, dn = n - 28;
    uint16_t end = 0, vals[1000];
    memcpy(r, "FINS", 4);
    put32(r + 12, 0);
    if (be32(q + 8) == 0) {              /* node address request: assign one when the client sent 0 */
        put32(r + 8, 1);
        put32(r + 16, be32(q + 16) ? be32(q + 16) : 10 + conn);
        put32(r + 20, 1);
        put32(r + 4, 16);
        return 24;
    }
    put32(r + 8, 2);
    r[16] = 0xC0; r[17] = 0; r[18] = 2;
    r[19] = h[6]; r[20] = h[7]; r[21] = h[8]; r[22] = h[3]; r[23] = h[4]; r[24] = h[5]; r[25] = h[9];
    r[26] = h[10]; r[27] = h[11];
    if (dn < 0) end = 0x1001;
    else if (h[10] == 1 && (h[11] == 1 || h[11] == 2) && dn >= 6) {
        area_t *a = area_by(NULL, d[0], &bit);
        uint32_t addr = d[1] << 8 | d[2], b = d[3], cnt = d[4] << 8 | d[5];
        if (!a) end = 0x1101;
        else if (cnt == 0 || cnt > 999 || b > 15 || (bit ? addr * 16 + b + cnt > WORDS * 16ul : addr + cnt > WORDS)) end = 0x1103;
        else if (h[11] == 2 && dn < 6 + (int)cnt * (bit ? 1 : 2)) end = 0x1002;
        else for (i = 0; i < (int)cnt; i++) {
            if (h[11] == 1 && bit) r[30 + len++] = get_bit(a, addr * 16 + b + i);
            else if (h[11] == 1) { r[30 + len++] = a->w[addr + i] >> 8; r[30 + len++] = a->w[addr + i]; }
            else if (bit) set_bit(a, addr * 16 + b + i, vals[i] = d[6 + i] != 0);
            else a->w[addr + i] = vals[i] = d[6 + 2 * i] << 8 | d[7 + 2 * i];
        }
        if (!end && h[11] == 2) print_write(a->name, addr, bit ? (int)b : -1, vals, cnt, bit);
    } else if (h[10] == 1 && h[11] == 4) {
        for (i = 0; i + 4 <= dn && !end; i += 4) {
            area_t *a = area_by(NULL, d[i], &bit);
            uint32_t addr = d[i + 1] << 8 | d[i + 2];
            if (!a) end = 0x1101;
            else if (d[i + 3] > 15 || (bit ? addr * 16 + d[i + 3] >= WORDS * 16ul : addr >= WORDS)) end = 0x1103;
            else {
                r[30 + len++] = d[i];
                if (bit) r[30 + len++] = get_bit(a, addr * 16 + d[i + 3]);
                else { r[30 + len++] = a->w[addr] >> 8; r[30 + len++] = a->w[addr]; }
            }
        }
    } else end = 0x0401;
    if (end) len = 0;
    r[28] = end >> 8;
    r[29] = end;
    put32(r + 4, 22 + len);
    return 30 + len;
}

/* ---------------------------------------------------------------- server */
int main(int argc, char **argv)
{
    struct pollfd pf[MAXCONN + 2];
    static uint8_t buf[MAXCONN + 2][8192], resp[8192];
    int fill[MAXCONN + 2] = { 0 }, nfd = 2, i, one = 1, lsock;
    struct sockaddr_in sa;
    if (argc < 4 || (strcmp(argv[1], "mc") && strcmp(argv[1], "fins"))) {
        fprintf(stderr, "usage: plcsim mc|fins ADDRESS PORT [NAME ADDR[.BIT][:l|:f|:d]=VALUE ...]\n");
        return 2;
    }
    fins = !strcmp(argv[1], "fins");
    for (i = 4; i < argc; i++) set_value(argv[i]);
    lsock = socket(AF_INET, SOCK_STREAM, 0);
    setsockopt(lsock, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    memset(&sa, 0, sizeof sa);
    sa.sin_family = AF_INET;
    sa.sin_port = htons(atoi(argv[3]));
    if (inet_pton(AF_INET, argv[2], &sa.sin_addr) != 1 || bind(lsock, (struct sockaddr *)&sa, sizeof sa) || listen(lsock, 8)) {
        perror("plcsim");
        return 1;
    }
    printf("%s PLC on %s:%s\n", fins ? "FINS/TCP" : "MC", argv[2], argv[3]);
    fflush(stdout);
    pf[0].fd = lsock; pf[0].events = POLLIN;
    pf[1].fd = 0; pf[1].events = POLLIN;
    for (;;) {
        if (poll(pf, nfd, -1) < 0) continue;
        if (pf[0].revents & POLLIN) {
            int c = accept(lsock, NULL, NULL);
            if (c >= 0 && nfd < MAXCONN + 2) { pf[nfd].fd = c; pf[nfd].events = POLLIN; fill[nfd++] = 0; }
            else if (c >= 0) close(c);
        }
        if (pf[1].fd >= 0 && pf[1].revents & (POLLIN | POLLHUP)) {
            char line[256], *tok;
            ssize_t n = read(0, line, sizeof line - 1);
            if (n <= 0) pf[1].fd = -1;   /* standard input closed: serve on */
            else {
                line[n] = 0;
                for (tok = strtok(line, " \t\r\n"); tok; tok = strtok(NULL, " \t\r\n")) set_value(tok);
            }
        }
        for (i = 2; i < nfd; i++) {
            ssize_t n;
            int size, sub = 0, drop = 0;
            if (!(pf[i].revents & (POLLIN | POLLHUP | POLLERR))) continue;
            n = read(pf[i].fd, buf[i] + fill[i], sizeof buf[i] - fill[i]);
            if (n <= 0) drop = 1;
            else fill[i] += n;
            while (!drop) {
                if (fins) size = fill[i] < 8 ? 0 : memcmp(buf[i], "FINS", 4) ? -1 : 8 + (int)be32(buf[i] + 4);
                else size = mc_size(buf[i], fill[i], &sub);
                if (size < 0 || size > (int)sizeof buf[i]) { drop = 1; break; }
                if (size == 0 || fill[i] < size) break;
                n = fins ? fins_frame(buf[i], size, resp, i) : mc_frame(buf[i], sub, resp);
                if (write(pf[i].fd, resp, n) != n) drop = 1;
                memmove(buf[i], buf[i] + size, fill[i] - size);
                fill[i] -= size;
            }
            if (drop) {
                close(pf[i].fd);
                pf[i] = pf[nfd - 1];
                fill[i] = fill[nfd - 1];
                memcpy(buf[i], buf[nfd - 1], fill[i]);
                nfd--;
                i--;
            }
        }
    }
}
