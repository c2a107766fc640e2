// Stand-in for the native engine's types (C++ STL/ATL/COM helpers and engine objects) that
// Module1 and the model name. The helper structs are opaque: Module1 only moves pointers to them.
// The engine objects are blocks from Module1.@new: bytes 0-7 hold the first native field the code
// reads (the slideshow style, the timeline source type, ...), bytes 8-15 a GCHandle to the
// managed state of this stand-in (see NativeObject.cs).

namespace std
{
    public struct _Container_base0 { }
    public struct du { }
    public struct dv { }
    public struct fo { }
    public struct fp { }
    public struct hu { }
    public struct hv { }
    public struct hx { }
    public struct hy { }
    public struct jk { }
    public struct jm { }
    public struct jn { }
    public struct jo { }
    public struct jp { }
    public struct jq { }
    public struct js { }
    public struct ju { }
    public struct ka { }
    public struct kb { }
    public struct kc { }
    public struct kd { }
    public struct ke { }
    public struct kf { }
    public struct kg { }
    public struct kl { }
    public struct km { }
    public struct kn { }
    public struct ko { }
    public struct kp { }
    public struct kq { }
    public struct kr { }
    public struct ks { }
    public struct kt { }
    public struct ku { }
    public struct kw { }
    public struct kx { }
    public struct ky { }
    public struct kz { }
    public struct la { }
    public struct lb { }
    public struct lc { }
    public struct le { }
    public struct lf { }
    public struct li { }
    public struct lu { }
    public struct lv { }
    public struct lw { }
    public struct lx { }
    public struct ly { }
    public struct lz { }
    public struct ma { }
    public struct mb { }
    public struct mc { }
    public struct md { }
    public struct me { }
    public struct mf { }
    public struct mg { }
    public struct mh { }
    public struct mv { }
    public struct oh { }
    public struct oi { }
    public struct om { }
    public struct op { }
    public struct ov { }
    public struct ph { }
    public struct qn { }
    public struct qo { }
    public struct qp { }
    public struct qq { }
    public struct qr { }
    public struct qt { }
    public struct qu { }
    public struct qx { }
    public struct qy { }
    public struct qz { }
    public struct ra { }
    public struct rb { }
    public struct rc { }
    public struct rd { }
    public struct re { }
    public struct rg { }
    public struct rh { }
    public struct ri { }
    public struct rj { }
    public struct rl { }

    namespace ax.__l2
    {
        public struct jt { }
    }
}

namespace ATL
{
    public struct ho { }
    public struct hs { }
    public struct jl { }
    public struct jx { }
    public struct jy { }
    public struct jz { }
    public struct kh { }
    public struct ki { }
    public struct kj { }
    public struct kk { }
    public struct rm { }
    public struct rn { }
    public struct ro { }
}

namespace g
{
    public struct __clr_placement_new_t { }
}

namespace j
{
    public struct __clr_placement_new_t { }
}

namespace l
{
    public struct __clr_placement_new_t { }
}

namespace m
{
    public struct __clr_placement_new_t { }
}

// Engine objects of the global namespace (opaque; see NativeObject.cs for their layout).
public struct CNorbelioSlideshowModel { }
public struct CNorbelioSlideshowConfig { }
public struct CNorbelioSlideshowEngine { }
public struct CNorbelioConfigFile { }
public struct CNorbelioTimelineInfo { }
public struct CNorbelioRegistry { }
public struct CNorbelioImageManagerWrapper { }
public struct XmlNode { }
/// <summary>
/// The C library's struct tm holds broken-down time in int fields (tm_sec through tm_isdst); this
/// stub has no fields, so code can only pass pointers to it and cannot read or set a time through
/// it.
/// </summary>
public struct tm { }
/// <summary>
/// MSXML declares IXMLDOMElement and the five types after it as COM interfaces with methods such as
/// appendChild. These stubs are empty structs, so no method can be called through a pointer to
/// them.
/// </summary>
public struct IXMLDOMElement { }
public struct IXMLDOMComment { }
public struct IXMLDOMProcessingInstruction { }
public struct IXMLDOMDocument { }
public struct IXMLDOMNode { }
public struct IXMLDOMText { }

public struct CNorbelioTimelineSource
{
    public enum Type { }
}

public struct CNorbelioSourceItem
{
    public enum eSourceType { kMOVIE, kEDITED_MOVIE, kIMAGE }
}

public struct CNorbelioTimer
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 16)]
    public struct WNDINFO { }
}

namespace nikonmedia
{
    public enum eNorbelioTransition { kNone, kCut, kFade, kWipe }
    public enum eNorbelioStdCreateMovieSizeIndex { }
    public enum eNorbelioMediaBoxType { }
}

namespace nikonslideshow
{
    public enum eTransitionStyle { kTransitionStandard, kFadeinFadeout, kWipe, kRandom }
}

namespace nikonmoviemaker
{
    public struct CNorbelioObjectManager { }
    public struct CNorbelioStoryBoardObject { }
    public struct CNorbelioTimelineObject { }
    public struct CNorbelioPreviewObject { }
    public struct CNorbelioElementObject { }
    public struct CNorbelioMovieBoxObject { }
    public struct CNorbelioImageBoxObject { }
    public struct CNorbelioColorBoxObject { }
    public struct CNorbelioTextObject { }
}

namespace nikonxml
{
    public struct CNorbelioRecordRoot { }
    public struct CNorbelioRecordManager { }
    public struct CNorbelioRecordBGM { }
    public struct CNorbelioRecordElement { }
    public struct CNorbelioRecordFileSource { }
    public struct CNorbelioRecordImage { }
    public struct CNorbelioRecordMovie { }
    public struct CNorbelioRecordSource { }
}
