/*
 * Stand-in for the Windows libraries and device drivers that the code calls through DllImport
 * (kernel32.dll, Kernel32.dll, Shlwapi.dll, UsbUtil.dll, PtPrintDll.dll), for Linux. It holds only
 * the entry points that the code calls. A handle is a file descriptor and a device is any path
 * that opens for reading and writing, such as a pseudo-terminal.
 */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

/* How long ReadFile waits for data before it reports a read of 0 bytes. */
#define READ_WAIT_MS 200
/* The reply buffer that the callers of Send_Print_read_Cmd1 allocate. */
#define PRINT_REPLY_SIZE 100

static int wait_for(int fd, short events, int timeout_ms)
{
    struct pollfd pfd = { fd, events, 0 };
    int ready;
    do
    {
        ready = poll(&pfd, 1, timeout_ms);
    } while (ready < 0 && errno == EINTR);
    return ready;
}

/* Writes all of data, each part waiting up to timeout_ms; gives the count written, or -1. */
static int write_all(int fd, const uint8_t *data, uint32_t len, int timeout_ms)
{
    uint32_t done = 0;
    while (done < len)
    {
        if (wait_for(fd, POLLOUT, timeout_ms) <= 0)
            break;
        ssize_t n = write(fd, data + done, len - done);
        if (n < 0)
        {
            if (errno == EINTR || errno == EAGAIN)
                continue;
            return -1;
        }
        done += (uint32_t)n;
    }
    return (int)done;
}

/* Reads what arrives within timeout_ms, up to len bytes; gives the count, 0 on timeout, or -1. */
static int read_within(int fd, uint8_t *data, uint32_t len, int timeout_ms)
{
    int ready = wait_for(fd, POLLIN, timeout_ms);
    if (ready <= 0)
        return ready;
    ssize_t n = read(fd, data, len);
    return (int)n;
}

/* UTF-16 path to a UTF-8 string that the caller frees. */
static char *utf16_to_utf8(const uint16_t *text)
{
    size_t length = 0;
    while (text[length])
        length++;
    char *out = malloc(length * 3 + 1);
    char *p = out;
    for (size_t i = 0; i < length; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80)
        {
            *p++ = (char)c;
        }
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

static int open_device(const char *path)
{
    return open(path, O_RDWR | O_NOCTTY);
}

/* kernel32.dll */

intptr_t CreateFile(const uint16_t *fileName, uint32_t desiredAccess, uint32_t shareMode,
                    uint32_t securityAttributes, uint32_t creationDisposition,
                    uint32_t flagsAndAttributes, int32_t templateFile)
{
    char *path = utf16_to_utf8(fileName);
    int fd = open_device(path);
    int error = errno;
    free(path);
    errno = error;
    return fd;
}

int32_t ReadFile(intptr_t file, void *buffer, int32_t count, int32_t *countRead, int32_t overlapped)
{
    int n = read_within((int)file, buffer, (uint32_t)count, READ_WAIT_MS);
    if (n < 0)
        return 0;
    *countRead = n;
    return 1;
}

int32_t WriteFile(intptr_t file, const uint8_t *buffer, uint32_t count, uint32_t *countWritten, void *overlapped)
{
    int n = write_all((int)file, buffer, count, -1);
    if (n < 0)
        return 0;
    *countWritten = (uint32_t)n;
    return n == (int)count;
}

int32_t CloseHandle(intptr_t handle)
{
    return close((int)handle) == 0;
}

/* The state a thread asked for with ES_CONTINUOUS; other calls leave it as it is. */
#define ES_CONTINUOUS 0x80000000u
static __thread uint32_t execution_state = ES_CONTINUOUS;

uint32_t SetThreadExecutionState(uint32_t flags)
{
    uint32_t previous = execution_state;
    if (flags & ES_CONTINUOUS)
        execution_state = flags;
    return previous;
}

/* Shlwapi.dll: digit runs compare as numbers, other characters ignoring ASCII case. */

static int is_digit(uint16_t c)
{
    return c >= '0' && c <= '9';
}

static uint16_t lower(uint16_t c)
{
    return c >= 'A' && c <= 'Z' ? c + ('a' - 'A') : c;
}

int32_t StrCmpLogicalW(const uint16_t *a, const uint16_t *b)
{
    while (*a && *b)
    {
        if (is_digit(*a) && is_digit(*b))
        {
            while (*a == '0')
                a++;
            while (*b == '0')
                b++;
            const uint16_t *endA = a;
            const uint16_t *endB = b;
            while (is_digit(*endA))
                endA++;
            while (is_digit(*endB))
                endB++;
            if (endA - a != endB - b)
                return endA - a < endB - b ? -1 : 1;
            for (; a < endA; a++, b++)
            {
                if (*a != *b)
                    return *a < *b ? -1 : 1;
            }
            continue;
        }
        uint16_t ca = lower(*a);
        uint16_t cb = lower(*b);
        if (ca != cb)
            return ca < cb ? -1 : 1;
        a++;
        b++;
    }
    return *a ? 1 : (*b ? -1 : 0);
}

/* UsbUtil.dll: reads and writes on an open handle, each within its timeout. */

int32_t Write(intptr_t handle, const uint8_t *data, uint32_t len, uint32_t timeout)
{
    return write_all((int)handle, data, len, (int)timeout);
}

int32_t Read(intptr_t handle, uint8_t *data, uint32_t len, uint32_t timeout)
{
    return read_within((int)handle, data, len, (int)timeout);
}

/* PtPrintDll.dll: each call opens the device by path, sends the document and closes it. */

int32_t Send_Print_write_Cmd(const uint8_t *printDoc, const char *path, uint32_t len)
{
    int fd = open_device(path);
    if (fd < 0)
        return 0;
    int n = write_all(fd, printDoc, len, -1);
    close(fd);
    return n == (int)len;
}

/* Sends the document, then waits up to overtime ms for a reply; true when a reply came. */
int32_t Send_Print_read_Cmd1(const uint8_t *printDoc, const char *path, uint32_t len,
                             uint8_t *output, uint32_t overtime)
{
    int fd = open_device(path);
    if (fd < 0)
        return 0;
    int n = write_all(fd, printDoc, len, (int)overtime);
    int reply = n == (int)len ? read_within(fd, output, PRINT_REPLY_SIZE, (int)overtime) : -1;
    close(fd);
    return reply > 0;
}
