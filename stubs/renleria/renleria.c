/* Replacement for the maker's native plugin "renleria" (not the plugin): a mutex-guarded table of
 * finished HTTP calls. The stand-in of the Java HTTP class stores each answer with
 * _renleria_set_http_call_result; GCHttpCall reads it back with the five _renleria_* functions and
 * removes it. Strings handed to C# are malloc'd copies, which the .NET marshaller frees with free();
 * NULL when absent. */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

typedef struct http_call
{
	int id;
	int status;
	char *data;
	char *headers;
	char *error;
	struct http_call *next;
} http_call;

static http_call *s_calls = NULL;
static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;

static char *copy(const char *text)
{
	return text == NULL ? NULL : strdup(text);
}

static http_call **find(int id)
{
	http_call **link = &s_calls;
	while (*link != NULL && (*link)->id != id)
	{
		link = &(*link)->next;
	}
	return link;
}

static void free_fields(http_call *call)
{
	free(call->data);
	free(call->headers);
	free(call->error);
}

/* Stand-in only: stores (or replaces) the answer of call id. */
void _renleria_set_http_call_result(int id, int status, const char *data, const char *headers, const char *error)
{
	pthread_mutex_lock(&s_lock);
	http_call *call = *find(id);
	if (call == NULL)
	{
		call = calloc(1, sizeof(http_call));
		call->id = id;
		call->next = s_calls;
		s_calls = call;
	}
	else
	{
		free_fields(call);
	}
	call->status = status;
	call->data = copy(data);
	call->headers = copy(headers);
	call->error = copy(error);
	pthread_mutex_unlock(&s_lock);
}

char *_renleria_get_http_call_data(int id)
{
	pthread_mutex_lock(&s_lock);
	http_call *call = *find(id);
	char *result = call == NULL ? NULL : copy(call->data);
	pthread_mutex_unlock(&s_lock);
	return result;
}

char *_renleria_get_http_call_headers(int id)
{
	pthread_mutex_lock(&s_lock);
	http_call *call = *find(id);
	char *result = call == NULL ? NULL : copy(call->headers);
	pthread_mutex_unlock(&s_lock);
	return result;
}

char *_renleria_get_http_call_error(int id)
{
	pthread_mutex_lock(&s_lock);
	http_call *call = *find(id);
	char *result = call == NULL ? NULL : copy(call->error);
	pthread_mutex_unlock(&s_lock);
	return result;
}

int _renleria_get_http_call_status(int id)
{
	pthread_mutex_lock(&s_lock);
	http_call *call = *find(id);
	int result = call == NULL ? -1 : call->status;
	pthread_mutex_unlock(&s_lock);
	return result;
}

void _renleria_remove_http_call(int id)
{
	pthread_mutex_lock(&s_lock);
	http_call **link = find(id);
	http_call *call = *link;
	if (call != NULL)
	{
		*link = call->next;
		free_fields(call);
		free(call);
	}
	pthread_mutex_unlock(&s_lock);
}
