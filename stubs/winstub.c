/*
 * Stand-in for the Windows DLLs (user32, gdi32, shell32, dwmapi, kernel32, uxtheme, shlwapi,
 * comctl32, shcore) when DalnoNia runs under Mono on Linux. It is not part of the program:
 * src/App.config maps those DLL names to this library on every system but Windows, and the
 * build compiles it only there. Each entry point that a DllImport of the project names answers
 * plainly and neutrally: there are no other windows, the screen has 96 DPI, calls that change
 * something succeed without effect, and shell and COM look-ups fail with an error code so that
 * the program's own fallback runs. None of the program's work happens here.
 */
#include <stdint.h>
#include <string.h>

typedef int BOOL;
typedef void *HANDLE;
typedef uint16_t WCHAR;
typedef struct { int l, t, r, b; } RECT;
typedef struct { int x, y; } POINT;

#define E_FAIL ((int)0x80004005)
#define S_OK 0

static void leer(WCHAR *s, int n) { if (s && n > 0) s[0] = 0; }

/* user32: windows, messages, menus */
BOOL EnumWindows(void *rueckruf, intptr_t l) { return 1; }
BOOL GetWindowRect(HANDLE h, RECT *r) { if (r) memset(r, 0, sizeof *r); return 0; }
BOOL GetClientRect(HANDLE h, RECT *r) { if (r) memset(r, 0, sizeof *r); return 0; }
BOOL ClientToScreen(HANDLE h, POINT *p) { return 1; }
uint32_t GetWindowThreadProcessId(HANDLE h, int *pid) { if (pid) *pid = 0; return 0; }
int GetWindowText(HANDLE h, WCHAR *s, int n) { leer(s, n); return 0; }
int GetWindowTextW(HANDLE h, WCHAR *s, int n) { leer(s, n); return 0; }
int GetWindowTextLength(HANDLE h) { return 0; }
int GetClassName(HANDLE h, WCHAR *s, int n) { leer(s, n); return 0; }
int GetClassNameW(HANDLE h, WCHAR *s, int n) { leer(s, n); return 0; }
BOOL IsWindowVisible(HANDLE h) { return 0; }
BOOL IsIconic(HANDLE h) { return 0; }
BOOL ShowWindow(HANDLE h, int art) { return 0; }
void SwitchToThisWindow(HANDLE h, BOOL alt) { }
BOOL SetWindowPos(HANDLE h, HANDLE nach, int x, int y, int w, int hh, uint32_t f) { return 1; }
BOOL SetForegroundWindow(HANDLE h) { return 1; }
HANDLE GetForegroundWindow(void) { return 0; }
BOOL AllowSetForegroundWindow(int pid) { return 1; }
intptr_t SendMessage(HANDLE h, int m, intptr_t w, intptr_t l) { return 0; }
intptr_t SendMessageW(HANDLE h, int m, intptr_t w, intptr_t l) { return 0; }
BOOL PostMessage(HANDLE h, int m, intptr_t w, intptr_t l) { return 1; }
BOOL PostMessageW(HANDLE h, int m, intptr_t w, intptr_t l) { return 1; }
short GetAsyncKeyState(int taste) { return 0; }
int GetWindowLong(HANDLE h, int i) { return 0; }
int GetWindowLongW(HANDLE h, int i) { return 0; }
int GetSystemMetricsForDpi(int i, uint32_t dpi) { return (i == 49 || i == 50) ? 16 : 0; }
uint32_t GetDpiForWindow(HANDLE h) { return 96; }
BOOL EndMenu(void) { return 1; }
BOOL DestroyIcon(HANDLE h) { return 1; }
HANDLE MonitorFromWindow(HANDLE h, uint32_t f) { return 0; }
HANDLE MonitorFromPoint(POINT p, uint32_t f) { return 0; }
BOOL GetMonitorInfo(HANDLE m, void *info) { return 0; }
BOOL GetMonitorInfoW(HANDLE m, void *info) { return 0; }
HANDLE WindowFromPoint(POINT p) { return 0; }
HANDLE GetAncestor(HANDLE h, uint32_t art) { return 0; }
HANDLE GetWindow(HANDLE h, uint32_t art) { return 0; }
HANDLE FindWindow(const WCHAR *k, const WCHAR *t) { return 0; }
HANDLE FindWindowW(const WCHAR *k, const WCHAR *t) { return 0; }
BOOL PrintWindow(HANDLE h, HANDLE dc, uint32_t f) { return 0; }
uint32_t PrivateExtractIcons(const WCHAR *d, int i, int cx, int cy, HANDLE *icons, uint32_t *ids, uint32_t n, uint32_t f) { return 0; }
uint32_t PrivateExtractIconsW(const WCHAR *d, int i, int cx, int cy, HANDLE *icons, uint32_t *ids, uint32_t n, uint32_t f) { return 0; }
BOOL UpdateLayeredWindow(HANDLE h, HANDLE z, void *o, void *g, HANDLE q, void *qo, int f, void *b, int fl) { return 1; }
HANDLE GetDC(HANDLE h) { return 0; }
int ReleaseDC(HANDLE h, HANDLE dc) { return 1; }
HANDLE CreatePopupMenu(void) { return 0; }
BOOL DestroyMenu(HANDLE h) { return 1; }
int GetMenuItemCount(HANDLE h) { return 0; }
BOOL AppendMenu(HANDLE h, uint32_t f, uintptr_t id, const WCHAR *t) { return 1; }
BOOL AppendMenuW(HANDLE h, uint32_t f, uintptr_t id, const WCHAR *t) { return 1; }
int GetMenuString(HANDLE h, uint32_t i, WCHAR *s, int n, uint32_t f) { leer(s, n); return 0; }
int GetMenuStringW(HANDLE h, uint32_t i, WCHAR *s, int n, uint32_t f) { leer(s, n); return 0; }
int TrackPopupMenuEx(HANDLE h, uint32_t f, int x, int y, HANDLE w, void *t) { return 0; }
uint32_t GetMenuItemID(HANDLE h, int pos) { return 0xFFFFFFFFu; }
BOOL RegisterHotKey(HANDLE h, int id, uint32_t mod, uint32_t taste) { return 1; }
BOOL UnregisterHotKey(HANDLE h, int id) { return 1; }

/* gdi32 */
BOOL DeleteObject(HANDLE h) { return 1; }
HANDLE CreateCompatibleDC(HANDLE dc) { return 0; }
BOOL DeleteDC(HANDLE dc) { return 1; }
HANDLE SelectObject(HANDLE dc, HANDLE o) { return 0; }

/* shell32, comctl32, shlwapi, shcore */
int ExtractIconEx(const WCHAR *d, int i, HANDLE *g, HANDLE *k, int n) { return 0; }
int ExtractIconExW(const WCHAR *d, int i, HANDLE *g, HANDLE *k, int n) { return 0; }
intptr_t SHGetFileInfo(const WCHAR *p, uint32_t a, void *info, int n, uint32_t f) { if (info && n > 0) memset(info, 0, (size_t)n); return 0; }
intptr_t SHGetFileInfoW(const WCHAR *p, uint32_t a, void *info, int n, uint32_t f) { if (info && n > 0) memset(info, 0, (size_t)n); return 0; }
int SHGetImageList(int art, void *iid, HANDLE *liste) { if (liste) *liste = 0; return E_FAIL; }
int SHCreateItemFromParsingName(const WCHAR *n, HANDLE b, void *iid, HANDLE *aus) { if (aus) *aus = 0; return E_FAIL; }
intptr_t SHAppBarMessage(uint32_t m, void *d) { return 0; }
int SHFileOperation(void *op) { return 0x7C; }   /* DE_INVALIDFILES: nothing is moved */
int SHFileOperationW(void *op) { return 0x7C; }
int SHParseDisplayName(const WCHAR *n, HANDLE b, HANDLE *pidl, uint32_t i, uint32_t *o) { if (pidl) *pidl = 0; if (o) *o = 0; return E_FAIL; }
int SHBindToParent(HANDLE pidl, void *iid, HANDLE *ppv, HANDLE *letzte) { if (ppv) *ppv = 0; if (letzte) *letzte = 0; return E_FAIL; }
HANDLE ImageList_GetIcon(HANDLE l, int i, int f) { return 0; }
int AssocQueryString(int f, int art, const WCHAR *a, const WCHAR *x, WCHAR *aus, uint32_t *n) { return E_FAIL; }
int AssocQueryStringW(int f, int art, const WCHAR *a, const WCHAR *x, WCHAR *aus, uint32_t *n) { return E_FAIL; }
int GetDpiForMonitor(HANDLE m, int art, uint32_t *x, uint32_t *y) { if (x) *x = 96; if (y) *y = 96; return S_OK; }

/* dwmapi, uxtheme */
int DwmSetWindowAttribute(HANDLE h, int a, void *w, int n) { return S_OK; }
int DwmGetWindowAttribute(HANDLE h, int a, void *w, int n) { if (w && n > 0) memset(w, 0, (size_t)n); return E_FAIL; }
int SetWindowTheme(HANDLE h, const WCHAR *n, const WCHAR *i) { return S_OK; }

/* kernel32 */
HANDLE OpenProcess(int z, BOOL e, int pid) { return 0; }
BOOL CloseHandle(HANDLE h) { return 1; }
BOOL QueryFullProcessImageName(HANDLE h, int f, WCHAR *n, int *l) { if (l) *l = 0; return 0; }
BOOL QueryFullProcessImageNameW(HANDLE h, int f, WCHAR *n, int *l) { if (l) *l = 0; return 0; }
