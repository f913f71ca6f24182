/* Stand-in for Windows' rasapi32.dll (Remote Access Service) on this host: only the functions the client imports. Mono ignores PreserveSig=false, so each return value is the managed return value. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <stdlib.h>
#include <pthread.h>
#include <unistd.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_BUFFER_TOO_SMALL 603
#define ERROR_CANNOT_OPEN_PHONEBOOK 621
#define ERROR_CANNOT_FIND_PHONEBOOK_ENTRY 623
#define RASCS_Connected 0x2000
#define MAX_CONNECTIONS 64
#define ENTRY_NAME_LEN 257
#define ADDRESS_LEN 16

typedef uint16_t wchar16;
typedef uint32_t (*RasDialFunc2)(uintptr_t callbackId, uint32_t subEntry, void *connection, uint32_t message, int32_t state, uint32_t error, uint32_t extendedError);

struct connection
{
    int live;
    RasDialFunc2 notifier;
    uintptr_t callbackId;
    char server[256];
};

static struct connection connections[MAX_CONNECTIONS + 1];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void to_utf8(const wchar16 *text, size_t max, char *out, size_t outSize)
{
    size_t n = 0;
    for (size_t i = 0; i < max && text[i] != 0 && n + 1 < outSize; i++)
        out[n++] = text[i] < 0x80 ? (char)text[i] : '?';
    out[n] = 0;
}

static void to_utf16(const char *text, wchar16 *out, size_t max)
{
    size_t i = 0;
    for (; text[i] != 0 && i + 1 < max; i++)
        out[i] = (unsigned char)text[i];
    out[i] = 0;
}

static struct connection *find(void *handle)
{
    uintptr_t id = (uintptr_t)handle;
    if (id == 0 || id > MAX_CONNECTIONS || !connections[id].live)
        return NULL;
    return &connections[id];
}

/* Finds "[entry]" in the phonebook; copies its PhoneNumber into server. Returns 0, or an error. */
static int lookup_entry(const char *phonebook, const char *entry, char *server, size_t serverSize)
{
    FILE *file = fopen(phonebook, "r");
    char line[1024], header[ENTRY_NAME_LEN + 3];
    int found = 0;
    if (file == NULL)
        return ERROR_CANNOT_OPEN_PHONEBOOK;
    snprintf(header, sizeof header, "[%s]", entry);
    server[0] = 0;
    while (fgets(line, sizeof line, file) != NULL)
    {
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '[')
        {
            if (found)
                break;
            found = strcmp(line, header) == 0;
        }
        else if (found && strncmp(line, "PhoneNumber=", 12) == 0)
        {
            snprintf(server, serverSize, "%s", line + 12);
        }
    }
    fclose(file);
    return found ? 0 : ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
}

/* Reports the dial's progress to the notifier, as the system does on its own thread. */
static void *dial_thread(void *arg)
{
    uintptr_t id = (uintptr_t)arg;
    static const int32_t states[] = { 0, 1, 2, 3, 4, 5, 14, RASCS_Connected };
    for (size_t i = 0; i < sizeof states / sizeof states[0]; i++)
    {
        usleep(100000);
        pthread_mutex_lock(&lock);
        struct connection copy = connections[id];
        pthread_mutex_unlock(&lock);
        if (!copy.live)
            break;
        if (copy.notifier(copy.callbackId, 0, (void *)id, 0xCCCD, states[i], 0, 0) == 0)
            break;
    }
    return NULL;
}

uint32_t RasDial(void *extensions, const wchar16 *phonebook, void *dialParams, uint32_t notifierType, void *notifier, void **connection)
{
    char path[4096], entry[ENTRY_NAME_LEN], server[256];
    uintptr_t id;
    pthread_t thread;
    int result;
    (void)extensions;
    *connection = NULL;
    if (phonebook == NULL || dialParams == NULL || notifierType != 2 || notifier == NULL)
        return ERROR_INVALID_PARAMETER;
    to_utf8(phonebook, sizeof path, path, sizeof path);
    /* RASDIALPARAMSW: a DWORD size, then the entry name. */
    to_utf8((const wchar16 *)((char *)dialParams + 4), ENTRY_NAME_LEN, entry, sizeof entry);
    result = lookup_entry(path, entry, server, sizeof server);
    if (result != 0)
        return result;
    pthread_mutex_lock(&lock);
    for (id = 1; id <= MAX_CONNECTIONS && connections[id].live; id++)
        ;
    if (id > MAX_CONNECTIONS)
    {
        pthread_mutex_unlock(&lock);
        return ERROR_INVALID_HANDLE;
    }
    connections[id].live = 1;
    connections[id].notifier = (RasDialFunc2)notifier;
    connections[id].callbackId = *(uintptr_t *)((char *)dialParams + 2104);
    snprintf(connections[id].server, sizeof connections[id].server, "%s", server);
    pthread_mutex_unlock(&lock);
    *connection = (void *)id;
    pthread_create(&thread, NULL, dial_thread, (void *)id);
    pthread_detach(thread);
    return 0;
}

uint32_t RasHangUp(void *connection)
{
    uint32_t result = ERROR_INVALID_HANDLE;
    pthread_mutex_lock(&lock);
    struct connection *conn = find(connection);
    if (conn != NULL)
    {
        conn->live = 0;
        result = 0;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

uint32_t RasConnectionNotification(void *connection, void *event, uint32_t flags)
{
    uint32_t result;
    (void)event;
    (void)flags;
    pthread_mutex_lock(&lock);
    result = find(connection) != NULL ? 0 : ERROR_INVALID_HANDLE;
    pthread_mutex_unlock(&lock);
    return result;
}

uint32_t RasGetErrorString(uint32_t error, wchar16 *buffer, uint32_t size)
{
    char text[128];
    if (buffer == NULL || size == 0)
        return ERROR_INVALID_PARAMETER;
    switch (error)
    {
    case ERROR_CANNOT_OPEN_PHONEBOOK: snprintf(text, sizeof text, "The phonebook file could not be opened."); break;
    case ERROR_CANNOT_FIND_PHONEBOOK_ENTRY: snprintf(text, sizeof text, "The phonebook entry does not exist."); break;
    case 691: snprintf(text, sizeof text, "The user name or password is not valid."); break;
    default: snprintf(text, sizeof text, "Remote access error %u.", error); break;
    }
    if (strlen(text) + 1 > size)
        return ERROR_BUFFER_TOO_SMALL;
    to_utf16(text, buffer, size);
    return 0;
}

/* Fills RASPPPIPW: size, error, client address, server address (the entry's PhoneNumber), options. */
uint32_t RasGetProjectionInfo(void *connection, uint32_t projection, void *info, uintptr_t *size)
{
    const uint32_t needed = 80;
    char client[ADDRESS_LEN];
    struct connection copy;
    pthread_mutex_lock(&lock);
    struct connection *conn = find(connection);
    if (conn != NULL)
        copy = *conn;
    pthread_mutex_unlock(&lock);
    if (conn == NULL)
        return ERROR_INVALID_HANDLE;
    if (projection != 0x8021 || info == NULL)
        return ERROR_INVALID_PARAMETER;
    if (*size < needed)
    {
        *size = needed;
        return ERROR_BUFFER_TOO_SMALL;
    }
    memset(info, 0, needed);
    *(uint32_t *)info = needed;
    snprintf(client, sizeof client, "10.255.0.%u", (unsigned)(uintptr_t)connection);
    to_utf16(client, (wchar16 *)((char *)info + 8), ADDRESS_LEN);
    to_utf16(copy.server, (wchar16 *)((char *)info + 40), ADDRESS_LEN);
    return 0;
}
