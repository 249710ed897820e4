/* Stand-in for Windows' winhttp.dll, built as libwinhttp.dll.so (the name .NET probes on Linux for
 * DllImport("winhttp.dll")). It has only the functions GameSocket (src/OnlineClient.cs) imports,
 * with the signatures of its DllImports: UTF-16 strings, 4-byte BOOL results, failures reported
 * through errno (what .NET reads on Unix for SetLastError=true). It speaks plain WebSocket over
 * TCP (ws://, RFC 6455): an HTTP/1.1 upgrade with Sec-WebSocket-Key, masked client frames, text,
 * binary, continuation, ping/pong and close. Secure requests (wss://) fail: no TLS here. */
#include <errno.h>
#include <netdb.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/random.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <fcntl.h>
#include <unistd.h>

typedef int BOOL;
/* Windows error codes, handed back as errno or as the WebSocket calls' result. */
enum { E_HANDLE = 6, E_PARAM = 87, E_TIMEOUT = 12002, E_INVALID_OPTION = 12009, E_NAME = 12007,
       E_STATE = 12019, E_CANNOT_CONNECT = 12029, E_CONNECTION = 12030, E_HEADER = 12150,
       E_RESPONSE = 12152, E_SECURE = 12175 };
enum { SESSION = 1, CONNECTION, REQUEST, WEBSOCKET };

typedef struct Handle {
    struct Handle *next;
    int kind, busy, closed, fd;
    char host[256], agent[128], *path, *headers;
    int port, secure, upgrade, status;
    int timeout_connect, timeout_send, timeout_receive;  /* milliseconds, <= 0: none */
    char key[32];                                        /* Sec-WebSocket-Key sent */
    unsigned char in[8192]; size_t in_pos, in_len;       /* bytes read, not yet used */
    pthread_mutex_t send_lock;
    int in_message, message_text, frame_fin, got_close, sending_fragments;
    uint64_t frame_left;
} Handle;

static pthread_mutex_t registry = PTHREAD_MUTEX_INITIALIZER;
static Handle *live;

static void *fail(int code) { errno = code; return NULL; }
static BOOL fail_bool(int code) { errno = code; return 0; }

static Handle *create(int kind) {
    Handle *h = calloc(1, sizeof *h);
    if (!h) return NULL;
    h->kind = kind; h->fd = -1;
    pthread_mutex_init(&h->send_lock, NULL);
    pthread_mutex_lock(&registry); h->next = live; live = h; pthread_mutex_unlock(&registry);
    return h;
}
static void destroy(Handle *h) {
    if (h->fd >= 0) close(h->fd);
    pthread_mutex_destroy(&h->send_lock);
    free(h->path); free(h->headers); free(h);
}
/* A handle is used only while registered and open; the busy count keeps it alive while a call
 * runs, so a close from another thread frees it when that call returns. */
static Handle *acquire(void *p, int kind) {
    Handle *h;
    pthread_mutex_lock(&registry);
    for (h = live; h && h != p; h = h->next) {}
    if (h && h->kind == kind && !h->closed) h->busy++; else h = NULL;
    pthread_mutex_unlock(&registry);
    return h;
}
static void release(Handle *h) {
    pthread_mutex_lock(&registry);
    int last = --h->busy == 0 && h->closed;
    pthread_mutex_unlock(&registry);
    if (last) destroy(h);
}

static char *utf8(const uint16_t *s, long count) {
    size_t n = 0, cap;
    if (!s) return NULL;
    if (count < 0) for (count = 0; s[count]; count++) {}
    cap = (size_t)count * 3 + 1;
    char *out = malloc(cap);
    if (!out) return NULL;
    for (long i = 0; i < count; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < count && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 63)); }
        else if (c < 0x10000) { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | (c >> 6 & 63)); out[n++] = (char)(0x80 | (c & 63)); }
        else { out[n++] = (char)(0xF0 | c >> 18); out[n++] = (char)(0x80 | (c >> 12 & 63)); out[n++] = (char)(0x80 | (c >> 6 & 63)); out[n++] = (char)(0x80 | (c & 63)); }
    }
    out[n] = 0;
    return out;
}
static void copy_utf8(char *to, size_t size, const uint16_t *s) {
    char *text = utf8(s, -1);
    snprintf(to, size, "%s", text ? text : "");
    free(text);
}

/* SHA-1 and base64, only for the Sec-WebSocket-Accept check. */
static void sha1(const unsigned char *data, size_t len, unsigned char out[20]) {
    uint32_t h[5] = {0x67452301, 0xEFCDAB89, 0x98BADCFE, 0x10325476, 0xC3D2E1F0};
    size_t total = (len + 9 + 63) / 64 * 64;
    unsigned char *m = calloc(total, 1);
    memcpy(m, data, len); m[len] = 0x80;
    for (int i = 0; i < 8; i++) m[total - 1 - i] = (unsigned char)((uint64_t)len * 8 >> (8 * i));
    for (size_t b = 0; b < total; b += 64) {
        uint32_t w[80], a = h[0], bb = h[1], c = h[2], d = h[3], e = h[4];
        for (int i = 0; i < 16; i++) w[i] = (uint32_t)m[b + 4 * i] << 24 | m[b + 4 * i + 1] << 16 | m[b + 4 * i + 2] << 8 | m[b + 4 * i + 3];
        for (int i = 16; i < 80; i++) { uint32_t x = w[i - 3] ^ w[i - 8] ^ w[i - 14] ^ w[i - 16]; w[i] = x << 1 | x >> 31; }
        for (int i = 0; i < 80; i++) {
            uint32_t f = i < 20 ? (bb & c) | (~bb & d) : i < 40 ? bb ^ c ^ d : i < 60 ? (bb & c) | (bb & d) | (c & d) : bb ^ c ^ d;
            uint32_t k = i < 20 ? 0x5A827999 : i < 40 ? 0x6ED9EBA1 : i < 60 ? 0x8F1BBCDC : 0xCA62C1D6;
            uint32_t t = (a << 5 | a >> 27) + f + e + k + w[i];
            e = d; d = c; c = bb << 30 | bb >> 2; bb = a; a = t;
        }
        h[0] += a; h[1] += bb; h[2] += c; h[3] += d; h[4] += e;
    }
    free(m);
    for (int i = 0; i < 20; i++) out[i] = (unsigned char)(h[i / 4] >> (24 - 8 * (i % 4)));
}
static void base64(const unsigned char *in, size_t len, char *out) {
    static const char t[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    for (size_t i = 0; i < len; i += 3) {
        uint32_t v = in[i] << 16 | (i + 1 < len ? in[i + 1] << 8 : 0) | (i + 2 < len ? in[i + 2] : 0);
        *out++ = t[v >> 18]; *out++ = t[v >> 12 & 63];
        *out++ = i + 1 < len ? t[v >> 6 & 63] : '='; *out++ = i + 2 < len ? t[v & 63] : '=';
    }
    *out = 0;
}

static void set_timeouts(int fd, int send_ms, int receive_ms) {
    struct timeval s = {send_ms > 0 ? send_ms / 1000 : 0, send_ms > 0 ? send_ms % 1000 * 1000 : 0};
    struct timeval r = {receive_ms > 0 ? receive_ms / 1000 : 0, receive_ms > 0 ? receive_ms % 1000 * 1000 : 0};
    setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &s, sizeof s);
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &r, sizeof r);
}
static int send_all(int fd, const void *data, size_t len) {
    const char *p = data;
    while (len > 0) {
        ssize_t n = send(fd, p, len, MSG_NOSIGNAL);
        if (n < 0 && errno == EINTR) continue;
        if (n <= 0) return -1;
        p += n; len -= (size_t)n;
    }
    return 0;
}
/* Reads exactly len bytes, first from what the handshake read ahead. */
static int read_exact(Handle *h, void *data, size_t len) {
    unsigned char *p = data;
    while (len > 0) {
        if (h->in_pos < h->in_len) {
            size_t n = h->in_len - h->in_pos < len ? h->in_len - h->in_pos : len;
            memcpy(p, h->in + h->in_pos, n); h->in_pos += n; p += n; len -= n;
            continue;
        }
        ssize_t n = recv(h->fd, p, len, 0);
        if (n < 0 && errno == EINTR) continue;
        if (n <= 0) return -1;
        p += n; len -= (size_t)n;
    }
    return 0;
}
/* Connects with a timeout; a refused or unreachable address fails at once. */
static int connect_to(const char *host, int port, int timeout_ms) {
    struct addrinfo hints = {0}, *list, *a;
    char service[16];
    int fd = -1;
    hints.ai_family = AF_UNSPEC; hints.ai_socktype = SOCK_STREAM;
    snprintf(service, sizeof service, "%d", port);
    if (getaddrinfo(host, service, &hints, &list) != 0) { errno = E_NAME; return -1; }
    errno = E_CANNOT_CONNECT;
    for (a = list; a && fd < 0; a = a->ai_next) {
        fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
        if (fd < 0) continue;
        int flags = fcntl(fd, F_GETFL, 0), error = 0;
        socklen_t size = sizeof error;
        fcntl(fd, F_SETFL, flags | O_NONBLOCK);
        if (connect(fd, a->ai_addr, a->ai_addrlen) != 0) {
            struct pollfd p = {fd, POLLOUT, 0};
            if (errno != EINPROGRESS || poll(&p, 1, timeout_ms > 0 ? timeout_ms : -1) != 1 ||
                getsockopt(fd, SOL_SOCKET, SO_ERROR, &error, &size) != 0 || error != 0) { close(fd); fd = -1; continue; }
        }
        fcntl(fd, F_SETFL, flags);
        int one = 1;
        setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    }
    freeaddrinfo(list);
    if (fd < 0) errno = E_CANNOT_CONNECT;
    return fd;
}

void *WinHttpOpen(const uint16_t *agent, uint32_t access, const uint16_t *proxy, const uint16_t *bypass, uint32_t flags) {
    (void)access; (void)proxy; (void)bypass; (void)flags;
    Handle *h = create(SESSION);
    if (!h) return fail(E_PARAM);
    copy_utf8(h->agent, sizeof h->agent, agent);
    return h;
}

BOOL WinHttpSetTimeouts(void *handle, int resolve, int connect_ms, int send_ms, int receive_ms) {
    (void)resolve;
    Handle *h = acquire(handle, SESSION);
    if (!h) h = acquire(handle, REQUEST);
    if (!h) return fail_bool(E_HANDLE);
    h->timeout_connect = connect_ms; h->timeout_send = send_ms; h->timeout_receive = receive_ms;
    release(h);
    return 1;
}

void *WinHttpConnect(void *session, const uint16_t *host, uint16_t port, uint32_t reserved) {
    (void)reserved;
    Handle *s = acquire(session, SESSION), *h;
    if (!s) return fail(E_HANDLE);
    if (!host || !(h = create(CONNECTION))) { release(s); return fail(E_PARAM); }
    copy_utf8(h->host, sizeof h->host, host);
    memcpy(h->agent, s->agent, sizeof h->agent);
    h->port = port;
    h->timeout_connect = s->timeout_connect; h->timeout_send = s->timeout_send; h->timeout_receive = s->timeout_receive;
    release(s);
    return h;
}

void *WinHttpOpenRequest(void *connection, const uint16_t *verb, const uint16_t *path, const uint16_t *version,
                         const uint16_t *referer, void *accept, uint32_t flags) {
    (void)version; (void)referer; (void)accept;
    Handle *c = acquire(connection, CONNECTION), *h;
    if (!c) return fail(E_HANDLE);
    char method[16];
    copy_utf8(method, sizeof method, verb);
    if ((method[0] && strcmp(method, "GET") != 0) || !(h = create(REQUEST))) { release(c); return fail(E_PARAM); }
    memcpy(h->host, c->host, sizeof h->host); memcpy(h->agent, c->agent, sizeof h->agent);
    h->secure = (flags & 0x00800000) != 0;  /* WINHTTP_FLAG_SECURE */
    h->port = c->port ? c->port : h->secure ? 443 : 80;
    h->timeout_connect = c->timeout_connect; h->timeout_send = c->timeout_send; h->timeout_receive = c->timeout_receive;
    h->path = path && path[0] ? utf8(path, -1) : strdup("/");
    release(c);
    return h;
}

BOOL WinHttpSetOption(void *request, uint32_t option, void *buffer, uint32_t length) {
    (void)buffer; (void)length;
    Handle *h = acquire(request, REQUEST);
    if (!h) return fail_bool(E_HANDLE);
    if (option != 114) { release(h); return fail_bool(E_INVALID_OPTION); }  /* only UPGRADE_TO_WEB_SOCKET */
    h->upgrade = 1;
    release(h);
    return 1;
}

BOOL WinHttpSendRequest(void *request, const uint16_t *headers, uint32_t headers_length, void *optional,
                        uint32_t optional_length, uint32_t total_length, void *context) {
    (void)context; (void)total_length;
    Handle *h = acquire(request, REQUEST);
    if (!h) return fail_bool(E_HANDLE);
    if (h->fd >= 0) { release(h); return fail_bool(E_STATE); }
    if (h->secure) { release(h); return fail_bool(E_SECURE); }
    int fd = connect_to(h->host, h->port, h->timeout_connect);
    if (fd < 0) { int e = errno; release(h); return fail_bool(e); }
    h->fd = fd;
    set_timeouts(fd, h->timeout_send, h->timeout_receive);
    char *extra = headers ? utf8(headers, headers_length == 0xFFFFFFFFu ? -1 : (long)headers_length) : NULL;
    char *text = malloc(1024 + strlen(h->path) + (extra ? strlen(extra) : 0));
    int n = sprintf(text, "GET %s HTTP/1.1\r\nHost: %s:%d\r\nUser-Agent: %s\r\n", h->path, h->host, h->port, h->agent);
    if (h->upgrade) {
        unsigned char nonce[16];
        if (getrandom(nonce, sizeof nonce, 0) != sizeof nonce) for (int i = 0; i < 16; i++) nonce[i] = (unsigned char)rand();
        base64(nonce, sizeof nonce, h->key);
        n += sprintf(text + n, "Upgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: %s\r\nSec-WebSocket-Version: 13\r\n", h->key);
    }
    if (extra && extra[0]) n += sprintf(text + n, "%s%s", extra, extra[strlen(extra) - 1] == '\n' ? "" : "\r\n");
    if (optional_length > 0) n += sprintf(text + n, "Content-Length: %u\r\n", optional_length);
    n += sprintf(text + n, "\r\n");
    int ok = send_all(fd, text, (size_t)n) == 0 && (optional_length == 0 || send_all(fd, optional, optional_length) == 0);
    free(extra); free(text);
    release(h);
    return ok ? 1 : fail_bool(E_CONNECTION);
}

/* Reads the response head; bytes after it stay in the buffer for the WebSocket. */
BOOL WinHttpReceiveResponse(void *request, void *reserved) {
    (void)reserved;
    Handle *h = acquire(request, REQUEST);
    if (!h) return fail_bool(E_HANDLE);
    if (h->fd < 0 || h->status) { release(h); return fail_bool(E_STATE); }
    char *end = NULL;
    while (!end) {
        if (h->in_len >= sizeof h->in - 1) { release(h); return fail_bool(E_RESPONSE); }
        ssize_t n = recv(h->fd, h->in + h->in_len, sizeof h->in - 1 - h->in_len, 0);
        if (n < 0 && errno == EINTR) continue;
        if (n <= 0) { int timeout = n < 0 && (errno == EAGAIN || errno == EWOULDBLOCK); release(h); return fail_bool(timeout ? E_TIMEOUT : E_CONNECTION); }
        h->in_len += (size_t)n; h->in[h->in_len] = 0;
        end = strstr((char *)h->in, "\r\n\r\n");
    }
    *end = 0;
    h->in_pos = (size_t)(end + 4 - (char *)h->in);
    int status = 0;
    if (sscanf((char *)h->in, "HTTP/1.%*d %d", &status) != 1 || status < 100) { release(h); return fail_bool(E_RESPONSE); }
    if (status == 101 && h->upgrade) {
        /* The server must answer SHA-1(key + GUID) in base64; anything else is not a WebSocket. */
        char accept[64] = "", expected[32], joined[96];
        unsigned char digest[20];
        for (char *line = strstr((char *)h->in, "\r\n"); line; line = strstr(line + 2, "\r\n"))
            if (strncasecmp(line + 2, "Sec-WebSocket-Accept:", 21) == 0) sscanf(line + 23, " %63[^\r\n ]", accept);
        snprintf(joined, sizeof joined, "%s258EAFA5-E914-47DA-95CA-C5AB0DC85B11", h->key);
        sha1((unsigned char *)joined, strlen(joined), digest);
        base64(digest, 20, expected);
        if (strcmp(accept, expected) != 0) { release(h); return fail_bool(E_RESPONSE); }
    }
    h->status = status;
    release(h);
    return 1;
}

BOOL WinHttpQueryHeaders(void *request, uint32_t info, const uint16_t *name, uint32_t *buffer, uint32_t *length, uint32_t *index) {
    (void)name; (void)index;
    Handle *h = acquire(request, REQUEST);
    if (!h) return fail_bool(E_HANDLE);
    int status = h->status;
    release(h);
    if (info != (19u | 0x20000000u)) return fail_bool(E_HEADER);  /* STATUS_CODE | FLAG_NUMBER */
    if (!status) return fail_bool(E_STATE);
    if (!buffer || !length || *length < 4) return fail_bool(E_PARAM);
    *buffer = (uint32_t)status; *length = 4;
    return 1;
}

/* The WebSocket handle takes the request's socket, read-ahead and timeouts (0: none). */
void *WinHttpWebSocketCompleteUpgrade(void *request, void *context) {
    (void)context;
    Handle *r = acquire(request, REQUEST), *h;
    if (!r) return fail(E_HANDLE);
    if (r->status != 101 || !r->upgrade || r->fd < 0 || !(h = create(WEBSOCKET))) { release(r); return fail(E_STATE); }
    pthread_mutex_lock(&registry);
    h->fd = r->fd; r->fd = -1;
    pthread_mutex_unlock(&registry);
    memcpy(h->in, r->in + r->in_pos, r->in_len - r->in_pos);
    h->in_len = r->in_len - r->in_pos;
    set_timeouts(h->fd, r->timeout_send, r->timeout_receive);
    release(r);
    return h;
}

static int send_frame(Handle *h, int opcode, int fin, const unsigned char *data, uint64_t len) {
    unsigned char head[14], mask[4], chunk[4096];
    size_t n = 2;
    if (getrandom(mask, 4, 0) != 4) for (int i = 0; i < 4; i++) mask[i] = (unsigned char)rand();
    head[0] = (unsigned char)((fin ? 0x80 : 0) | opcode);
    if (len < 126) head[1] = (unsigned char)(0x80 | len);
    else if (len < 65536) { head[1] = 0x80 | 126; head[2] = (unsigned char)(len >> 8); head[3] = (unsigned char)len; n = 4; }
    else { head[1] = 0x80 | 127; for (int i = 0; i < 8; i++) head[2 + i] = (unsigned char)(len >> (56 - 8 * i)); n = 10; }
    memcpy(head + n, mask, 4); n += 4;
    pthread_mutex_lock(&h->send_lock);
    int ok = send_all(h->fd, head, n) == 0;
    for (uint64_t at = 0; ok && at < len; at += sizeof chunk) {
        size_t part = len - at < sizeof chunk ? (size_t)(len - at) : sizeof chunk;
        for (size_t i = 0; i < part; i++) chunk[i] = data[at + i] ^ mask[(at + i) & 3];
        ok = send_all(h->fd, chunk, part) == 0;
    }
    pthread_mutex_unlock(&h->send_lock);
    return ok ? 0 : -1;
}

/* Buffer types: 0 binary message, 1 binary fragment, 2 UTF-8 message, 3 UTF-8 fragment. */
uint32_t WinHttpWebSocketSend(void *socket, uint32_t type, const unsigned char *buffer, uint32_t length) {
    Handle *h = acquire(socket, WEBSOCKET);
    if (!h) return E_HANDLE;
    if (type > 3 || (length && !buffer)) { release(h); return E_PARAM; }
    int opcode = h->sending_fragments ? 0 : type >= 2 ? 1 : 2, fin = type == 0 || type == 2;
    int result = send_frame(h, opcode, fin, buffer, length);
    h->sending_fragments = !fin;
    release(h);
    return result == 0 ? 0 : E_CONNECTION;
}

/* Returns a whole message when it fits the buffer, otherwise the pieces as fragment types, and 4
 * for a close frame (answered with a close frame). Pings are answered with pongs on the way. */
uint32_t WinHttpWebSocketReceive(void *socket, unsigned char *buffer, uint32_t length, uint32_t *read, uint32_t *type) {
    Handle *h = acquire(socket, WEBSOCKET);
    uint32_t got = 0, error = 0;
    if (!h) return E_HANDLE;
    if (h->got_close) { release(h); return E_STATE; }
    for (;;) {
        if (h->frame_left > 0) {
            uint32_t n = h->frame_left < length - got ? (uint32_t)h->frame_left : length - got;
            if (n == 0) { *read = got; *type = h->message_text ? 3 : 1; break; }
            if (read_exact(h, buffer + got, n) != 0) { error = E_CONNECTION; break; }
            got += n; h->frame_left -= n;
            continue;
        }
        if (h->in_message && h->frame_fin) {
            h->in_message = 0;
            *read = got; *type = h->message_text ? 2 : 0;
            break;
        }
        unsigned char head[2], ext[8], control[125];
        if (read_exact(h, head, 2) != 0) { error = E_CONNECTION; break; }
        int fin = head[0] >> 7, opcode = head[0] & 15;
        uint64_t len = head[1] & 127;
        if (head[1] & 0x80) { error = E_RESPONSE; break; }  /* a server never masks */
        if (len >= 126) {
            size_t size = len == 126 ? 2 : 8;
            if (read_exact(h, ext, size) != 0) { error = E_CONNECTION; break; }
            len = 0;
            for (size_t i = 0; i < size; i++) len = len << 8 | ext[i];
        }
        if (opcode >= 8) {
            if (len > 125 || !fin || read_exact(h, control, (size_t)len) != 0) { error = E_CONNECTION; break; }
            if (opcode == 9) send_frame(h, 10, 1, control, len);
            else if (opcode == 8) {
                send_frame(h, 8, 1, control, len < 2 ? len : 2);
                h->got_close = 1;
                *read = 0; *type = 4;
                break;
            }
            continue;
        }
        if ((opcode == 0) != (h->in_message != 0) || opcode > 2) { error = E_RESPONSE; break; }
        if (opcode) { h->in_message = 1; h->message_text = opcode == 1; }
        h->frame_fin = fin; h->frame_left = len;
    }
    release(h);
    return error;
}

/* Closing a handle that another thread is using (a blocked receive) shuts its socket down, so
 * that call ends with an error; the memory goes when the last call leaves. */
BOOL WinHttpCloseHandle(void *handle) {
    Handle **at, *h = NULL;
    pthread_mutex_lock(&registry);
    for (at = &live; *at; at = &(*at)->next)
        if (*at == handle) { h = *at; *at = h->next; break; }
    int last = 0;
    if (h) {
        h->closed = 1;
        if (h->fd >= 0) shutdown(h->fd, SHUT_RDWR);
        last = h->busy == 0;
    }
    pthread_mutex_unlock(&registry);
    if (!h) return fail_bool(E_HANDLE);
    if (last) destroy(h);
    return 1;
}
