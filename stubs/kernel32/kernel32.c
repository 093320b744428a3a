/*
 * Stand-in for kernel32.dll's named-pipe calls, as declared by belriNix's NamedPipeWrapper
 * (CreateNamedPipe, ConnectNamedPipe, CreateFile, ReadFile, WriteFile, CloseHandle,
 * WaitNamedPipe, DisconnectNamedPipe, GetLastError), built as libkernel32.so for Mono.
 *
 * A pipe \\.\pipe\NAME is a Unix stream socket at $BELDELOR_PIPES/NAME (default folder
 * /tmp/beldelor-pipes). Every server instance of one name in this process shares one listening
 * socket; the socket file is removed when the last instance is closed. Each WriteFile is sent as
 * one message (4-byte length, then the bytes), so ReadFile keeps Windows' message semantics:
 * a server made with PIPE_READMODE_MESSAGE gets FALSE and ERROR_MORE_DATA when its buffer is
 * smaller than the message, a byte-mode reader just gets the bytes. When the other end has
 * closed, ReadFile fails with ERROR_BROKEN_PIPE and WriteFile with ERROR_NO_DATA.
 * Handles are slots of a table (not file descriptors), so a SafeFileHandle that the runtime
 * releases on its own can never close somebody else's file. Only synchronous calls (no
 * overlapped I/O). The last error is kept per thread and also left in errno, so both
 * GetLastError() and Marshal.GetLastWin32Error() read it.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/un.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_BROKEN_PIPE 109
#define ERROR_SEM_TIMEOUT 121
#define ERROR_INVALID_NAME 123
#define ERROR_NO_DATA 232
#define ERROR_PIPE_NOT_CONNECTED 233
#define ERROR_MORE_DATA 234

#define PIPE_READMODE_MESSAGE 2
#define PIPE_PREFIX "\\\\.\\pipe\\"
#define MAX_HANDLES 1024
#define HANDLE_BASE 0x10000
#define INVALID_HANDLE_VALUE ((intptr_t)-1)

typedef int BOOL;
typedef uint32_t DWORD;

struct listener {
	char path[sizeof(((struct sockaddr_un *)0)->sun_path)];
	int fd;
	int instances;
	struct listener *next;
};

struct handle {
	int used;
	int fd;                  /* connected socket, or -1 */
	struct listener *server; /* set for a server instance */
	int message_read;        /* PIPE_READMODE_MESSAGE */
	uint32_t left;           /* bytes of the current message not read yet */
};

static pthread_mutex_t table_lock = PTHREAD_MUTEX_INITIALIZER;
static struct handle handles[MAX_HANDLES];
static struct listener *listeners;
static __thread DWORD last_error;

static BOOL fail(DWORD code)
{
	last_error = code;
	errno = (int)code;
	return 0;
}

static BOOL succeed(void)
{
	last_error = ERROR_SUCCESS;
	errno = 0;
	return 1;
}

DWORD GetLastError(void)
{
	return last_error;
}

/* \\.\pipe\NAME -> $BELDELOR_PIPES/NAME; 0 when the name is no pipe name or too long. */
static int socket_address(const char *pipe_name, struct sockaddr_un *address)
{
	const char *folder = getenv("BELDELOR_PIPES");
	size_t prefix = strlen(PIPE_PREFIX);
	if (folder == NULL || *folder == '\0')
		folder = "/tmp/beldelor-pipes";
	if (pipe_name == NULL || strncasecmp(pipe_name, PIPE_PREFIX, prefix) != 0
		|| pipe_name[prefix] == '\0' || strchr(pipe_name + prefix, '/') != NULL)
		return 0;
	memset(address, 0, sizeof(*address));
	address->sun_family = AF_UNIX;
	mkdir(folder, 0777);
	return snprintf(address->sun_path, sizeof(address->sun_path), "%s/%s", folder, pipe_name + prefix)
		< (int)sizeof(address->sun_path);
}

static struct handle *lookup(intptr_t value)
{
	intptr_t slot = value - HANDLE_BASE;
	if (slot < 0 || slot >= MAX_HANDLES || !handles[slot].used)
		return NULL;
	return &handles[slot];
}

/* Takes a free slot; called with table_lock held. */
static intptr_t new_handle(int fd, struct listener *server, int message_read)
{
	int slot;
	for (slot = 0; slot < MAX_HANDLES; slot++) {
		if (!handles[slot].used) {
			handles[slot].used = 1;
			handles[slot].fd = fd;
			handles[slot].server = server;
			handles[slot].message_read = message_read;
			handles[slot].left = 0;
			return HANDLE_BASE + slot;
		}
	}
	return INVALID_HANDLE_VALUE;
}

intptr_t CreateNamedPipe(const char *pipe_name, DWORD open_mode, DWORD pipe_mode, DWORD max_instances,
	DWORD out_buffer_size, DWORD in_buffer_size, DWORD default_timeout, void *security_attributes)
{
	struct sockaddr_un address;
	struct listener *server;
	intptr_t result;

	if (!socket_address(pipe_name, &address)) {
		fail(ERROR_INVALID_NAME);
		return INVALID_HANDLE_VALUE;
	}
	pthread_mutex_lock(&table_lock);
	for (server = listeners; server != NULL; server = server->next)
		if (strcmp(server->path, address.sun_path) == 0)
			break;
	if (server == NULL) {
		int fd = socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0);
		if (fd < 0) {
			pthread_mutex_unlock(&table_lock);
			fail(ERROR_NOT_ENOUGH_MEMORY);
			return INVALID_HANDLE_VALUE;
		}
		if (bind(fd, (struct sockaddr *)&address, sizeof(address)) != 0 && errno == EADDRINUSE) {
			/* A socket file is left: in use by another process, or left by one that died. */
			int probe = socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0);
			int alive = connect(probe, (struct sockaddr *)&address, sizeof(address)) == 0;
			close(probe);
			if (alive) {
				close(fd);
				pthread_mutex_unlock(&table_lock);
				fail(ERROR_ACCESS_DENIED);
				return INVALID_HANDLE_VALUE;
			}
			unlink(address.sun_path);
			bind(fd, (struct sockaddr *)&address, sizeof(address));
		}
		if (listen(fd, 16) != 0) {
			close(fd);
			pthread_mutex_unlock(&table_lock);
			fail(ERROR_ACCESS_DENIED);
			return INVALID_HANDLE_VALUE;
		}
		server = calloc(1, sizeof(*server));
		strcpy(server->path, address.sun_path);
		server->fd = fd;
		server->next = listeners;
		listeners = server;
	}
	result = new_handle(-1, server, (pipe_mode & PIPE_READMODE_MESSAGE) != 0);
	if (result != INVALID_HANDLE_VALUE)
		server->instances++;
	pthread_mutex_unlock(&table_lock);
	if (result == INVALID_HANDLE_VALUE)
		fail(ERROR_NOT_ENOUGH_MEMORY);
	else
		succeed();
	return result;
}

/* Waits for a client on a server instance; returns nonzero once one is connected. */
int ConnectNamedPipe(intptr_t pipe, void *overlapped)
{
	struct handle *h;
	int listen_fd, fd;

	pthread_mutex_lock(&table_lock);
	h = lookup(pipe);
	listen_fd = (h != NULL && h->server != NULL) ? h->server->fd : -1;
	pthread_mutex_unlock(&table_lock);
	if (listen_fd < 0)
		return fail(ERROR_INVALID_HANDLE);

	do
		fd = accept4(listen_fd, NULL, NULL, SOCK_CLOEXEC);
	while (fd < 0 && errno == EINTR);
	if (fd < 0)
		return fail(ERROR_BROKEN_PIPE); /* the instance was closed while waiting */

	pthread_mutex_lock(&table_lock);
	h = lookup(pipe);
	if (h == NULL) {
		pthread_mutex_unlock(&table_lock);
		close(fd);
		return fail(ERROR_INVALID_HANDLE);
	}
	if (h->fd >= 0)
		close(h->fd);
	h->fd = fd;
	h->left = 0;
	pthread_mutex_unlock(&table_lock);
	return succeed();
}

/* Opens the client end of an existing pipe; other names are refused. */
intptr_t CreateFile(const char *file_name, DWORD desired_access, DWORD share_mode, void *security_attributes,
	DWORD creation_disposition, DWORD flags_and_attributes, intptr_t template_file)
{
	struct sockaddr_un address;
	intptr_t result;
	int fd;

	if (!socket_address(file_name, &address)) {
		fail(ERROR_INVALID_NAME);
		return INVALID_HANDLE_VALUE;
	}
	fd = socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0);
	if (fd < 0 || connect(fd, (struct sockaddr *)&address, sizeof(address)) != 0) {
		if (fd >= 0)
			close(fd);
		fail(ERROR_FILE_NOT_FOUND);
		return INVALID_HANDLE_VALUE;
	}
	pthread_mutex_lock(&table_lock);
	result = new_handle(fd, NULL, 0);
	pthread_mutex_unlock(&table_lock);
	if (result == INVALID_HANDLE_VALUE) {
		close(fd);
		fail(ERROR_NOT_ENOUGH_MEMORY);
	} else
		succeed();
	return result;
}

/* The connected socket of a handle, or -1 with the error set. */
static int connected_fd(intptr_t pipe, struct handle **out)
{
	struct handle *h;
	int fd;
	pthread_mutex_lock(&table_lock);
	h = lookup(pipe);
	fd = h != NULL ? h->fd : -1;
	pthread_mutex_unlock(&table_lock);
	*out = h;
	if (h == NULL)
		fail(ERROR_INVALID_HANDLE);
	else if (fd < 0)
		fail(ERROR_PIPE_NOT_CONNECTED);
	return fd;
}

/* Reads exactly count bytes; 0 when the other end closed first. */
static int read_all(int fd, void *buffer, size_t count)
{
	size_t done = 0;
	while (done < count) {
		ssize_t n = recv(fd, (char *)buffer + done, count - done, 0);
		if (n < 0 && errno == EINTR)
			continue;
		if (n <= 0)
			return 0;
		done += (size_t)n;
	}
	return 1;
}

BOOL ReadFile(intptr_t file, unsigned char *buffer, DWORD bytes_to_read, DWORD *bytes_read, void *overlapped)
{
	struct handle *h;
	int fd = connected_fd(file, &h);
	uint32_t count;

	if (bytes_read != NULL)
		*bytes_read = 0;
	if (fd < 0)
		return 0;
	if (h->left == 0) {
		uint32_t length;
		if (!read_all(fd, &length, sizeof(length)))
			return fail(ERROR_BROKEN_PIPE);
		h->left = length;
	}
	count = h->left < bytes_to_read ? h->left : bytes_to_read;
	if (count > 0 && !read_all(fd, buffer, count))
		return fail(ERROR_BROKEN_PIPE);
	h->left -= count;
	if (bytes_read != NULL)
		*bytes_read = count;
	if (h->left > 0 && h->message_read)
		return fail(ERROR_MORE_DATA);
	return succeed();
}

BOOL WriteFile(intptr_t file, const unsigned char *buffer, DWORD bytes_to_write, DWORD *bytes_written, void *overlapped)
{
	struct handle *h;
	int fd = connected_fd(file, &h);
	uint32_t length = bytes_to_write;
	size_t total = sizeof(length) + bytes_to_write, done = 0;
	char *message;

	if (bytes_written != NULL)
		*bytes_written = 0;
	if (fd < 0)
		return 0;
	message = malloc(total);
	if (message == NULL)
		return fail(ERROR_NOT_ENOUGH_MEMORY);
	memcpy(message, &length, sizeof(length));
	memcpy(message + sizeof(length), buffer, bytes_to_write);
	while (done < total) {
		ssize_t n = send(fd, message + done, total - done, MSG_NOSIGNAL);
		if (n < 0 && errno == EINTR)
			continue;
		if (n < 0) {
			free(message);
			return fail(ERROR_NO_DATA);
		}
		done += (size_t)n;
	}
	free(message);
	if (bytes_written != NULL)
		*bytes_written = bytes_to_write;
	return succeed();
}

/* Ends the connection of a server instance; the instance can then wait for the next client. */
BOOL DisconnectNamedPipe(intptr_t pipe)
{
	struct handle *h;
	pthread_mutex_lock(&table_lock);
	h = lookup(pipe);
	if (h == NULL || h->server == NULL) {
		pthread_mutex_unlock(&table_lock);
		return fail(ERROR_INVALID_HANDLE);
	}
	if (h->fd >= 0) {
		shutdown(h->fd, SHUT_RDWR);
		close(h->fd);
		h->fd = -1;
	}
	h->left = 0;
	pthread_mutex_unlock(&table_lock);
	return succeed();
}

int CloseHandle(intptr_t object)
{
	struct handle *h;
	pthread_mutex_lock(&table_lock);
	h = lookup(object);
	if (h == NULL) {
		pthread_mutex_unlock(&table_lock);
		return fail(ERROR_INVALID_HANDLE);
	}
	if (h->fd >= 0) {
		shutdown(h->fd, SHUT_RDWR);
		close(h->fd);
	}
	if (h->server != NULL && --h->server->instances == 0) {
		struct listener **link = &listeners;
		while (*link != h->server)
			link = &(*link)->next;
		*link = h->server->next;
		unlink(h->server->path);
		/* shutdown wakes a ConnectNamedPipe still waiting in accept on another thread. */
		shutdown(h->server->fd, SHUT_RDWR);
		close(h->server->fd);
		free(h->server);
	}
	memset(h, 0, sizeof(*h));
	pthread_mutex_unlock(&table_lock);
	return succeed();
}

/* TRUE while a pipe of this name exists (its socket file is there), as Windows when an instance
   is free; no pipe of the name gives ERROR_FILE_NOT_FOUND at once. */
BOOL WaitNamedPipe(const char *pipe_name, DWORD timeout)
{
	struct sockaddr_un address;
	struct stat info;
	if (!socket_address(pipe_name, &address))
		return fail(ERROR_INVALID_NAME);
	if (stat(address.sun_path, &info) != 0 || !S_ISSOCK(info.st_mode))
		return fail(ERROR_FILE_NOT_FOUND);
	return succeed();
}
