// Stand-in for the native engine: the native functions that only unreachable Module1 helpers
// call (no job of the program runs into them). They are declared against the engine library
// and the C runtime, with no managed body; the ones a job reaches are written in this folder.
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    private const string EngineLibrary = "engine.dll";
    private const string CRuntime = "msvcrt.dll";

    [DllImport(CRuntime)] internal static extern void* memmove(void* destination, void* source, ulong count);
    [DllImport(CRuntime)] internal static extern void free(void* memory);
    [DllImport(CRuntime)] internal static extern int _localtime64_s(tm* time, long* seconds);
    [DllImport(CRuntime)] internal static extern long _time64(long* seconds);
    [DllImport("kernel32.dll")] internal static extern uint GetLastError();
    [DllImport("advapi32.dll")] internal static extern int RegCloseKey(ulong hKey);

    [DllImport(EngineLibrary)] internal static extern void* fml(ulong size);
    [DllImport(EngineLibrary)] internal static extern void fgn();
    [DllImport(EngineLibrary)] internal static extern void fnh(int hr);
    [DllImport(EngineLibrary)] internal static extern bool fse(CNorbelioImageManagerWrapper* h, CNorbelioTimelineInfo* pInfo, bool b);
    [DllImport(EngineLibrary)] internal static extern bool fug(nikonxml.CNorbelioRecordRoot* pRecord1, nikonxml.CNorbelioRecordRoot* pRecord2);
    [DllImport(EngineLibrary)] internal static extern bool ghk(nikonxml.CNorbelioRecordFileSource* h, nikonxml.CNorbelioRecordFileSource* rhs);
    [DllImport(EngineLibrary)] internal static extern void ffe(std.dv* h);
    [DllImport(EngineLibrary)] internal static extern void fke(std.dv* h, std.dv* right);
    [DllImport(EngineLibrary)] internal static extern void gal(std.kb* h, std.km* head, nikonxml.CNorbelioRecordBGM** value);
    [DllImport(EngineLibrary)] internal static extern void gao(std.kl* h, nikonmoviemaker.CNorbelioStoryBoardObject** value);
    [DllImport(EngineLibrary)] internal static extern void gap(std.ks* h, std.kd* head);
    [DllImport(EngineLibrary)] internal static extern void gau(std.kc* h, std.kd* head, XmlNode** value);
    [DllImport(EngineLibrary)] internal static extern void gbp(std.la* h);
    [DllImport(EngineLibrary)] internal static extern void gbq(std.lb* h);
    [DllImport(EngineLibrary)] internal static extern void gon(std.mg* h, std.mc* head);
    [DllImport(EngineLibrary)] internal static extern void gsf(std.oi* h);
    [DllImport(EngineLibrary)] internal static extern void gsp(std.oi* h, nikonmedia.eNorbelioTransition* value);
    [DllImport(EngineLibrary)] internal static extern void gzo(std.qo* h, std.ma* head);
    [DllImport(EngineLibrary)] internal static extern void gzp(std.ly* h, std.ma* head, CNorbelioTimelineInfo** value);
    [DllImport(EngineLibrary)] internal static extern void gzr(std.qp* h, std.jn* head);
    [DllImport(EngineLibrary)] internal static extern void gzs(std.jk* h, std.jn* head, CNorbelioTimelineSource** value);
    [DllImport(EngineLibrary)] internal static extern void hat(std.qx* h);
    [DllImport(EngineLibrary)] internal static extern void hau(std.qy* h);
    [DllImport(EngineLibrary)] internal static extern void hbg(std.jk* h, std.jp first, std.jp last);
    [DllImport(EngineLibrary)] internal static extern void hdh(std.qz* h, std.jo* list, std.jq* head);
    [DllImport(EngineLibrary)] internal static extern void het(std.rc* h, std.rd* head, CNorbelioTimer.WNDINFO* value);
    [DllImport(EngineLibrary)] internal static extern void hey(std.rh* h, std.rd* head);
    [DllImport(EngineLibrary)] internal static extern void hfi(std.rl* h);
    [DllImport(EngineLibrary)] internal static extern void hhj(std.kc* h, XmlNode** head, XmlNode** value);
    [DllImport(EngineLibrary)] internal static extern void hdp(CNorbelioTimer* h);
    [DllImport(EngineLibrary)] internal static extern void gqh(CNorbelioSlideshowModel* h);
    [DllImport(EngineLibrary)] internal static extern void glg(CNorbelioSlideshowConfig* c, std.dv* path);
    [DllImport(EngineLibrary)] internal static extern long gwz(CNorbelioTimelineSource* h);
    [DllImport(EngineLibrary)] internal static extern bool gxa(CNorbelioTimelineSource* h);
    [DllImport(EngineLibrary)] internal static extern int gxk(CNorbelioTimelineInfo* h, long* llPos, bool bLocalTime);
}
