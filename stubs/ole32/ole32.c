/* Stand-in for Windows' ole32.dll as Mono calls it to create a COM object (libole32.so, found
 * through LD_LIBRARY_PATH): CoCreateInstance for the shell link object (CLSID_ShellLink) only,
 * with the IShellLinkW and IPersistFile members the setup wizard calls. SetDescription, SetPath
 * and SetWorkingDirectory keep their strings; Save writes them as a minimal shell link (.lnk)
 * file: the 76-byte header, then the description (NAME_STRING), the target (RELATIVE_PATH) and the
 * working folder (WORKING_DIR) as counted UTF-16 strings, then the terminal block. */
#include <iconv.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_FAIL ((HRESULT)0x80004005)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define OLE_GUID(n) { n, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } }

static const GUID CLSID_ShellLink = OLE_GUID(0x00021401);
static const GUID IID_IUnknown = OLE_GUID(0x00000000);
static const GUID IID_IShellLinkW = OLE_GUID(0x000214F9);
static const GUID IID_IPersistFile = OLE_GUID(0x0000010B);

struct shell_link {
    void **link_vtbl;    /* IShellLinkW */
    void **persist_vtbl; /* IPersistFile */
    int refs;
    WCHAR *description, *path, *working_dir;
};

static struct shell_link *from_link(void *self) { return self; }
static struct shell_link *from_persist(void *self) { return (struct shell_link *)((char *)self - offsetof(struct shell_link, persist_vtbl)); }

static HRESULT query_interface(struct shell_link *link, const GUID *iid, void **out)
{
    if (!memcmp(iid, &IID_IUnknown, sizeof(GUID)) || !memcmp(iid, &IID_IShellLinkW, sizeof(GUID)))
        *out = &link->link_vtbl;
    else if (!memcmp(iid, &IID_IPersistFile, sizeof(GUID)))
        *out = &link->persist_vtbl;
    else {
        *out = NULL;
        return E_NOINTERFACE;
    }
    __atomic_add_fetch(&link->refs, 1, __ATOMIC_SEQ_CST);
    return S_OK;
}

static uint32_t add_ref(struct shell_link *link) { return __atomic_add_fetch(&link->refs, 1, __ATOMIC_SEQ_CST); }

static uint32_t release(struct shell_link *link)
{
    int refs = __atomic_sub_fetch(&link->refs, 1, __ATOMIC_SEQ_CST);
    if (refs == 0) {
        free(link->description);
        free(link->path);
        free(link->working_dir);
        free(link);
    }
    return refs;
}

static HRESULT link_query_interface(void *self, const GUID *iid, void **out) { return query_interface(from_link(self), iid, out); }
static uint32_t link_add_ref(void *self) { return add_ref(from_link(self)); }
static uint32_t link_release(void *self) { return release(from_link(self)); }
static HRESULT persist_query_interface(void *self, const GUID *iid, void **out) { return query_interface(from_persist(self), iid, out); }
static uint32_t persist_add_ref(void *self) { return add_ref(from_persist(self)); }
static uint32_t persist_release(void *self) { return release(from_persist(self)); }
static HRESULT not_implemented(void *self) { return E_NOTIMPL; }

static size_t wide_length(const WCHAR *text)
{
    size_t n = 0;
    while (text && text[n])
        n++;
    return n;
}

static HRESULT keep(WCHAR **field, const WCHAR *text)
{
    size_t n = wide_length(text);
    WCHAR *copy = calloc(n + 1, sizeof(WCHAR));
    if (!copy)
        return E_FAIL;
    if (n)
        memcpy(copy, text, n * sizeof(WCHAR));
    free(*field);
    *field = copy;
    return S_OK;
}

static HRESULT set_description(void *self, const WCHAR *text) { return keep(&from_link(self)->description, text); }
static HRESULT set_working_directory(void *self, const WCHAR *text) { return keep(&from_link(self)->working_dir, text); }
static HRESULT set_path(void *self, const WCHAR *text) { return keep(&from_link(self)->path, text); }

static void put(FILE *file, uint32_t value, int bytes)
{
    for (int i = 0; i < bytes; i++)
        fputc((value >> (8 * i)) & 0xFF, file);
}

static void put_string(FILE *file, const WCHAR *text)
{
    size_t n = wide_length(text);
    put(file, (uint32_t)n, 2);
    for (size_t i = 0; i < n; i++)
        put(file, text[i], 2);
}

/* IPersistFile::Save: the file name is UTF-16; fopen takes it as UTF-8. */
static HRESULT save(void *self, const WCHAR *name, int remember)
{
    struct shell_link *link = from_persist(self);
    char path[4096], *in = (char *)name, *out = path;
    size_t in_left = wide_length(name) * sizeof(WCHAR), out_left = sizeof path - 1;
    iconv_t utf8 = iconv_open("UTF-8", "UTF-16LE");
    size_t converted = iconv(utf8, &in, &in_left, &out, &out_left);
    iconv_close(utf8);
    if (converted == (size_t)-1)
        return E_FAIL;
    *out = 0;
    FILE *file = fopen(path, "wb");
    if (!file)
        return E_FAIL;
    put(file, 0x4C, 4);                                 /* HeaderSize */
    fwrite(&CLSID_ShellLink, sizeof(GUID), 1, file);    /* LinkCLSID (little-endian layout) */
    put(file, 0x04 | 0x08 | 0x10 | 0x80, 4);            /* HasName, HasRelativePath, HasWorkingDir, IsUnicode */
    put(file, 0, 4);                                    /* FileAttributes */
    for (int i = 0; i < 6; i++)
        put(file, 0, 4);                                /* creation, access and write times */
    put(file, 0, 4);                                    /* FileSize */
    put(file, 0, 4);                                    /* IconIndex */
    put(file, 1, 4);                                    /* ShowCommand: SW_SHOWNORMAL */
    put(file, 0, 2);                                    /* HotKey */
    put(file, 0, 2);                                    /* Reserved1 */
    put(file, 0, 4);                                    /* Reserved2 */
    put(file, 0, 4);                                    /* Reserved3 */
    put_string(file, link->description);
    put_string(file, link->path);
    put_string(file, link->working_dir);
    put(file, 0, 4);                                    /* TerminalBlock */
    return fclose(file) == 0 ? S_OK : E_FAIL;
}

/* IShellLinkW: IUnknown, then GetPath, GetIDList, SetIDList, GetDescription, SetDescription,
 * GetWorkingDirectory, SetWorkingDirectory, GetArguments, SetArguments, GetHotkey, SetHotkey,
 * GetShowCmd, SetShowCmd, GetIconLocation, SetIconLocation, SetRelativePath, Resolve, SetPath. */
static void *link_vtbl[21] = {
    link_query_interface, link_add_ref, link_release,
    not_implemented, not_implemented, not_implemented, not_implemented, set_description,
    not_implemented, set_working_directory, not_implemented, not_implemented, not_implemented,
    not_implemented, not_implemented, not_implemented, not_implemented, not_implemented,
    not_implemented, not_implemented, set_path,
};

/* IPersistFile: IUnknown, then GetClassID, IsDirty, Load, Save, SaveCompleted, GetCurFile. */
static void *persist_vtbl[9] = {
    persist_query_interface, persist_add_ref, persist_release,
    not_implemented, not_implemented, not_implemented, save, not_implemented, not_implemented,
};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
    *out = NULL;
    if (memcmp(clsid, &CLSID_ShellLink, sizeof(GUID)))
        return REGDB_E_CLASSNOTREG;
    struct shell_link *link = calloc(1, sizeof *link);
    if (!link)
        return E_FAIL;
    link->link_vtbl = link_vtbl;
    link->persist_vtbl = persist_vtbl;
    link->refs = 1;
    HRESULT result = query_interface(link, iid, out);
    release(link);
    return result;
}
