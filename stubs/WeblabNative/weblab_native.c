/* Stand-in for the maker's native experiment library amazon_weblab_external_plugin (not to be had): the 21 C functions
 * part 002 calls (WeblabNativeApi.cs). It keeps the config it is given, answers treatments from local overrides, else
 * from $CLOUDDRIVE_LOCAL_SERVER/weblab/assignments fetched through the network delegate the C# side gives, else the
 * control treatment "C" (0); it calls the logger, metrics, network, event and flush callbacks as the C# side expects. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int32_t level; const char *message; } log_c;
typedef struct { const log_c *logs; size_t len; } logger_args;
typedef struct { const char *key; const char *value; } map_entry;
typedef struct { size_t len; const map_entry *data; } map_buf;
typedef struct { const char *metric_type; int64_t value; map_buf dimensions; } metric_c;
typedef struct { const metric_c *metrics; size_t len; } metrics_args;
typedef struct { const char *url; const char *file_path; map_buf headers; void *context; } network_args;
/* NetworkContext on the C# side is the first field; the rest is ours. */
typedef struct { uintptr_t delegate_ref; int done; int16_t status; uint64_t bytes; } network_context;

typedef void (*logger_fn)(logger_args, void *);
typedef void (*metrics_fn)(metrics_args, void *);
typedef void (*network_fn)(network_args, void *);
typedef void (*event_fn)(void *);
typedef void (*flush_fn)(void *);

typedef struct {
    uint8_t domain;
    char *app_id, *app_version, *os, *os_version, *working_dir;
    logger_fn logger; int32_t log_level; void *logger_ctx;
    metrics_fn metrics; void *metrics_ctx;
    network_fn network; void *network_ctx;
    event_fn event; void *event_ctx;
} config;

#define MAX_ENTRIES 256
typedef struct { char name[128]; int treatment; } entry;

static config g_config;
static int g_initialized;
static entry g_overrides[MAX_ENTRIES]; static int g_override_count;
static entry g_assignments[MAX_ENTRIES]; static int g_assignment_count;
static entry g_triggers[MAX_ENTRIES]; static int g_trigger_count;

static char *dup_str(const char *s) { return s ? strdup(s) : NULL; }

static void set_str(char **field, const char *value) { free(*field); *field = dup_str(value); }

static void log_msg(int level, const char *message)
{
    if (!g_config.logger || level > g_config.log_level) return;
    log_c entry = { level, message };
    logger_args args = { &entry, 1 };
    g_config.logger(args, g_config.logger_ctx);
}

static entry *find(entry *table, int count, const char *name)
{
    for (int i = 0; i < count; i++)
        if (strcmp(table[i].name, name) == 0) return &table[i];
    return NULL;
}

static int put(entry *table, int *count, const char *name, int treatment)
{
    entry *e = find(table, *count, name);
    if (!e) {
        if (*count >= MAX_ENTRIES || strlen(name) >= sizeof e->name) return -1;
        e = &table[(*count)++];
        strcpy(e->name, name);
    }
    e->treatment = treatment;
    return 0;
}

/* "C" is 0, "T1" is 1, "T2" is 2, ... */
static int parse_treatment(const char *s)
{
    return (s[0] == 'T' && s[1] >= '0' && s[1] <= '9') ? atoi(s + 1) : 0;
}

/* Asks the C# side to download url into file_path; returns the HTTP status, or 0 when nobody answered. */
static int fetch(const char *url, const char *file_path)
{
    if (!g_config.network) return 0;
    network_context ctx = { 0 };
    map_entry header = { "Accept", "application/json" };
    network_args args = { url, file_path, { 1, &header }, &ctx };
    g_config.network(args, g_config.network_ctx);
    return ctx.done ? ctx.status : 0;
}

static void url_encode(const char *in, char *out, size_t size)
{
    static const char hex[] = "0123456789ABCDEF";
    size_t n = 0;
    for (; *in && n + 4 < size; in++) {
        unsigned char c = (unsigned char)*in;
        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || strchr("-_.~", c)) out[n++] = c;
        else { out[n++] = '%'; out[n++] = hex[c >> 4]; out[n++] = hex[c & 15]; }
    }
    out[n] = 0;
}

/* The local server answers {"Assignments":{"NAME":{"Treatment":"T1",...}},...}. */
static int fetch_assignment(const char *experiment)
{
    const char *server = getenv("CLOUDDRIVE_LOCAL_SERVER");
    if (!server || !*server || !g_config.working_dir) return 0;
    char name[384], url[1024], path[1024];
    url_encode(experiment, name, sizeof name);
    snprintf(url, sizeof url, "%s/weblab/assignments?weblab=%s&app_id=%s", server, name, g_config.app_id ? g_config.app_id : "");
    snprintf(path, sizeof path, "%s/assignment-%s.json", g_config.working_dir, name);
    int status = fetch(url, path);
    if (status < 200 || status > 299) {
        log_msg(1, "Assignments could not be fetched; answering control");
        return 0;
    }
    FILE *f = fopen(path, "rb");
    if (!f) return 0;
    char body[8192];
    size_t len = fread(body, 1, sizeof body - 1, f);
    fclose(f);
    body[len] = 0;
    const char *t = strstr(body, "\"Treatment\"");
    if (!t || !(t = strchr(t + 11, '"'))) return 0;
    return parse_treatment(t + 1);
}

static void write_metric(const char *type, const char *experiment, int treatment)
{
    if (!g_config.metrics) return;
    char value[16];
    snprintf(value, sizeof value, treatment ? "T%d" : "C", treatment);
    map_entry dims[2] = { { "experiment", experiment }, { "treatment", value } };
    metric_c metric = { type, 1, { 2, dims } };
    metrics_args args = { &metric, 1 };
    g_config.metrics(args, g_config.metrics_ctx);
}

static int treatment_for(const char *experiment)
{
    if (!g_initialized || !experiment) return -1;
    entry *e = find(g_overrides, g_override_count, experiment);
    if (e) return e->treatment;
    e = find(g_assignments, g_assignment_count, experiment);
    if (e) return e->treatment;
    int treatment = fetch_assignment(experiment);
    put(g_assignments, &g_assignment_count, experiment, treatment);
    return treatment;
}

void *amazon_weblab_config_create(void) { return calloc(1, sizeof(config)); }

int amazon_weblab_config_set_domain(config *c, uint8_t domain) { if (!c) return 1; c->domain = domain; return 0; }
int amazon_weblab_config_set_app_id(config *c, const char *v) { if (!c || !v) return 1; set_str(&c->app_id, v); return 0; }
int amazon_weblab_config_set_app_version(config *c, const char *v) { if (!c || !v) return 1; set_str(&c->app_version, v); return 0; }
int amazon_weblab_config_set_os(config *c, const char *v) { if (!c || !v) return 1; set_str(&c->os, v); return 0; }
int amazon_weblab_config_set_os_version(config *c, const char *v) { if (!c || !v) return 1; set_str(&c->os_version, v); return 0; }
int amazon_weblab_config_set_working_directory(config *c, const char *v) { if (!c || !v) return 1; set_str(&c->working_dir, v); return 0; }

int amazon_weblab_config_set_logger(config *c, logger_fn fn, int32_t level, void *ctx)
{ if (!c) return 1; c->logger = fn; c->log_level = level; c->logger_ctx = ctx; return 0; }
int amazon_weblab_config_set_metrics_writer(config *c, metrics_fn fn, void *ctx)
{ if (!c) return 1; c->metrics = fn; c->metrics_ctx = ctx; return 0; }
int amazon_weblab_config_set_network_delegate(config *c, network_fn fn, void *ctx)
{ if (!c) return 1; c->network = fn; c->network_ctx = ctx; return 0; }
int amazon_weblab_config_set_event_subscriber(config *c, event_fn fn, void *ctx)
{ if (!c) return 1; c->event = fn; c->event_ctx = ctx; return 0; }

static void free_strings(config *c)
{
    free(c->app_id); free(c->app_version); free(c->os); free(c->os_version); free(c->working_dir);
}

int amazon_weblab_config_free(config **c)
{
    if (!c || !*c) return 1;
    free_strings(*c);
    free(*c);
    *c = NULL;
    return 0;
}

/* Takes a copy of the config; assignments are fetched per experiment on first use. */
int amazon_weblab_c_api_init(const config *c)
{
    if (!c || !c->app_id || !c->working_dir) return 1;
    free_strings(&g_config);
    g_config = *c;
    g_config.app_id = dup_str(c->app_id); g_config.app_version = dup_str(c->app_version);
    g_config.os = dup_str(c->os); g_config.os_version = dup_str(c->os_version);
    g_config.working_dir = dup_str(c->working_dir);
    g_assignment_count = 0;
    g_trigger_count = 0;
    g_initialized = 1;
    log_msg(2, "Weblab client initialized");
    if (g_config.event) g_config.event(g_config.event_ctx);
    return 0;
}

int amazon_weblab_c_api_get_treatment(const char *marketplace, const char *experiment, const char *customer, const char *session)
{
    int treatment = treatment_for(experiment);
    if (treatment >= 0) {
        put(g_triggers, &g_trigger_count, experiment, treatment);
        write_metric("GetTreatment", experiment, treatment);
    }
    return treatment;
}

/* The token names the experiment, so a later record_trigger knows what it triggers. */
int amazon_weblab_c_api_get_treatment_no_trigger(const char *marketplace, const char *experiment, const char *customer,
                                                 const char *session, uint8_t *token, size_t token_len)
{
    int treatment = treatment_for(experiment);
    if (treatment >= 0 && token && token_len > 0) {
        memset(token, 0, token_len);
        strncpy((char *)token, experiment, token_len - 1);
    }
    return treatment;
}

int amazon_weblab_c_api_record_trigger(int32_t treatment, const uint8_t *token, size_t token_len)
{
    if (!g_initialized || !token || token_len == 0 || !token[0]) return 1;
    char experiment[128];
    size_t n = strnlen((const char *)token, token_len < sizeof experiment ? token_len : sizeof experiment - 1);
    memcpy(experiment, token, n);
    experiment[n] = 0;
    return put(g_triggers, &g_trigger_count, experiment, treatment) == 0 ? 0 : 1;
}

/* Sends the recorded triggers to the local server (when set), then calls back. */
int amazon_weblab_c_api_flush(flush_fn callback, void *callback_args)
{
    if (!g_initialized || !callback) return 1;
    const char *server = getenv("CLOUDDRIVE_LOCAL_SERVER");
    if (server && *server && g_config.working_dir) {
        for (int i = 0; i < g_trigger_count; i++) {
            char name[384], url[1024], path[1024];
            url_encode(g_triggers[i].name, name, sizeof name);
            snprintf(url, sizeof url, "%s/weblab/triggers?weblab=%s&treatment=%d", server, name, g_triggers[i].treatment);
            snprintf(path, sizeof path, "%s/trigger-response", g_config.working_dir);
            fetch(url, path);
        }
    }
    g_trigger_count = 0;
    callback(callback_args);
    return 0;
}

int amazon_weblab_c_api_set_local_override(const char *experiment, int32_t treatment)
{
    if (!experiment || treatment < 0) return 1;
    return put(g_overrides, &g_override_count, experiment, treatment) == 0 ? 0 : 1;
}

int amazon_weblab_c_api_remove_local_override(const char *experiment)
{
    entry *e = experiment ? find(g_overrides, g_override_count, experiment) : NULL;
    if (!e) return 1;
    *e = g_overrides[--g_override_count];
    return 0;
}

int amazon_weblab_c_api_has_local_override(const char *experiment)
{
    return experiment && find(g_overrides, g_override_count, experiment) ? 1 : 0;
}

int amazon_weblab_c_api_complete_network_request(network_context **ctx, int16_t status, uint64_t bytes)
{
    if (!ctx || !*ctx) return 1;
    (*ctx)->status = status;
    (*ctx)->bytes = bytes;
    (*ctx)->done = 1;
    return 0;
}
