/*
 * Stand-in for efCommon.dll's FentaTecLogManaged, the logger belriNix calls through
 * FentaTecCommonWrapper, built as libefCommon.so for Mono. Each call appends one line, with the
 * time and the message type, to the log file $BELDELOR_XMPP_LOG (default /tmp/fentaTecXmpp.log).
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

static pthread_mutex_t log_lock = PTHREAD_MUTEX_INITIALIZER;

void FentaTecLogManaged(const char *message, int type)
{
	const char *path = getenv("BELDELOR_XMPP_LOG");
	char stamp[32];
	time_t now = time(NULL);
	struct tm local;
	FILE *file;

	if (path == NULL || *path == '\0')
		path = "/tmp/fentaTecXmpp.log";
	localtime_r(&now, &local);
	strftime(stamp, sizeof(stamp), "%Y-%m-%d %H:%M:%S", &local);
	pthread_mutex_lock(&log_lock);
	file = fopen(path, "a");
	if (file != NULL) {
		fprintf(file, "%s [0x%02x] %s\n", stamp, type, message != NULL ? message : "");
		fclose(file);
	}
	pthread_mutex_unlock(&log_lock);
}
