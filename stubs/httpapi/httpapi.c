/*
 * Stand-in for the configuration store of httpapi.dll (HTTP.sys), a Windows service that this
 * machine lacks. It serves HttpInitialize, HttpTerminate, HttpSetServiceConfiguration,
 * HttpDeleteServiceConfiguration and HttpQueryServiceConfiguration for URL reservations
 * (HttpServiceConfigUrlAclInfo) and SSL bindings (HttpServiceConfigSSLCertInfo) only, keeps them
 * in memory for the life of the process and answers with the error codes HTTP.sys gives.
 * Strings are UTF-16, as Mono marshals LPWStr; structs are laid out as in http.h.
 * Built off Windows by src/Quavezo.csproj as libhttpapi.so, which Mono loads for "httpapi.dll".
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183
#define ERROR_NO_MORE_ITEMS 259

#define CONFIG_SSL_CERT_INFO 1
#define CONFIG_URLACL_INFO 2
#define QUERY_EXACT 0
#define QUERY_NEXT 1

typedef uint16_t wchar16;

typedef struct { uint16_t major, minor; } HTTPAPI_VERSION;

typedef struct { uint8_t *pIpPort; } SSL_KEY;
typedef struct {
    uint32_t SslHashLength;
    uint8_t *pSslHash;
    uint8_t AppId[16];
    wchar16 *pSslCertStoreName;
    uint32_t DefaultCertCheckMode;
    uint32_t DefaultRevocationFreshnessTime;
    uint32_t DefaultRevocationUrlRetrievalTimeout;
    wchar16 *pDefaultSslCtlIdentifier;
    wchar16 *pDefaultSslCtlStoreName;
    uint32_t DefaultFlags;
} SSL_PARAM;
typedef struct { SSL_KEY KeyDesc; SSL_PARAM ParamDesc; } SSL_SET;
typedef struct { int32_t QueryDesc; SSL_KEY KeyDesc; uint32_t dwToken; } SSL_QUERY;

typedef struct { wchar16 *pUrlPrefix; } URLACL_KEY;
typedef struct { wchar16 *pStringSecurityDescriptor; } URLACL_PARAM;
typedef struct { URLACL_KEY KeyDesc; URLACL_PARAM ParamDesc; } URLACL_SET;
typedef struct { int32_t QueryDesc; URLACL_KEY KeyDesc; uint32_t dwToken; } URLACL_QUERY;

/* One stored record: a URL reservation (key = URL, sddl) or an SSL binding (key = sockaddr). */
typedef struct {
    uint8_t *key;
    size_t key_len;
    wchar16 *sddl;
    uint8_t *hash;
    uint32_t hash_len;
    uint8_t app_id[16];
    wchar16 *store;
} record;

typedef struct { record *items; size_t count; } table;

static table url_acls, ssl_certs;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static size_t wlen(const wchar16 *s) { size_t n = 0; while (s[n]) n++; return n; }

static wchar16 *wdup(const wchar16 *s)
{
    if (!s) return NULL;
    size_t bytes = (wlen(s) + 1) * sizeof(wchar16);
    wchar16 *copy = malloc(bytes);
    memcpy(copy, s, bytes);
    return copy;
}

static wchar16 wlower(wchar16 c) { return c >= 'A' && c <= 'Z' ? c + 32 : c; }

/* URL prefixes compare without regard to ASCII case; sockaddrs compare byte for byte. */
static int same_key(int id, const record *r, const uint8_t *key, size_t key_len)
{
    if (r->key_len != key_len) return 0;
    if (id == CONFIG_SSL_CERT_INFO) return memcmp(r->key, key, key_len) == 0;
    const wchar16 *a = (const wchar16 *)r->key, *b = (const wchar16 *)key;
    for (size_t i = 0; i < key_len / sizeof(wchar16); i++)
        if (wlower(a[i]) != wlower(b[i])) return 0;
    return 1;
}

static size_t sockaddr_len(const uint8_t *sa)
{
    uint16_t family = (uint16_t)(sa[0] | sa[1] << 8);
    return family == 2 ? 16 : 28; /* AF_INET, else AF_INET6 (23 on Windows) */
}

static table *table_for(int id)
{
    return id == CONFIG_SSL_CERT_INFO ? &ssl_certs : id == CONFIG_URLACL_INFO ? &url_acls : NULL;
}

/* Finds the key of a SET struct (or of the key inside a QUERY struct). */
static int key_of(int id, uint8_t *key_desc, const uint8_t **key, size_t *key_len)
{
    if (id == CONFIG_SSL_CERT_INFO) {
        uint8_t *sa = ((SSL_KEY *)key_desc)->pIpPort;
        if (!sa) return 0;
        *key = sa;
        *key_len = sockaddr_len(sa);
    } else {
        wchar16 *url = ((URLACL_KEY *)key_desc)->pUrlPrefix;
        if (!url) return 0;
        *key = (const uint8_t *)url;
        *key_len = wlen(url) * sizeof(wchar16);
    }
    return 1;
}

static long find(int id, table *t, const uint8_t *key, size_t key_len)
{
    for (size_t i = 0; i < t->count; i++)
        if (same_key(id, &t->items[i], key, key_len)) return (long)i;
    return -1;
}

static void free_record(record *r)
{
    free(r->key);
    free(r->sddl);
    free(r->hash);
    free(r->store);
}

uint32_t HttpInitialize(HTTPAPI_VERSION version, uint32_t flags, void *reserved)
{
    (void)reserved;
    if (version.major < 1 || version.major > 2 || flags == 0 || (flags & ~3u)) return ERROR_INVALID_PARAMETER;
    return ERROR_SUCCESS;
}

uint32_t HttpTerminate(uint32_t flags, void *reserved)
{
    (void)flags;
    (void)reserved;
    return ERROR_SUCCESS;
}

uint32_t HttpSetServiceConfiguration(void *handle, int32_t id, void *info, uint32_t length, void *overlapped)
{
    (void)handle;
    (void)overlapped;
    table *t = table_for(id);
    size_t needed = id == CONFIG_SSL_CERT_INFO ? sizeof(SSL_SET) : sizeof(URLACL_SET);
    const uint8_t *key;
    size_t key_len;
    if (!t || !info || length < needed || !key_of(id, info, &key, &key_len)) return ERROR_INVALID_PARAMETER;

    record r = { 0 };
    if (id == CONFIG_SSL_CERT_INFO) {
        SSL_PARAM *p = &((SSL_SET *)info)->ParamDesc;
        if (!p->pSslHash || p->SslHashLength == 0) return ERROR_INVALID_PARAMETER;
        r.hash = malloc(p->SslHashLength);
        memcpy(r.hash, p->pSslHash, p->SslHashLength);
        r.hash_len = p->SslHashLength;
        memcpy(r.app_id, p->AppId, sizeof r.app_id);
        r.store = wdup(p->pSslCertStoreName);
    } else {
        wchar16 *sddl = ((URLACL_SET *)info)->ParamDesc.pStringSecurityDescriptor;
        if (!sddl) return ERROR_INVALID_PARAMETER;
        r.sddl = wdup(sddl);
    }
    r.key = malloc(key_len + sizeof(wchar16));
    memcpy(r.key, key, key_len);
    r.key_len = key_len;

    pthread_mutex_lock(&lock);
    uint32_t ret = ERROR_SUCCESS;
    if (find(id, t, key, key_len) >= 0) {
        ret = ERROR_ALREADY_EXISTS;
        free_record(&r);
    } else {
        t->items = realloc(t->items, (t->count + 1) * sizeof(record));
        t->items[t->count++] = r;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

uint32_t HttpDeleteServiceConfiguration(void *handle, int32_t id, void *info, uint32_t length, void *overlapped)
{
    (void)handle;
    (void)overlapped;
    table *t = table_for(id);
    const uint8_t *key;
    size_t key_len;
    if (!t || !info || length < sizeof(void *) || !key_of(id, info, &key, &key_len)) return ERROR_INVALID_PARAMETER;

    pthread_mutex_lock(&lock);
    long i = find(id, t, key, key_len);
    if (i >= 0) {
        free_record(&t->items[i]);
        memmove(&t->items[i], &t->items[i + 1], (t->count - (size_t)i - 1) * sizeof(record));
        t->count--;
    }
    pthread_mutex_unlock(&lock);
    return i >= 0 ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND;
}

/* Writes the SET struct of a record into out, with its strings, sockaddr and hash after it. */
static size_t write_record(int id, const record *r, uint8_t *out)
{
    size_t at = id == CONFIG_SSL_CERT_INFO ? sizeof(SSL_SET) : sizeof(URLACL_SET);
    size_t key_at = at, key_size = r->key_len + (id == CONFIG_URLACL_INFO ? sizeof(wchar16) : 0);
    at += (key_size + 7) & ~(size_t)7;
    if (id == CONFIG_URLACL_INFO) {
        size_t sddl_at = at, sddl_size = (wlen(r->sddl) + 1) * sizeof(wchar16);
        at += sddl_size;
        if (out) {
            URLACL_SET *set = (URLACL_SET *)out;
            memcpy(out + key_at, r->key, r->key_len);
            memset(out + key_at + r->key_len, 0, sizeof(wchar16));
            memcpy(out + sddl_at, r->sddl, sddl_size);
            set->KeyDesc.pUrlPrefix = (wchar16 *)(out + key_at);
            set->ParamDesc.pStringSecurityDescriptor = (wchar16 *)(out + sddl_at);
        }
        return at;
    }
    size_t hash_at = at;
    at += (r->hash_len + 7) & ~(size_t)7;
    size_t store_at = at, store_size = r->store ? (wlen(r->store) + 1) * sizeof(wchar16) : 0;
    at += store_size;
    if (out) {
        SSL_SET *set = (SSL_SET *)out;
        memset(set, 0, sizeof *set);
        memcpy(out + key_at, r->key, r->key_len);
        memcpy(out + hash_at, r->hash, r->hash_len);
        if (r->store) memcpy(out + store_at, r->store, store_size);
        set->KeyDesc.pIpPort = out + key_at;
        set->ParamDesc.SslHashLength = r->hash_len;
        set->ParamDesc.pSslHash = out + hash_at;
        memcpy(set->ParamDesc.AppId, r->app_id, sizeof r->app_id);
        set->ParamDesc.pSslCertStoreName = r->store ? (wchar16 *)(out + store_at) : NULL;
    }
    return at;
}

uint32_t HttpQueryServiceConfiguration(void *handle, int32_t id, void *input, uint32_t input_length,
                                       void *output, uint32_t output_length, uint32_t *return_length,
                                       void *overlapped)
{
    (void)handle;
    (void)overlapped;
    table *t = table_for(id);
    if (!t || !input || input_length < sizeof(URLACL_QUERY)) return ERROR_INVALID_PARAMETER;

    /* Both query structs hold the query type, then a one-pointer key, then the token. */
    URLACL_QUERY *query = input;
    pthread_mutex_lock(&lock);
    long i = -1;
    uint32_t ret = ERROR_SUCCESS;
    if (query->QueryDesc == QUERY_NEXT) {
        if (query->dwToken < t->count) i = (long)query->dwToken;
        else ret = ERROR_NO_MORE_ITEMS;
    } else if (query->QueryDesc == QUERY_EXACT) {
        const uint8_t *key;
        size_t key_len;
        if (!key_of(id, (uint8_t *)&query->KeyDesc, &key, &key_len)) ret = ERROR_INVALID_PARAMETER;
        else if ((i = find(id, t, key, key_len)) < 0) ret = ERROR_FILE_NOT_FOUND;
    } else {
        ret = ERROR_INVALID_PARAMETER;
    }

    if (i >= 0) {
        size_t needed = write_record(id, &t->items[i], NULL);
        if (return_length) *return_length = (uint32_t)needed;
        if (!output || output_length < needed) ret = ERROR_INSUFFICIENT_BUFFER;
        else write_record(id, &t->items[i], output);
    }
    pthread_mutex_unlock(&lock);
    return ret;
}
