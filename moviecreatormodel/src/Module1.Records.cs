internal unsafe partial class Module1
{
    internal static bool IsTimelineValid(CNorbelioImageManagerWrapper* h, CNorbelioTimelineInfo* pInfo)
    {
        return fse(h, pInfo, true);
    }

    /// <summary>
    /// Reads the first pointer-sized word stored at h and returns it as a byte pointer. The handle
    /// object is treated as holding that pointer at offset 0.
    /// </summary>
    internal static sbyte* ReadPointer(ATL.jl* h)
    {
        return *(sbyte**)h;
    }

    /// <summary>
    /// Two iterators differ when the node pointers in their first word differ. Nothing else in the
    /// iterator is compared, so two iterators on the same node count as equal whatever list
    /// argument built them. IsEqualJm is the exact negation.
    /// </summary>
    internal static bool IsNotEqualJm(std.jm* h, std.jm* right)
    {
        return *(void**)h != *(void**)right;
    }

    /// <summary>
    /// Returns the address 16 bytes past the start of the node the iterator points at. The nodes of
    /// this kind are freed as 24 bytes elsewhere in this file, so offset 16 leaves room for exactly
    /// one 8-byte element pointer.
    /// </summary>
    internal static CNorbelioTimelineSource** GetBufferStart(std.jm* h)
    {
        return (CNorbelioTimelineSource**)(*(byte**)h + 16);
    }

    /// <summary>
    /// Copies only the first word of h, the node pointer, into target and returns target for
    /// chaining. A jk value can therefore be used wherever a jm iterator is expected.
    /// </summary>
    internal static std.jm* CopyJkToJm(std.jk* h, std.jm* target)
    {
        *(void**)target = *(void**)h;
        return target;
    }

    /// <summary>
    /// The list argument is accepted but never stored. Only the node pointer becomes the iterator's
    /// state.
    /// </summary>
    internal static std.jm* SetJmNode(std.jm* h, std.jn* node, std.jo* list)
    {
        *(std.jn**)h = node;
        return h;
    }

    internal static bool IsEqualJm(std.jm* h, std.jm* right)
    {
        return *(void**)h == *(void**)right;
    }

    internal static std.jp* AssignJpNode(std.jp* h, std.jn* node, std.jo* list)
    {
        *(std.jn**)h = node;
        return h;
    }

    /// <summary>
    /// Uses memmove rather than a plain copy, so overlapping source and destination ranges are
    /// copied correctly. The destination is returned the same way the C runtime function returns
    /// it.
    /// </summary>
    internal static sbyte* CopyMemoryBytes(sbyte* destination, sbyte* source, ulong count)
    {
        memmove(destination, source, count);
        return destination;
    }

    /// <summary>
    /// Frees the buffer only when it is not the caller-supplied fixed buffer. A buffer that grew
    /// onto the heap is released, and the inline storage is never passed to free.
    /// </summary>
    internal static void FreeIfNotFixed(sbyte* buffer, sbyte* fixedBuffer, int fixedBufferLength)
    {
        if (buffer != fixedBuffer)
        {
            free(buffer);
        }
    }

    internal static std.jo* ReturnJoSame(std.jo* value)
    {
        return value;
    }

    internal static std.du* ReturnDuSame(std.du* value)
    {
        return value;
    }

    internal static void NoOpFp(std.fp* left, std.fp* right)
    {
    }

    /// <summary>
    /// Converts the thread's last Win32 error into an HRESULT and passes it to fnh. Values that are
    /// zero, or that already have the high bit set, are passed on unchanged. Any other value keeps
    /// its low 16 bits and has 0x80070000 OR-ed in. For example, an error of 5 becomes 0x80070005.
    /// </summary>
    internal static void ThrowLastError()
    {
        uint error = GetLastError();
        // The cast to int makes codes with the top bit set compare as negative. Those codes are
        // already in HRESULT form and are not re-wrapped.
        uint hr = (int)error <= 0 ? error : (error & 0xFFFFu) | 0x80070000u;
        fnh((int)hr);
    }

    /// <summary>
    /// Maps an HRESULT to a numeric result code. Any non-negative value, whether success or a
    /// warning, gives 0. The listed failure codes map to their fixed results, and every other
    /// negative HRESULT falls through to 4105. The record argument is not consulted.
    /// </summary>
    internal static uint MapHResultToErrorCode(nikonxml.CNorbelioRecordRoot* h, int hr)
    {
        if (hr >= 0)
        {
            return 0u;
        }
        // Several HRESULTs share one result: the two cases before 4115 both give 4115, and the two
        // before 4109 both give 4109.
        switch (hr)
        {
            case -2147467262:
                return 4106u;
            case -2147024891:
            case -2147024864:
                return 4115u;
            case -2147467261:
            case -2147024809:
                return 4109u;
            case -2147024882:
                return 4099u;
            default:
                return 4105u;
        }
    }

    internal static std.ax.__l2.jt* SetXmlNodeRef(std.ax.__l2.jt* h, XmlNode** node)
    {
        *(XmlNode***)h = node;
        return h;
    }

    internal static uint LockRecordAt(nikonxml.CNorbelioRecordManager* h, int index, bool bLock)
    {
        // RecordNotFound is what the caller gets when no record exists at the index. Otherwise the
        // result of the lock call is passed back unchanged.
        uint result = RecordNotFound;
        // The record is looked up first. The lock call runs only when the lookup yields a non-null
        // record.
        nikonxml.CNorbelioRecordRoot* record = fwy(h, index);
        if (record != null)
        {
            result = fur(record, bLock);
        }
        return result;
    }

    /// <summary>
    /// Two null records count as equal. A null and a non-null record count as unequal. Only when
    /// both are present is the comparison handed to fug, so fug never receives a null.
    /// </summary>
    internal static bool AreRecordsEqual(nikonxml.CNorbelioRecordManager* h, nikonxml.CNorbelioRecordRoot* pRecord1, nikonxml.CNorbelioRecordRoot* pRecord2)
    {
        if (pRecord1 == null)
        {
            return pRecord2 == null;
        }
        if (pRecord2 == null)
        {
            return false;
        }
        return fug(pRecord1, pRecord2);
    }

    internal static void AssignBgmValue(std.kb* h, nikonxml.CNorbelioRecordBGM** value)
    {
        // Passes the container, the node pointer held in its first word, and the value to gal.
        gal(h, *(std.km**)h, value);
    }

    internal static nikonxml.CNorbelioRecordBGM** GetBgmBuffer(std.kf* h)
    {
        // Returns the element address at offset 16 of the node the iterator references, using the
        // same node layout as the other buffer accessors here.
        return (nikonxml.CNorbelioRecordBGM**)(*(byte**)h + 16);
    }

    internal static bool IsNotEqualKg(std.kg* h, std.kg* right)
    {
        return *(void**)h != *(void**)right;
    }

    /// <summary>
    /// Copies the node pointer from a ka value into a kf iterator. No other field is copied.
    /// </summary>
    internal static std.kf* CopyKaToKf(std.ka* h, std.kf* target)
    {
        *(void**)target = *(void**)h;
        return target;
    }

    internal static ATL.kh* ReadHandle(ATL.ho* h)
    {
        return *(ATL.kh**)h;
    }

    /// <summary>
    /// Returns the address of the XmlNode pointer stored 16 bytes into the current node.
    /// </summary>
    internal static XmlNode** GetXmlNodeBuffer(std.ju* h)
    {
        return (XmlNode**)(*(byte**)h + 16);
    }

    internal static bool IsNotEqualJs(std.js* h, std.js* right)
    {
        return *(void**)h != *(void**)right;
    }

    internal static XmlNode** GetXmlNodeStart(std.js* h)
    {
        return (XmlNode**)(*(byte**)h + 16);
    }

    /// <summary>
    /// Sets the wrapped pointer to null without releasing whatever it held before. Any earlier
    /// reference is left to the caller.
    /// </summary>
    internal static ATL.jz* ResetJzToZero(ATL.jz* h)
    {
        *(void**)h = null;
        return h;
    }

    /// <summary>
    /// Returns h reinterpreted as the address of its interface-pointer slot. A caller can then
    /// write a new element pointer directly into the wrapper.
    /// </summary>
    internal static IXMLDOMElement** CastToDomElementRef(ATL.ki* h)
    {
        return (IXMLDOMElement**)h;
    }

    /// <summary>
    /// Reads the interface pointer held in the wrapper's first word without changing any reference
    /// count.
    /// </summary>
    internal static IXMLDOMElement* ReadDomElement(ATL.ki* h)
    {
        return *(IXMLDOMElement**)h;
    }

    internal static ATL.jy* ResetJyToZero(ATL.jy* h)
    {
        *(void**)h = null;
        return h;
    }

    internal static IXMLDOMComment** CastToDomCommentRef(ATL.kj* h)
    {
        return (IXMLDOMComment**)h;
    }

    internal static IXMLDOMComment* ReadDomComment(ATL.kj* h)
    {
        return *(IXMLDOMComment**)h;
    }

    internal static ATL.jx* ResetJxToZero(ATL.jx* h)
    {
        *(void**)h = null;
        return h;
    }

    internal static IXMLDOMProcessingInstruction** CastToDomPiRef(ATL.kk* h)
    {
        return (IXMLDOMProcessingInstruction**)h;
    }

    internal static IXMLDOMProcessingInstruction* ReadDomProcessingInstruction(ATL.kk* h)
    {
        return *(IXMLDOMProcessingInstruction**)h;
    }

    internal static IXMLDOMDocument* ReadDomDocument(ATL.hs* h)
    {
        return *(IXMLDOMDocument**)h;
    }

    internal static void AssignStoryBoardObjects(std.kl* h, nikonmoviemaker.CNorbelioStoryBoardObject** value)
    {
        gao(h, value);
    }

    /// <summary>
    /// Copies the node pointer in the collection's first word into the iterator. The iterator then
    /// refers to the collection's head node.
    /// </summary>
    internal static std.js* InitJsFromCollection(std.kc* h, std.js* target)
    {
        *(void**)target = *(void**)h;
        return target;
    }

    internal static std.ju* InitJuFromCollection(std.kc* h, std.ju* target)
    {
        *(void**)target = *(void**)h;
        return target;
    }

    /// <summary>
    /// Releases every node through DestroyBuffer, including the head node that the collection's
    /// first word points at.
    /// </summary>
    internal static void ReleaseCollectionBuffer(std.kc* h)
    {
        DestroyBuffer(h);
    }

    internal static void AssignXmlNodes(std.kc* h, XmlNode** value)
    {
        // Passes the collection, its head node from the first word, and the value to gau.
        gau(h, *(std.kd**)h, value);
    }

    /// <summary>
    /// When h and right are the same object, the method returns at once. Otherwise ffe runs on h,
    /// then fke runs with h and right, in that order, and h is returned for chaining.
    /// </summary>
    internal static std.dv* AssignFromDv(std.dv* h, std.dv* right)
    {
        if (h == right)
        {
            return h;
        }
        ffe(h);
        fke(h, right);
        return h;
    }

    /// <summary>
    /// Like the other Init*Range helpers, this stores only the node pointer and accepts the list
    /// argument without using it.
    /// </summary>
    internal static std.kf* InitKfRange(std.kf* h, std.km* node, std.kn* list)
    {
        *(std.km**)h = node;
        return h;
    }

    internal static std.js* InitJsRange(std.js* h, std.kd* node, std.ko* list)
    {
        *(std.kd**)h = node;
        return h;
    }

    internal static std.ju* InitJuRange(std.ju* h, std.kd* node, std.ko* list)
    {
        *(std.kd**)h = node;
        return h;
    }

    internal static std.kg* InitKgRange(std.kg* h, std.km* node, std.kn* list)
    {
        *(std.km**)h = node;
        return h;
    }

    internal static bool IsEqualKg(std.kg* h, std.kg* right)
    {
        return *(void**)h == *(void**)right;
    }

    internal static nikonxml.CNorbelioRecordBGM** GetBgmStart(std.kg* h)
    {
        return (nikonxml.CNorbelioRecordBGM**)(*(byte**)h + 16);
    }

    /// <summary>
    /// Builds a list iterator from a node pointer. The list argument is not recorded.
    /// </summary>
    internal static std.kp* InitKpList(std.kp* h, std.km* node, std.kn* list)
    {
        *(std.km**)h = node;
        return h;
    }

    internal static void NoOpKn(std.kn* h)
    {
    }

    internal static std.kq* CastToKq(std.ka* h)
    {
        return (std.kq*)h;
    }

    internal static bool IsEqualJs(std.js* h, std.js* right)
    {
        return *(void**)h == *(void**)right;
    }

    internal static std.kr* InitKrList(std.kr* h, std.kd* node, std.ko* list)
    {
        *(std.kd**)h = node;
        return h;
    }

    internal static ATL.ki* ClearDomElement(ATL.ki* h)
    {
        *(void**)h = null;
        return h;
    }

    internal static ATL.kj* ClearDomComment(ATL.kj* h)
    {
        *(void**)h = null;
        return h;
    }

    internal static ATL.kk* ClearDomPi(ATL.kk* h)
    {
        *(void**)h = null;
        return h;
    }

    internal static void NoOpKo(std.ko* h)
    {
    }

    internal static void NoOpKoPtr(std.ko* h, std.kd* ptr)
    {
    }

    internal static std.ks* CastToKs(std.kc* h)
    {
        return (std.ks*)h;
    }

    /// <summary>
    /// Passes the head node to gap before freeing it, so gap never receives an already-freed
    /// pointer. The head is then freed with a size of 24 bytes, which matches the size used when
    /// these nodes are allocated.
    /// </summary>
    internal static void DestroyBuffer(std.kc* h)
    {
        gap(CastToKs(h), *(std.kd**)h);
        // After this call the first word of h still holds the freed address. Callers must not use
        // the collection again without reinitializing it.
        delete(*(std.kd**)h, 24ul);
    }

    /// <summary>
    /// Positions an iterator on an explicit node, given by where, rather than on the head node.
    /// </summary>
    internal static std.ju* InitJuAt(std.kc* h, std.ju* target, std.kd* where)
    {
        *(std.kd**)target = where;
        return target;
    }

    internal static std.kq* CastToKq(std.kt* h)
    {
        return (std.kq*)h;
    }

    internal static std.ks* CastToKsFromKu(std.ku* h)
    {
        return (std.ks*)h;
    }

    internal static std.kd* AllocateKdItems(std.ks* h, ulong count)
    {
        if (count > ulong.MaxValue / 24)
        {
            fgn();
        }
        ulong size = count * 24;
        void* memory;
        if (size >= 4096)
        {
            memory = fml(size);
        }
        else if (size != 0)
        {
            memory = @new(size);
        }
        else
        {
            memory = null;
        }
        return (std.kd*)memory;
    }

    internal static bool IsNotEqualKe(std.ke* left, std.ke* right)
    {
        return *(void**)left != *(void**)right;
    }

    internal static std.kd** ReturnKdRef(std.kd** value)
    {
        return value;
    }

    internal static void NoOpKsKd(std.ks* allocator, std.kd** ptr)
    {
    }

    internal static XmlNode** ReturnXmlRef(XmlNode** value)
    {
        return value;
    }

    internal static void NoOpKsXml(std.ks* allocator, XmlNode** ptr)
    {
    }

    /// <summary>
    /// Stores the pointer read from newValue into value and returns the pointer that was there
    /// before, so the caller ends up holding the previous node.
    /// </summary>
    internal static std.kd* SwapPointer(std.kd** value, void** newValue)
    {
        std.kd* old = *value;
        *value = (std.kd*)*newValue;
        return old;
    }

    internal static std.kn* ReturnKnSame(std.kn* value)
    {
        return value;
    }

    /// <summary>
    /// Frees a single node with the fixed 24-byte size. The allocator argument is not used in the
    /// computation.
    /// </summary>
    internal static void FreeKdNode(std.ks* allocator, std.kd* ptr)
    {
        delete(ptr, 24ul);
    }

    internal static std.ko* ReturnKoSame(std.ko* value)
    {
        return value;
    }

    internal static std.ko* ReturnKoSameAlt(std.ko* value)
    {
        return value;
    }

    internal static XmlNode** ReturnXmlArg(XmlNode** arg)
    {
        return arg;
    }

    internal static std.dv* ReturnDvSame(std.dv* value)
    {
        return value;
    }

    internal static void NoOpFo(std.fo* left, std.fo* right)
    {
    }

    internal static std.ju* ReturnJuArg(std.ju* arg)
    {
        return arg;
    }

    internal static void CopyKdPointer(std.kd** target, std.kd** source)
    {
        *target = *source;
    }

    internal static void FreeKdNodeAlt(std.ks* allocator, std.kd* ptr)
    {
        delete(ptr, 24ul);
    }

    /// <summary>
    /// Reinterprets the list as std.la and hands it to gbp. The two types must share the same
    /// layout from offset 0.
    /// </summary>
    internal static void DestroyKxList(std.kx* h)
    {
        gbp((std.la*)h);
    }

    internal static void DestroyKyList(std.ky* h)
    {
        gbq((std.lb*)h);
    }

    internal static std.ju* CastToJu(std.ke* h)
    {
        return (std.ju*)h;
    }

    internal static std.kz* CastToKz(std.kb* h)
    {
        return (std.kz*)h;
    }

    /// <summary>
    /// Reports the largest element count whose byte size, at 24 bytes per element, fits in a ulong.
    /// This is 768614336404564650, the same limit that the 24-byte allocators check.
    /// </summary>
    internal static ulong MaxSizeKb(std.kb* h)
    {
        return ulong.MaxValue / 24;
    }

    internal static ulong MaxSizeKc(std.kc* h)
    {
        return ulong.MaxValue / 24;
    }

    internal static std.ks* ReturnKsSame(std.ks* h)
    {
        return h;
    }

    internal static std.kz* CastToKzFromLc(std.lc* h)
    {
        return (std.kz*)h;
    }

    internal static std.kz* CastToKzFromKb(std.kb* h)
    {
        return (std.kz*)h;
    }

    internal static ulong MaxSizeKz(std.kz* allocator)
    {
        return ulong.MaxValue / 24;
    }

    internal static std.ks* CastToKsFromKc(std.kc* h)
    {
        return (std.ks*)h;
    }

    internal static ulong MaxSizeKs(std.ks* allocator)
    {
        return ulong.MaxValue / 24;
    }

    internal static std.kz* CastToKzFromLcAlt(std.lc* h)
    {
        return (std.kz*)h;
    }

    internal static std.ks* CastToKsFromKuAlt(std.ku* h)
    {
        return (std.ks*)h;
    }

    internal static std.dv* ReturnDvArg(std.dv* arg)
    {
        return arg;
    }

    internal static nikonxml.CNorbelioRecordBGM** ReturnBgmArg(nikonxml.CNorbelioRecordBGM** arg)
    {
        return arg;
    }

    /// <summary>
    /// Frees one 24-byte km node. The size must match the size used when the node was allocated.
    /// </summary>
    internal static void FreeKmNode(std.kq* allocator, std.km* ptr)
    {
        delete(ptr, 24ul);
    }

    internal static nikonmoviemaker.CNorbelioStoryBoardObject** ReturnStoryArg(nikonmoviemaker.CNorbelioStoryBoardObject** arg)
    {
        return arg;
    }

    internal static XmlNode** ReturnXmlArgAlt(XmlNode** arg)
    {
        return arg;
    }

    internal static void* PointerFromKdIt(std.kd** it)
    {
        return it;
    }

    internal static std.kd** ReturnKdArg(std.kd** arg)
    {
        return arg;
    }

    internal static void NoOpKd(std.kd** target)
    {
    }

    internal static void CopyKdIt(std.kd** target, std.kd** source)
    {
        *target = *source;
    }

    internal static void CopyKwIt(std.kw** target, std.kw** source)
    {
        *target = *source;
    }

    internal static nikonxml.CNorbelioRecordBGM** ReturnBgmVal(nikonxml.CNorbelioRecordBGM** value)
    {
        return value;
    }

    internal static void NoOpKzBgm(std.kz* allocator, nikonxml.CNorbelioRecordBGM** ptr)
    {
    }

    internal static std.le* CastToLe(std.kl* h)
    {
        return (std.le*)h;
    }

    internal static void NoOpKlStory(std.kl* h, nikonmoviemaker.CNorbelioStoryBoardObject** first, nikonmoviemaker.CNorbelioStoryBoardObject** last)
    {
    }

    /// <summary>
    /// The limit here divides by 8 because these elements are single 8-byte pointers:
    /// ulong.MaxValue / 8 = 2305843009213693951.
    /// </summary>
    internal static ulong MaxSizeKl(std.kl* h)
    {
        return ulong.MaxValue / 8;
    }

    internal static nikonmoviemaker.CNorbelioStoryBoardObject** AllocateStoryObjects(std.le* h, ulong count)
    {
        if (count > ulong.MaxValue / 8)
        {
            fgn();
        }
        ulong size = count * 8;
        void* memory;
        if (size >= 4096)
        {
            memory = fml(size);
        }
        else if (size != 0)
        {
            memory = @new(size);
        }
        else
        {
            memory = null;
        }
        return (nikonmoviemaker.CNorbelioStoryBoardObject**)memory;
    }

    internal static std.kw* AllocateKwItems(std.kz* h, ulong count)
    {
        if (count > ulong.MaxValue / 24)
        {
            fgn();
        }
        ulong size = count * 24;
        void* memory;
        if (size >= 4096)
        {
            memory = fml(size);
        }
        else if (size != 0)
        {
            memory = @new(size);
        }
        else
        {
            memory = null;
        }
        return (std.kw*)memory;
    }

    internal static std.le* CastToLe(std.lf* h)
    {
        return (std.le*)h;
    }

    internal static std.le* CastToLeFromKl(std.kl* h)
    {
        return (std.le*)h;
    }

    internal static ulong MaxSizeLe(std.le* allocator)
    {
        return ulong.MaxValue / 8;
    }

    internal static std.le* CastToLeFromLf(std.lf* h)
    {
        return (std.le*)h;
    }

    /// <summary>
    /// Copies the element pointer from source into ptr. The allocator argument plays no part in the
    /// copy.
    /// </summary>
    internal static void CopyBgmPointer(std.kz* allocator, nikonxml.CNorbelioRecordBGM** ptr, nikonxml.CNorbelioRecordBGM** source)
    {
        *ptr = *source;
    }

    internal static nikonxml.CNorbelioRecordBGM** ReturnBgmRef(nikonxml.CNorbelioRecordBGM** value)
    {
        return value;
    }

    internal static void NoOpKqBgm(std.kq* allocator, nikonxml.CNorbelioRecordBGM** ptr)
    {
    }

    internal static void FreeKmNodeAlt(std.kq* allocator, std.km* ptr)
    {
        delete(ptr, 24ul);
    }

    internal static void CopyStoryPointer(nikonmoviemaker.CNorbelioStoryBoardObject** target, nikonmoviemaker.CNorbelioStoryBoardObject** source)
    {
        *target = *source;
    }

    internal static nikonmoviemaker.CNorbelioStoryBoardObject** ReturnStoryPtr(nikonmoviemaker.CNorbelioStoryBoardObject** ptr)
    {
        return ptr;
    }

    internal static void CopyStoryPointerAlt(std.le* allocator, nikonmoviemaker.CNorbelioStoryBoardObject** ptr, nikonmoviemaker.CNorbelioStoryBoardObject** source)
    {
        *ptr = *source;
    }

    /// <summary>
    /// Dereferences the iterator once to obtain the element slot it currently designates.
    /// </summary>
    internal static nikonmoviemaker.CNorbelioStoryBoardObject** DereferenceStoryIt(nikonmoviemaker.CNorbelioStoryBoardObject*** it)
    {
        return *it;
    }

    internal static void NoOpStoryRange(nikonmoviemaker.CNorbelioStoryBoardObject** first, nikonmoviemaker.CNorbelioStoryBoardObject** last, std.le* allocator)
    {
    }

    internal static void CopyXmlPointer(std.ks* allocator, XmlNode** ptr, XmlNode** source)
    {
        *ptr = *source;
    }

    internal static std.kd** ReturnKdArgAlt(std.kd** arg)
    {
        return arg;
    }

    internal static std.kw** ReturnKwRef(std.kw** value)
    {
        return value;
    }

    internal static void* PointerFromKwIt(std.kw** it)
    {
        return it;
    }

    internal static std.kw** ReturnKwArg(std.kw** arg)
    {
        return arg;
    }

    /// <summary>
    /// Returns the byte size of count 8-byte elements. fgn is called first when count exceeds
    /// 2305843009213693951. For example, count 3 returns 24.
    /// </summary>
    internal static ulong MaxSizeBytes(ulong count)
    {
        if (count > ulong.MaxValue / 8)
        {
            fgn();
        }
        return count * 8;
    }

    internal static void NoOpLi(std.li* h)
    {
    }

    internal static void* PointerFromBgmIt(nikonxml.CNorbelioRecordBGM** it)
    {
        return it;
    }

    internal static void NoOpKm(std.km** target)
    {
    }

    internal static nikonmoviemaker.CNorbelioStoryBoardObject** ReturnStoryVal(nikonmoviemaker.CNorbelioStoryBoardObject** value)
    {
        return value;
    }

    internal static void* PointerFromStoryIt(nikonmoviemaker.CNorbelioStoryBoardObject** it)
    {
        return it;
    }

    internal static nikonmoviemaker.CNorbelioStoryBoardObject** ReturnStoryArgAlt(nikonmoviemaker.CNorbelioStoryBoardObject** arg)
    {
        return arg;
    }

    internal static nikonmoviemaker.CNorbelioStoryBoardObject** DereferenceStoryPtr(nikonmoviemaker.CNorbelioStoryBoardObject*** value)
    {
        return *value;
    }

    internal static void* PointerFromXmlIt(XmlNode** it)
    {
        return it;
    }

    internal static nikonmoviemaker.CNorbelioStoryBoardObject** ReturnStoryArgTwo(nikonmoviemaker.CNorbelioStoryBoardObject** arg)
    {
        return arg;
    }

    internal static void CopyStoryPointerTwo(std.le* allocator, nikonmoviemaker.CNorbelioStoryBoardObject** ptr, nikonmoviemaker.CNorbelioStoryBoardObject** source)
    {
        *ptr = *source;
    }

    /// <summary>
    /// Wraps _localtime64_s, which returns 0 on success and an error number otherwise. The tm
    /// structure is filled only on success.
    /// </summary>
    internal static int GetLocalTime(tm* time, long* seconds)
    {
        return _localtime64_s(time, seconds);
    }

    /// <summary>
    /// Wraps _time64, which returns the current time in seconds since the Unix epoch. When the
    /// pointer is non-null, the same value is also stored through it.
    /// </summary>
    internal static long GetCurrentTime(long* seconds)
    {
        return _time64(seconds);
    }

    /// <summary>
    /// Returns 0 whatever the source record or story-board object is.
    /// </summary>
    internal static uint GetStoryBoardStatus(nikonxml.CNorbelioRecordSource* h, nikonmoviemaker.CNorbelioStoryBoardObject* pObj)
    {
        return 0u;
    }

    /// <summary>
    /// Returns 0 without touching the document, the element or the indent.
    /// </summary>
    internal static int WriteXmlElement(nikonxml.CNorbelioRecordSource* h, IXMLDOMDocument* pXmlDom, IXMLDOMElement* pMyElement, int nIndent)
    {
        return 0;
    }

    internal static int WriteXmlNode(nikonxml.CNorbelioRecordSource* h, IXMLDOMNode* pNode)
    {
        return 0;
    }

    /// <summary>
    /// Always returns null, whatever element is passed in.
    /// </summary>
    internal static nikonmoviemaker.CNorbelioStoryBoardObject* GetNullStoryBoardObject(nikonxml.CNorbelioRecordElement* h)
    {
        return null;
    }

    /// <summary>
    /// Both image records are reinterpreted as file-source records and compared with ghk. This
    /// requires the file-source part to start at offset 0 of an image record.
    /// </summary>
    internal static bool IsSameImageFile(nikonxml.CNorbelioRecordImage* h, nikonxml.CNorbelioRecordImage* rhs)
    {
        return ghk((nikonxml.CNorbelioRecordFileSource*)h, (nikonxml.CNorbelioRecordFileSource*)rhs);
    }

    /// <summary>
    /// Uses the same file-source comparison as the image overload. The movie record must also begin
    /// with its file-source part.
    /// </summary>
    internal static bool IsSameMovieFile(nikonxml.CNorbelioRecordMovie* h, nikonxml.CNorbelioRecordMovie* rhs)
    {
        return ghk((nikonxml.CNorbelioRecordFileSource*)h, (nikonxml.CNorbelioRecordFileSource*)rhs);
    }

    /// <summary>
    /// Nulls the stored key without closing it. Use CloseRegistry when a key might be open, or the
    /// handle stays open.
    /// </summary>
    internal static CNorbelioRegistry* ResetRegistry(CNorbelioRegistry* h)
    {
        *(void**)h = null;
        return h;
    }

    /// <summary>
    /// Reads the 64-bit key from the first word and closes it only when it is non-zero. It then
    /// always stores zero, so a second call does nothing and IsRegistryOpen reports false.
    /// </summary>
    internal static void CloseRegistry(CNorbelioRegistry* h)
    {
        ulong key = *(ulong*)h;
        if (key != 0)
        {
            RegCloseKey(key);
        }
        *(ulong*)h = 0;
    }

    internal static void CloseRegistryAlt(CNorbelioRegistry* h)
    {
        ulong key = *(ulong*)h;
        if (key != 0)
        {
            RegCloseKey(key);
        }
        *(ulong*)h = 0;
    }

    /// <summary>
    /// A registry wrapper counts as open whenever its first word is non-null. This holds regardless
    /// of whether the key was opened successfully.
    /// </summary>
    internal static bool IsRegistryOpen(CNorbelioRegistry* h)
    {
        return *(void**)h != null;
    }

    /// <summary>
    /// Returns the address of the timeline-object pointer stored 16 bytes into the current node.
    /// </summary>
    internal static nikonmoviemaker.CNorbelioTimelineObject** GetTimelineObjectBuffer(std.lu* h)
    {
        return (nikonmoviemaker.CNorbelioTimelineObject**)(*(byte**)h + 16);
    }

    internal static bool IsNotEqualLv(std.lv* h, std.lv* right)
    {
        return *(void**)h != *(void**)right;
    }

    /// <summary>
    /// Uses the same node layout as the other accessors, returning the timeline-info pointer slot
    /// at offset 16.
    /// </summary>
    internal static CNorbelioTimelineInfo** GetTimelineInfoBuffer(std.lw* h)
    {
        return (CNorbelioTimelineInfo**)(*(byte**)h + 16);
    }

    internal static bool IsNotEqualLx(std.lx* h, std.lx* right)
    {
        return *(void**)h != *(void**)right;
    }

    internal static std.lx* CopyLyToLx(std.ly* h, std.lx* target)
    {
        *(void**)target = *(void**)h;
        return target;
    }

    internal static std.lu* CopyLzToLu(std.lz* h, std.lu* target)
    {
        *(void**)target = *(void**)h;
        return target;
    }

    /// <summary>
    /// Destroys the whole node list through DestroyMgList, including the head node held in the
    /// first word.
    /// </summary>
    internal static void ReleaseLz(std.lz* h)
    {
        DestroyMgList(h);
    }

    internal static std.lx* InitLxRange(std.lx* h, std.ma* node, std.mb* list)
    {
        *(std.ma**)h = node;
        return h;
    }

    internal static std.lu* InitLuRange(std.lu* h, std.mc* node, std.md* list)
    {
        *(std.mc**)h = node;
        return h;
    }

    internal static std.lv* InitLvRange(std.lv* h, std.mc* node, std.md* list)
    {
        *(std.mc**)h = node;
        return h;
    }

    internal static bool IsEqualLv(std.lv* h, std.lv* right)
    {
        return *(void**)h == *(void**)right;
    }

    internal static nikonmoviemaker.CNorbelioTimelineObject** GetTimelineObjectStart(std.lv* h)
    {
        return (nikonmoviemaker.CNorbelioTimelineObject**)(*(byte**)h + 16);
    }

    internal static std.me* InitMeList(std.me* h, std.mc* node, std.md* list)
    {
        *(std.mc**)h = node;
        return h;
    }

    internal static bool IsEqualLx(std.lx* h, std.lx* right)
    {
        return *(void**)h == *(void**)right;
    }

    internal static CNorbelioTimelineInfo** GetTimelineInfoStart(std.lx* h)
    {
        return (CNorbelioTimelineInfo**)(*(byte**)h + 16);
    }

    internal static std.mf* InitMfList(std.mf* h, std.ma* node, std.mb* list)
    {
        *(std.ma**)h = node;
        return h;
    }

    internal static void NoOpMd(std.md* h)
    {
    }

    internal static std.mg* CastToMg(std.lz* h)
    {
        return (std.mg*)h;
    }

    /// <summary>
    /// Calls gon with the head node before freeing that head as 24 bytes. Reversing the order would
    /// hand gon a freed pointer.
    /// </summary>
    internal static void DestroyMgList(std.lz* h)
    {
        gon(CastToMg(h), *(std.mc**)h);
        delete(*(std.mc**)h, 24ul);
    }

    internal static std.mg* CastToMgFromMh(std.mh* h)
    {
        return (std.mg*)h;
    }

    internal static void NoOpMdPtr(std.md* h, std.mc* ptr)
    {
    }

    internal static std.mc* AllocateMcItems(std.mg* h, ulong count)
    {
        if (count > ulong.MaxValue / 24)
        {
            fgn();
        }
        ulong size = count * 24;
        void* memory;
        if (size >= 4096)
        {
            memory = fml(size);
        }
        else if (size != 0)
        {
            memory = @new(size);
        }
        else
        {
            memory = null;
        }
        return (std.mc*)memory;
    }

    internal static std.mb* ReturnMbSame(std.mb* value)
    {
        return value;
    }

    internal static std.md* ReturnMdSame(std.md* value)
    {
        return value;
    }

    internal static void CopyMcPointer(std.mc** target, std.mc** source)
    {
        *target = *source;
    }

    /// <summary>
    /// Frees one mc node with the 24-byte size used by AllocateMcItems.
    /// </summary>
    internal static void FreeMcNode(std.mg* allocator, std.mc* ptr)
    {
        delete(ptr, 24ul);
    }

    internal static void FreeMcNodeAlt(std.mg* allocator, std.mc* ptr)
    {
        delete(ptr, 24ul);
    }

    internal static std.mg* ReturnMgSame(std.mg* h)
    {
        return h;
    }

    internal static std.mc** ReturnMcRef(std.mc** value)
    {
        return value;
    }

    internal static void* PointerFromMcIt(std.mc** it)
    {
        return it;
    }

    internal static std.mc** ReturnMcArg(std.mc** arg)
    {
        return arg;
    }

    internal static void NoOpMcPtr(std.mc** target)
    {
    }

    internal static nikonmoviemaker.CNorbelioTimelineObject** ReturnTimelineObjectRef(nikonmoviemaker.CNorbelioTimelineObject** value)
    {
        return value;
    }

    internal static void NoOpMgTimelineObject(std.mg* allocator, nikonmoviemaker.CNorbelioTimelineObject** ptr)
    {
    }

    /// <summary>
    /// Reads the transition style from offset 0 of the config, so the style must be the config's
    /// first field.
    /// </summary>
    internal static nikonslideshow.eTransitionStyle GetTransitionStyleFromConfig(CNorbelioSlideshowConfig* h)
    {
        return *(nikonslideshow.eTransitionStyle*)h;
    }

    /// <summary>
    /// Reads the style from offset 0 of the model. This gives the same value the config accessor
    /// would read when the model begins with its config.
    /// </summary>
    internal static nikonslideshow.eTransitionStyle GetTransitionStyleFromModel(CNorbelioSlideshowModel* h)
    {
        return *(nikonslideshow.eTransitionStyle*)h;
    }

    internal static std.lw* ClearLw(std.lw* h)
    {
        *(void**)h = null;
        return h;
    }

    internal static std.lx* ClearLx(std.lx* h)
    {
        *(void**)h = null;
        return h;
    }

    internal static std.mv* ClearMv(std.mv* h)
    {
        *(void**)h = null;
        return h;
    }

    internal static bool SaveSlideshowConfig(CNorbelioSlideshowModel* h)
    {
        // Treats the model pointer as its config and calls gkz. The model must therefore start
        // with its config part at offset 0.
        return gkz((CNorbelioSlideshowConfig*)h);
    }

    internal static bool SaveSlideshowBGMFolder(CNorbelioSlideshowModel* h)
    {
        // Uses the same model-to-config reinterpretation as SaveSlideshowConfig, but calls gla
        // instead.
        return gla((CNorbelioSlideshowConfig*)h);
    }
}
