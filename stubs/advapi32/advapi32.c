/*
 * Stand-in for Windows' advapi32.dll on Linux under Mono: the three registry calls that
 * FollowerCore's RegistryUtils P/Invokes (RegOpenKeyEx, RegNotifyChangeKeyValue, RegCloseKey),
 * over Mono's registry store ($MONO_REGISTRY_PATH or /etc/mono/registry, then LocalMachine/,
 * key folders in lower case), watched with inotify. Returns Win32 error codes.
 * Build: gcc -shared -fPIC -o libadvapi32.so advapi32.c -ldl -lpthread
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/eventfd.h>
#include <sys/inotify.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define HKEY_LOCAL_MACHINE ((int32_t)0x80000002)

/* Values rewritten, a subkey added or removed; a value file only once it is written whole. */
#define WATCH_MASK (IN_CLOSE_WRITE | IN_MOVED_TO | IN_MOVED_FROM | IN_CREATE | IN_DELETE)

typedef struct {
    int inotify_fd;   /* watches the key's folder while the key is open */
    int cancel_fd;    /* RegCloseKey ends a pending watch through it */
    int watching;
    pthread_t thread;
    intptr_t event;
} reg_key;

#define MONO_FN(ret, name, ...) ret (*name)(__VA_ARGS__) = (ret (*)(__VA_ARGS__))dlsym(RTLD_DEFAULT, #name)

/* Sets a managed wait handle from this native thread through the Mono runtime that loaded us. */
static void signal_event(intptr_t event)
{
    MONO_FN(void *, mono_get_root_domain, void);
    MONO_FN(void *, mono_thread_attach, void *);
    MONO_FN(void, mono_thread_detach, void *);
    MONO_FN(void *, mono_get_corlib, void);
    MONO_FN(void *, mono_class_from_name, void *, const char *, const char *);
    MONO_FN(void *, mono_class_get_method_from_name, void *, const char *, int);
    MONO_FN(void *, mono_runtime_invoke, void *, void *, void **, void **);

    void *thread = mono_thread_attach(mono_get_root_domain());
    void *klass = mono_class_from_name(mono_get_corlib(), "System.Threading", "NativeEventCalls");
    void *method = mono_class_get_method_from_name(klass, "SetEvent_internal", 1);
    void *args[1] = { &event };
    mono_runtime_invoke(method, NULL, args, NULL);
    mono_thread_detach(thread);
}

/* True when the queued inotify events hold a change that counts; a new file alone does not. */
static int changed(int fd)
{
    char buf[4096] __attribute__((aligned(__alignof__(struct inotify_event))));
    int found = 0;
    ssize_t len;
    while ((len = read(fd, buf, sizeof buf)) > 0) {
        for (char *p = buf; p < buf + len; p += sizeof(struct inotify_event) + ((struct inotify_event *)p)->len) {
            uint32_t mask = ((struct inotify_event *)p)->mask;
            if ((mask & ~IN_ISDIR) != IN_CREATE || (mask & IN_ISDIR))
                found = 1;
        }
    }
    return found;
}

static void *watch_thread(void *arg)
{
    reg_key *key = arg;
    struct pollfd fds[2] = { { key->inotify_fd, POLLIN, 0 }, { key->cancel_fd, POLLIN, 0 } };
    for (;;) {
        if (poll(fds, 2, -1) < 0)
            continue;
        if (fds[1].revents)
            return NULL;
        if (changed(key->inotify_fd)) {
            signal_event(key->event);
            return NULL;
        }
    }
}

int RegOpenKeyEx(intptr_t hKey, const char *subKey, uint32_t options, int32_t samDesired, intptr_t *phkResult)
{
    const char *root = getenv("MONO_REGISTRY_PATH");
    char path[4096];
    struct stat st;
    reg_key *key;
    int n;

    if ((int32_t)hKey != HKEY_LOCAL_MACHINE)
        return ERROR_INVALID_HANDLE;
    n = snprintf(path, sizeof path, "%s/LocalMachine/", root ? root : "/etc/mono/registry");
    for (const char *s = subKey ? subKey : ""; *s && n < (int)sizeof path - 1; s++)
        path[n++] = *s == '\\' ? '/' : (char)tolower((unsigned char)*s);
    path[n] = 0;
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
        return ERROR_FILE_NOT_FOUND;

    key = calloc(1, sizeof *key);
    if (!key)
        return ERROR_NOT_ENOUGH_MEMORY;
    key->inotify_fd = inotify_init1(IN_NONBLOCK | IN_CLOEXEC);
    key->cancel_fd = eventfd(0, EFD_CLOEXEC);
    if (key->inotify_fd < 0 || key->cancel_fd < 0 || inotify_add_watch(key->inotify_fd, path, WATCH_MASK) < 0) {
        close(key->inotify_fd);
        close(key->cancel_fd);
        free(key);
        return ERROR_FILE_NOT_FOUND;
    }
    *phkResult = (intptr_t)key;
    return ERROR_SUCCESS;
}

/* Asynchronous: signals hEvent once, on the first change after this call. */
int RegNotifyChangeKeyValue(intptr_t hKey, int32_t bWatchSubtree, int32_t dwNotifyFilter, intptr_t hEvent, int32_t fAsynchronous)
{
    reg_key *key = (reg_key *)hKey;
    if (!key)
        return ERROR_INVALID_HANDLE;
    if (key->watching)
        pthread_join(key->thread, NULL);
    key->event = hEvent;
    key->watching = pthread_create(&key->thread, NULL, watch_thread, key) == 0;
    return key->watching ? ERROR_SUCCESS : ERROR_NOT_ENOUGH_MEMORY;
}

/* Ends a pending watch without signalling and frees the key. */
int RegCloseKey(intptr_t hKey)
{
    reg_key *key = (reg_key *)hKey;
    uint64_t one = 1;
    if (!key)
        return ERROR_INVALID_HANDLE;
    if (key->watching) {
        if (write(key->cancel_fd, &one, sizeof one) < 0)
            perror("RegCloseKey");
        pthread_join(key->thread, NULL);
    }
    close(key->inotify_fd);
    close(key->cancel_fd);
    free(key);
    return ERROR_SUCCESS;
}
