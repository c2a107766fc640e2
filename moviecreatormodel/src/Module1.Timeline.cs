/*
 * Unsafe static helpers that work on native slideshow, timeline, timer and XML structures through
 * raw pointers, treating the first 8 bytes of an object as an address or its first 4 bytes as an
 * int. The slideshow model helpers reinterpret the model pointer as a config pointer and forward
 * to external routines that save, read or set window positions, sizes, a path and a transition
 * style. Iterator and handle helpers keep an element address in their first word, compare it, step
 * it by the element size and return it as a typed pointer. List helpers read a head address from
 * the first word and find the stored value 16 bytes past it, and the allocation helpers check a
 * count limit before choosing fml, @new or a null result by byte size. The shown methods keep no
 * state of their own; everything lives in memory the caller passes in.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// The five Save methods hand the model pointer to an external routine as a
    /// CNorbelioSlideshowConfig pointer without adjusting the address, so they depend on the config
    /// data sitting at offset 0 of the model. The U1 attribute marshals each result as a one-byte
    /// bool.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SaveSlideshowSettingPos(CNorbelioSlideshowModel* self)
    {
        return glb((CNorbelioSlideshowConfig*) self);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SaveSlideshowStartWindowPos(CNorbelioSlideshowModel* self)
    {
        return glc((CNorbelioSlideshowConfig*) self);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SaveSlideshowMainWindowSize(CNorbelioSlideshowModel* self)
    {
        return gld((CNorbelioSlideshowConfig*) self);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SaveSlideshowAlertMovieCreateWin32(CNorbelioSlideshowModel* self)
    {
        return gle((CNorbelioSlideshowConfig*) self);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SaveSlideshowAlertSlideshowWin32(CNorbelioSlideshowModel* self)
    {
        return glf((CNorbelioSlideshowConfig*) self);
    }

    /// <summary>
    /// Adds 4 to the address held in the first 8 bytes of self, moving one element forward, because
    /// the transition values read through these addresses are 4-byte ints (see
    /// SwapTransitionValues). It returns self so calls can chain. Example: a stored address 0x1000
    /// becomes 0x1004.
    /// </summary>
    internal static unsafe std.mv* IncrementIterator(std.mv* self)
    {
        *((long *) self) = *((long *) self) + 4;
        return self;
    }

    /// <summary>
    /// Returns the stored address typed as a transition pointer without reading the element, so the
    /// result may be dereferenced only while the address still refers to a live element.
    /// </summary>
    internal static unsafe nikonmedia.eNorbelioTransition* DereferenceIterator(std.mv* self)
    {
        return (nikonmedia.eNorbelioTransition*) (*((long *) self));
    }

    /// <summary>
    /// Two handles compare unequal whenever their stored 8-byte addresses differ; the values they
    /// point at are never compared, so handles to equal values at different addresses still count
    /// as different.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NotEqualHandles(std.oh* self, std.oh* _Right)
    {
        return !(*((long *) self) == *((long *) _Right));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool EqualHandles(std.oh* self, std.oh* _Right)
    {
        return (*((long *) self) == *((long *) _Right));
    }

    /// <summary>
    /// Zeroing the stored address gives a null handle; two reset handles compare equal through
    /// EqualHandles.
    /// </summary>
    internal static unsafe std.oh* ResetHandle(std.oh* self)
    {
        *((long *) self) = 0;
        return self;
    }

    /// <summary>
    /// Copies only the first 8-byte word of self into result and returns result; no other bytes of
    /// either object are touched.
    /// </summary>
    internal static unsafe std.mv* CopyIteratorTo(std.oi* self, std.mv* result)
    {
        *((long *) result) = *((long *) self);
        return result;
    }

    internal static unsafe void SetTransitionValue(std.oi* self, nikonmedia.eNorbelioTransition* _Val)
    {
        gsp(self, _Val);
    }

    internal static unsafe void ClearTransitionValue(std.oi* self)
    {
        gsf(self);
    }

    internal static unsafe std.mf* ResetFlagHandle(std.mf* self)
    {
        *((long *) self) = 0;
        return self;
    }

    internal static unsafe std.lw* CopyRangeTo(std.ly* self, std.lw* result)
    {
        *((long *) result) = *((long *) self);
        return result;
    }

    /// <summary>
    /// Stores the element address and ignores container, so nothing records which container the
    /// address belongs to; equality checks compare addresses alone.
    /// </summary>
    internal static unsafe std.mv* AssignIteratorValue(std.mv* self, nikonmedia.eNorbelioTransition* value, std._Container_base0* container)
    {
        *((long *) self) = (long) value;
        return self;
    }

    /// <summary>
    /// node becomes the stored address; list is accepted but not kept anywhere.
    /// </summary>
    internal static unsafe std.lw* AssignRangeValue(std.lw* self, std.ma* node, std.mb* list)
    {
        *((long *) self) = (long) node;
        return self;
    }

    /// <summary>
    /// The body is empty, so after a call each handle still holds its own address.
    /// </summary>
    internal static unsafe void SwapHandlesNoOp(std.oh* self, std.oh* _Right)
    {
    }

    /// <summary>
    /// Same 4-byte step as IncrementIterator, applied to the handle form. Example: 0x2000 becomes
    /// 0x2004.
    /// </summary>
    internal static unsafe std.oh* AdvanceHandle(std.oh* self)
    {
        *((long *) self) = *((long *) self) + 4;
        return self;
    }

    internal static unsafe nikonmedia.eNorbelioTransition* DereferenceHandle(std.oh* self)
    {
        return (nikonmedia.eNorbelioTransition*) (*((long *) self));
    }

    /// <summary>
    /// The handle takes _Parg as its address; _Pvector is not stored.
    /// </summary>
    internal static unsafe std.oh* InitHandleWithValue(std.oh* self, nikonmedia.eNorbelioTransition* _Parg, std._Container_base0* _Pvector)
    {
        *((long *) self) = (long) _Parg;
        return self;
    }

    /// <summary>
    /// Pure reinterpretation: the returned address equals self, so both views share the same
    /// memory.
    /// </summary>
    internal static unsafe std.om* AsContainerBase(std.oi* self)
    {
        return (std.om*) self;
    }

    /// <summary>
    /// Returns self without reading _Al, so nothing is copied from the other allocator.
    /// </summary>
    internal static unsafe std.fp* ReturnAllocator(std.fp* self, std.fp* _Al)
    {
        return self;
    }

    internal static unsafe std.om* AsContainerBaseFromOp(std.op* self)
    {
        return (std.om*) self;
    }

    internal static unsafe std.ov* ReturnValueRef(std.ov* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Leaves the range untouched; the elements are handled everywhere else here as plain 4-byte
    /// ints, which need no per-element teardown.
    /// </summary>
    internal static unsafe void DestroyRangeNoOp(nikonmedia.eNorbelioTransition* _First, nikonmedia.eNorbelioTransition* _Last, std.om* _Al)
    {
    }

    internal static unsafe nikonmedia.eNorbelioTransition* ReturnPointer(nikonmedia.eNorbelioTransition* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.mb* ReturnMbValue(std.mb* _Val)
    {
        return _Val;
    }

    internal static unsafe std.lx* ReturnLxArg(std.lx* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.om* ReturnContainerBase(std.om* self)
    {
        return self;
    }

    internal static uint MaxUintValue()
    {
        return 0xFFFFFFFF;
    }

    internal static uint ZeroUintValue()
    {
        return 0;
    }

    internal static unsafe nikonmedia.eNorbelioTransition* DereferenceIteratorTarget(std.mv* _It)
    {
        return (nikonmedia.eNorbelioTransition*) (*((long *) _It));
    }

    internal static unsafe nikonmedia.eNorbelioTransition* ReturnTransitionPointer(nikonmedia.eNorbelioTransition* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.fp* ReturnFpArg(std.fp* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Turns an element count into a byte count at 4 bytes each. Counts above 0x3FFFFFFFFFFFFFFF
    /// are handed to fgn before the multiply, because that is the largest count whose product fits
    /// in a ulong: 0x3FFFFFFFFFFFFFFF * 4 = 0xFFFFFFFFFFFFFFFC. Example: 10 elements give 40 bytes.
    /// </summary>
    internal static ulong ByteSizeForElements(ulong _Count)
    {
        if (0x3FFFFFFFFFFFFFFF < _Count)
        {
            fgn();
        }
        return _Count * 4;
    }

    internal static unsafe nikonmedia.eNorbelioTransition* DereferenceIteratorValue(std.mv* self)
    {
        return (nikonmedia.eNorbelioTransition*) (*((long *) self));
    }

    internal static unsafe void ReleaseRangeNoOp(std.oi* self, nikonmedia.eNorbelioTransition* first, nikonmedia.eNorbelioTransition* last)
    {
    }

    /// <summary>
    /// The same limit that ByteSizeForElements and AllocateTransitions check, so any count up to
    /// this maximum keeps the byte computation inside 64 bits.
    /// </summary>
    internal static unsafe ulong MaxTransitionCount(std.oi* self)
    {
        return 0x3FFFFFFFFFFFFFFF;
    }

    /// <summary>
    /// Gets raw storage for _Count transitions with the same 4-byte size and count limit as
    /// ByteSizeForElements; nothing here writes into the returned buffer.
    /// </summary>
    internal static unsafe nikonmedia.eNorbelioTransition* AllocateTransitions(std.om* self, ulong _Count)
    {
        if (0x3FFFFFFFFFFFFFFF < _Count)
        {
            fgn();
        }
        ulong byteCount;
        byteCount = _Count * 4;
        void* buffer;
        // Requests of 4096 bytes or more go to fml, smaller non-zero ones to @new. Example: 1000
        // elements is 4000 bytes and uses @new; 1024 elements is exactly 4096 bytes and uses fml.
        if (4096 <= byteCount)
        {
            buffer = fml(byteCount);
        }
        else
        {
            if (0 != byteCount)
            {
                buffer = @new(byteCount);
            }
            else
            {
                // A zero count yields null without calling either allocator, so callers must
                // accept a null buffer for an empty range.
                buffer = (void*) 0;
            }
        }
        return (nikonmedia.eNorbelioTransition*) buffer;
    }

    internal static unsafe std.om* AsAllocatorBase(std.oi* self)
    {
        return (std.om*) self;
    }

    internal static unsafe ulong MaxAllocatorCount(std.om* allocator)
    {
        return 0x3FFFFFFFFFFFFFFF;
    }

    internal static unsafe std.om* AsAllocatorBaseFromOp(std.op* self)
    {
        return (std.om*) self;
    }

    internal static unsafe void DestroyIteratorRangeNoOp(std.mv* _First, std.mv* _Last)
    {
    }

    /// <summary>
    /// Exchanges the two 4-byte values through a temporary; when both arguments are the same
    /// address the value is left unchanged.
    /// </summary>
    internal static unsafe void SwapTransitionValues(nikonmedia.eNorbelioTransition* _Left, nikonmedia.eNorbelioTransition* _Right)
    {
        int temp;
        temp = *((int *) _Left);
        *((int *) _Left) = *((int *) _Right);
        *((int *) _Right) = temp;
    }

    /// <summary>
    /// Copies one 4-byte value from source into _Obj; the two may be the same address, which leaves
    /// the value as it was.
    /// </summary>
    internal static unsafe void AssignTransitionValue(nikonmedia.eNorbelioTransition* _Obj, nikonmedia.eNorbelioTransition* source)
    {
        *((int *) _Obj) = *((int *) source);
    }

    internal static unsafe nikonmedia.eNorbelioTransition* ReturnTransitionRef(nikonmedia.eNorbelioTransition* _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// Ignores allocator and writes the 4-byte value straight into _Ptr, treating the slot as
    /// memory the caller already owns.
    /// </summary>
    internal static unsafe void ConstructTransitionValue(std.om* allocator, nikonmedia.eNorbelioTransition* _Ptr, nikonmedia.eNorbelioTransition* source)
    {
        *((int *) _Ptr) = *((int *) source);
    }

    /// <summary>
    /// Reads the element address stored at _It; the element itself is not read.
    /// </summary>
    internal static unsafe nikonmedia.eNorbelioTransition* DereferenceTransitionIterator(nikonmedia.eNorbelioTransition** _It)
    {
        return (nikonmedia.eNorbelioTransition*) (*((long *) _It));
    }

    internal static unsafe void DestroyPhNoOp(std.ph* self)
    {
    }

    /// <summary>
    /// Same int swap as SwapTransitionValues, with the same result when both pointers are equal.
    /// </summary>
    internal static unsafe void SwapTransitionPair(nikonmedia.eNorbelioTransition* _Left, nikonmedia.eNorbelioTransition* _Right)
    {
        int temp;
        temp = *((int *) _Left);
        *((int *) _Left) = *((int *) _Right);
        *((int *) _Right) = temp;
    }

    internal static unsafe nikonmedia.eNorbelioTransition* ReturnTransitionArg(nikonmedia.eNorbelioTransition* _Val)
    {
        return _Val;
    }

    internal static unsafe void* TransitionAsVoidPointer(nikonmedia.eNorbelioTransition* _It)
    {
        return _It;
    }

    internal static unsafe nikonmedia.eNorbelioTransition* DereferenceTransitionValuePointer(nikonmedia.eNorbelioTransition** _Val)
    {
        return (nikonmedia.eNorbelioTransition*) (*((long *) _Val));
    }

    /// <summary>
    /// Delegates to the C runtime _time64, which returns the current time in seconds since the Unix
    /// epoch and also stores it through _Time when that pointer is not null.
    /// </summary>
    internal static unsafe long GetCurrentTime64(long* _Time)
    {
        return _time64(_Time);
    }

    /// <summary>
    /// Placement form: returns _Where unchanged and ignores size and tag, so the object is built in
    /// memory the caller already holds and nothing is allocated.
    /// </summary>
    internal static unsafe void* PlacementNewAd(ulong size, void* _Where, m.__clr_placement_new_t tag)
    {
        return _Where;
    }

    /// <summary>
    /// Stores the style as an int in the first 4 bytes of the config, the offset where this code
    /// keeps the transition style.
    /// </summary>
    internal static unsafe void SetConfigTransitionStyle(CNorbelioSlideshowConfig* self, nikonslideshow.eTransitionStyle style)
    {
        *((int *) self) = (int) style;
    }

    /// <summary>
    /// As with the Save methods, the model pointer goes to gku as a config pointer; x and y are
    /// passed through as pointers for gku to use, and its bool comes back unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetSettingWindowPos(CNorbelioSlideshowModel* self, int* x, int* y)
    {
        return gku((CNorbelioSlideshowConfig*) self, x, y);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetStartWindowPos(CNorbelioSlideshowModel* self, int* x, int* y)
    {
        return gkw((CNorbelioSlideshowConfig*) self, x, y);
    }

    /// <summary>
    /// bMaximized is a pointer to a bool that is passed straight through; the result is marshalled
    /// as a single byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetMainWindowSize(CNorbelioSlideshowModel* self, int* w, int* h, bool* bMaximized)
    {
        return gky((CNorbelioSlideshowConfig*) self, w, h, bMaximized);
    }

    /// <summary>
    /// Writes into the first 4 bytes of the model itself, the same offset SetConfigTransitionStyle
    /// uses in the config, which agrees with the config lying at the start of the model. Example: a
    /// style whose value is 2 stores the int 2 there.
    /// </summary>
    internal static unsafe void SetTransitionStyle(CNorbelioSlideshowModel* self, nikonslideshow.eTransitionStyle style)
    {
        *((int *) self) = (int) style;
    }

    /// <summary>
    /// path is forwarded by pointer, so glg sees the caller's object rather than a copy made here.
    /// </summary>
    internal static unsafe void SetSlideshowPath(CNorbelioSlideshowModel* self, std.dv* path)
    {
        glg((CNorbelioSlideshowConfig*) self, path);
    }

    internal static unsafe void SetSettingWindowPos(CNorbelioSlideshowModel* self, int x, int y)
    {
        gkt((CNorbelioSlideshowConfig*) self, x, y);
    }

    internal static unsafe void SetStartWindowPos(CNorbelioSlideshowModel* self, int x, int y)
    {
        gkv((CNorbelioSlideshowConfig*) self, x, y);
    }

    /// <summary>
    /// bMaximized is marshalled as a one-byte bool; w, h and the flag are forwarded to gkx in that
    /// order.
    /// </summary>
    internal static unsafe void SetMainWindowSize(CNorbelioSlideshowModel* self, int w, int h, [MarshalAs(UnmanagedType.U1)] bool bMaximized)
    {
        gkx((CNorbelioSlideshowConfig*) self, w, h, bMaximized);
    }

    /// <summary>
    /// Runs gqh on the object first, then frees its 224 bytes only when bit 0 of flags is set, and
    /// returns self either way. Example: flags 1 or 3 runs gqh and frees the block; flags 0 or 2
    /// only runs gqh and leaves the memory to the caller. After a freeing call the returned pointer
    /// must not be dereferenced.
    /// </summary>
    internal static unsafe void* DestroySlideshowModel(CNorbelioSlideshowModel* self, uint flags)
    {
        gqh(self);
        if (0 != (flags & 1))
        {
            delete(self, 224ul);
        }
        return self;
    }

    internal static unsafe void* PlacementNewAd(ulong size, void* _Where, g.__clr_placement_new_t tag)
    {
        return _Where;
    }

    /// <summary>
    /// Reads the first 4 bytes of the source as its Type with no range check, so any stored int
    /// comes back cast to the enum.
    /// </summary>
    internal static unsafe CNorbelioTimelineSource.Type GetTimelineSourceType(CNorbelioTimelineSource* self)
    {
        return (CNorbelioTimelineSource.Type) (*((int *) self));
    }

    /// <summary>
    /// Only stored values 2 and 3 give true; every other value, including negatives and anything
    /// above 3, falls to the default branch and gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTimelineSourceKindTwoOrThree(CNorbelioTimelineSource* self)
    {
        int result;
        int type;
        type = *((int *) self);
        switch (type)
        {
        case 2:
        case 3:
        {
            result = 1;
            break;
        }
        default:
        {
            result = 0;
            break;
        }
        }
        return (0 != result);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTimelineSourceKindThree(CNorbelioTimelineSource* self)
    {
        return (3 == *((int *) self));
    }

    /// <summary>
    /// Kind 4 is also the case HasPositiveDuration rejects before calling anything else.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTimelineSourceKindFour(CNorbelioTimelineSource* self)
    {
        return (4 == *((int *) self));
    }

    internal static unsafe CNorbelioSlideshowConfig* AsSlideshowConfig(CNorbelioSlideshowModel* self)
    {
        return (CNorbelioSlideshowConfig*) self;
    }

    /// <summary>
    /// Rounds a time to the nearest multiple of 333666.66666666663. The quotient plus 0.5 is
    /// truncated to int, multiplied back, and rounded again by adding 0.5 before truncating to
    /// long. Example: 1,000,000 / 333666.67 is about 2.997, plus 0.5 gives 3.497, truncated to 3; 3
    /// * 333666.67 is about 1,001,000, plus 0.5 truncates to 1001000. The truncation runs toward
    /// zero, so this round-half-up behaviour holds for non-negative times.
    /// </summary>
    internal static unsafe long FitToFrame(long* llTime)
    {
        return (long) ((int) ((*llTime) / 333666.66666666663 + 0.5) * 333666.66666666663 + 0.5);
    }

    internal static unsafe void ReleaseTimelineSourceNoOp(CNorbelioTimelineSource* self)
    {
    }

    /// <summary>
    /// Kind 4 returns false before gxa or gwz is consulted. Otherwise a true result from gxa also
    /// gives false, and only then is gwz compared with zero, so a zero or negative value gives
    /// false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasPositiveDuration(CNorbelioTimelineSource* self)
    {
        if (4 == *((int *) self))
        {
            return false;
        }
        if (gxa(self))
        {
            return false;
        }
        return (0 < gwz(self));
    }

    /// <summary>
    /// A -1 from gxk is passed back unchanged so it stays recognisable; any other index is shifted
    /// by the int in the first 4 bytes of self. Example: gxk returns 2 and the stored base is 10,
    /// giving 12.
    /// </summary>
    internal static unsafe int GetTimelineIndexAt(CNorbelioTimelineInfo* self, long* llPos, [MarshalAs(UnmanagedType.U1)] bool bLocalTime)
    {
        int index;
        index = gxk(self, llPos, bLocalTime);
        if (-1 != index)
        {
            index = index + *((int *) self);
        }
        return index;
    }

    /// <summary>
    /// Reads the address in the first word of self and returns the address 16 bytes past it, where
    /// this code keeps the stored source pointer; the 16 bytes before it are not read here.
    /// </summary>
    internal static unsafe CNorbelioTimelineSource** GetTimelineSourceArray(std.qn* self)
    {
        return (CNorbelioTimelineSource**) (*((long *) self) + 16);
    }

    /// <summary>
    /// Passes the address held in self's first word, together with _Val, to gzp.
    /// </summary>
    internal static unsafe void AssignTimelineInfoRange(std.ly* self, CNorbelioTimelineInfo** _Val)
    {
        gzp(self, (std.ma*) (*((long *) self)), _Val);
    }

    /// <summary>
    /// Delegates to FreeTimelineInfoBuffer, so the list's head block is released as part of the
    /// clear.
    /// </summary>
    internal static unsafe void ClearTimelineInfoList(std.ly* self)
    {
        FreeTimelineInfoBuffer(self);
    }

    internal static unsafe void AssignTimelineSourceRange(std.jk* self, CNorbelioTimelineSource** _Val)
    {
        gzs(self, (std.jn*) (*((long *) self)), _Val);
    }

    /// <summary>
    /// Only the first 8-byte word of the list is copied into result, which then refers to the same
    /// head address.
    /// </summary>
    internal static unsafe std.qn* CopyTimelineSourceListTo(std.jk* self, std.qn* result)
    {
        *((long *) result) = *((long *) self);
        return result;
    }

    internal static unsafe void ClearTimelineSourceList(std.jk* self)
    {
        FreeTimelineSourceBuffer(self);
    }

    /// <summary>
    /// node becomes the stored address; list is not kept.
    /// </summary>
    internal static unsafe std.qn* InitTimelineSourceRange(std.qn* self, std.jn* node, std.jo* list)
    {
        *((long *) self) = (long) node;
        return self;
    }

    internal static unsafe void ReleaseMbNoOp(std.mb* self)
    {
    }

    internal static unsafe std.qo* AsTimelineInfoBase(std.ly* self)
    {
        return (std.qo*) self;
    }

    /// <summary>
    /// Hands gzo the head address held in self's first word, then frees that 24-byte head block.
    /// gzo has to run first because it still receives the head address. Self's first word is not
    /// cleared afterwards, so it keeps the released address until something resets it.
    /// </summary>
    internal static unsafe void FreeTimelineInfoBuffer(std.ly* self)
    {
        gzo((std.qo*) self, (std.ma*) (*((long *) self)));
        delete((void*) (*((long *) self)), 24ul);
    }

    internal static unsafe void ReleaseJoNoOp(std.jo* self)
    {
    }

    internal static unsafe std.qp* AsTimelineSourceBase(std.jk* self)
    {
        return (std.qp*) self;
    }

    internal static unsafe std.qp* AsTimelineSourceBaseAlt(std.jk* self)
    {
        return (std.qp*) self;
    }

    /// <summary>
    /// Same order as FreeTimelineInfoBuffer: gzr gets the head address first, then the 24-byte head
    /// block is freed, and the first word of self still holds that address afterwards.
    /// </summary>
    internal static unsafe void FreeTimelineSourceBuffer(std.jk* self)
    {
        gzr((std.qp*) self, (std.jn*) (*((long *) self)));
        delete((void*) (*((long *) self)), 24ul);
    }

    internal static unsafe std.jp* CopyTimelineSourceIteratorTo(std.jk* self, std.jp* result)
    {
        *((long *) result) = *((long *) self);
        return result;
    }

    internal static unsafe std.hx* CopySourceItemIteratorTo(std.hu* self, std.hx* result)
    {
        *((long *) result) = *((long *) self);
        return result;
    }

    internal static unsafe std.hy* ReturnHyAllocator(std.hy* self, std.hy* _Al)
    {
        return self;
    }

    internal static unsafe std.hy* ReturnHyAssignTarget(std.hy* self, std.hy* source)
    {
        return self;
    }

    internal static unsafe std.qo* AsTimelineInfoBaseFromQq(std.qq* self)
    {
        return (std.qo*) self;
    }

    internal static unsafe std.ma* AllocateTimelineInfos(std.qo* self, ulong _Count)
    {
        if (0x0AAAAAAAAAAAAAAA < _Count)
        {
            fgn();
        }
        ulong byteCount;
        byteCount = _Count * 24;
        void* buffer;
        if (4096 <= byteCount)
        {
            buffer = fml(byteCount);
        }
        else
        {
            if (0 != byteCount)
            {
                buffer = @new(byteCount);
            }
            else
            {
                buffer = (void*) 0;
            }
        }
        return (std.ma*) buffer;
    }

    internal static unsafe std.qp* AsTimelineSourceBaseFromQr(std.qr* self)
    {
        return (std.qp*) self;
    }

    internal static unsafe std.qp* AsTimelineSourceBaseFromQrAlt(std.qr* self)
    {
        return (std.qp*) self;
    }

    /// <summary>
    /// Same limit, 24-byte element size and size thresholds as AllocateTimelineInfos.
    /// </summary>
    internal static unsafe std.jn* AllocateTimelineSources(std.qp* self, ulong _Count)
    {
        if (0x0AAAAAAAAAAAAAAA < _Count)
        {
            fgn();
        }
        ulong byteCount;
        byteCount = _Count * 24;
        void* buffer;
        if (4096 <= byteCount)
        {
            buffer = fml(byteCount);
        }
        else
        {
            if (0 != byteCount)
            {
                buffer = @new(byteCount);
            }
            else
            {
                buffer = (void*) 0;
            }
        }
        return (std.jn*) buffer;
    }

    internal static unsafe std.jo* ReturnJoArg(std.jo* _Val)
    {
        return _Val;
    }

    internal static unsafe std.jk* ReturnJkArg(std.jk* _Val)
    {
        return _Val;
    }

    internal static unsafe void SwapTimelineSourceRangeNoOp(std.qp* _Left, std.qp* _Right)
    {
    }

    /// <summary>
    /// _First and _Last arrive by value, so hbg works on copies and the caller's iterators stay
    /// unchanged.
    /// </summary>
    internal static unsafe void InsertTimelineSourceRange(std.jk* self, std.jp _First, std.jp _Last)
    {
        hbg(self, _First, _Last);
    }

    internal static unsafe std.jp* ReturnJpArg(std.jp* _It)
    {
        return _It;
    }

    internal static unsafe void AssignTimelineInfoPointer(std.ma** _Obj, std.ma** source)
    {
        *((long *) _Obj) = *((long *) source);
    }

    /// <summary>
    /// Passes delete a fixed 24 bytes, the size of one element from AllocateTimelineInfos; the
    /// allocator argument is not consulted.
    /// </summary>
    internal static unsafe void DeallocateTimelineInfo(std.qo* _Al, std.ma* _Ptr)
    {
        delete(_Ptr, 24ul);
    }

    internal static unsafe void AssignTimelineSourcePointer(std.jn** _Obj, std.jn** source)
    {
        *((long *) _Obj) = *((long *) source);
    }

    internal static unsafe void DeallocateTimelineSource(std.qp* _Al, std.jn* _Ptr)
    {
        delete(_Ptr, 24ul);
    }

    internal static unsafe void DestroyQtList(std.qt* self)
    {
        hat((std.qx*) self);
    }

    internal static unsafe void DestroyQuList(std.qu* self)
    {
        hau((std.qy*) self);
    }

    /// <summary>
    /// Matches the count limit checked in AllocateTimelineInfos and AllocateTimelineSources.
    /// </summary>
    internal static unsafe ulong MaxTimelineInfoCount(std.ly* self)
    {
        return 0x0AAAAAAAAAAAAAAA;
    }

    internal static unsafe std.qo* ReturnQoArg(std.qo* self)
    {
        return self;
    }

    internal static unsafe ulong MaxTimelineSourceCount(std.jk* self)
    {
        return 0x0AAAAAAAAAAAAAAA;
    }

    internal static unsafe std.qp* ReturnQpArg(std.qp* self)
    {
        return self;
    }

    internal static unsafe std.qo* AsTimelineInfoBaseAlt(std.ly* self)
    {
        return (std.qo*) self;
    }

    internal static unsafe ulong MaxTimelineInfoCountFromQo(std.qo* allocator)
    {
        return 0x0AAAAAAAAAAAAAAA;
    }

    internal static unsafe ulong MaxTimelineSourceCountFromQp(std.qp* allocator)
    {
        return 0x0AAAAAAAAAAAAAAA;
    }

    internal static unsafe std.qo* AsTimelineInfoBaseFromQqAlt(std.qq* self)
    {
        return (std.qo*) self;
    }

    internal static unsafe void DeallocateTimelineInfoAlt(std.qo* _Al, std.ma* _Ptr)
    {
        delete(_Ptr, 24ul);
    }

    internal static unsafe CNorbelioTimelineInfo** ReturnTimelineInfoPointerArg(CNorbelioTimelineInfo** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void DeallocateTimelineSourceAlt(std.qp* _Al, std.jn* _Ptr)
    {
        delete(_Ptr, 24ul);
    }

    internal static unsafe CNorbelioTimelineSource** ReturnTimelineSourcePointerArg(CNorbelioTimelineSource** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void DestroyTimelineSourceRangeNoOp(std.jp* _First, std.jp* _Last)
    {
    }

    internal static unsafe std.hy* ReturnHyArg(std.hy* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.hx* ReturnHxArg(std.hx* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.ma** ReturnTimelineInfoPointerVal(std.ma** _Val)
    {
        return _Val;
    }

    internal static unsafe void* TimelineInfoPointerAsVoid(std.ma** _It)
    {
        return _It;
    }

    internal static unsafe std.ma** ReturnTimelineInfoPointerRef(std.ma** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void DestroyTimelineInfoPointerNoOp(std.ma** _Obj)
    {
    }

    internal static unsafe std.jn** ReturnTimelineSourcePointerVal(std.jn** _Val)
    {
        return _Val;
    }

    internal static unsafe void* TimelineSourcePointerAsVoid(std.jn** _It)
    {
        return _It;
    }

    internal static unsafe std.jn** ReturnTimelineSourcePointerRef(std.jn** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void DestroyTimelineSourcePointerNoOp(std.jn** _Obj)
    {
    }

    internal static unsafe void AssignHvPointer(std.hv** _Obj, std.hv** source)
    {
        *((long *) _Obj) = *((long *) source);
    }

    /// <summary>
    /// Stores the new address in *_Val and returns the one it replaced. Example: old 0x10 and new
    /// 0x20 return 0x10 and leave 0x20. If both arguments name the same slot, its value is returned
    /// and kept.
    /// </summary>
    internal static unsafe std.hv* ExchangeHvPointer(std.hv** _Val, std.hv** _New_val)
    {
        std.hv* previous;
        previous = (std.hv*) (*((long *) _Val));
        *((long *) _Val) = *((long *) _New_val);
        return previous;
    }

    internal static unsafe void AssignTimelineSourcePointerAlt(std.jn** _Obj, std.jn** source)
    {
        *((long *) _Obj) = *((long *) source);
    }

    internal static unsafe CNorbelioTimelineSource** ReturnTimelineSourcePointerVal2(CNorbelioTimelineSource** _Val)
    {
        return _Val;
    }

    internal static unsafe void DestroyTimelineSourcePointerAlt(std.qp* allocator, CNorbelioTimelineSource** _Ptr)
    {
    }

    internal static unsafe void AssignTimelineInfoPointerAlt(std.ma** _Obj, std.ma** source)
    {
        *((long *) _Obj) = *((long *) source);
    }

    internal static unsafe CNorbelioTimelineInfo** ReturnTimelineInfoPointerVal2(CNorbelioTimelineInfo** _Val)
    {
        return _Val;
    }

    internal static unsafe void DestroyTimelineInfoPointerAlt(std.qo* allocator, CNorbelioTimelineInfo** _Ptr)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NotEqualSourceItems(std.hx* self, std.hx* _Right)
    {
        return !(*((long *) self) == *((long *) _Right));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool EqualSourceItems(std.hx* self, std.hx* _Right)
    {
        return (*((long *) self) == *((long *) _Right));
    }

    /// <summary>
    /// Same 16-byte offset past the stored address as GetTimelineSourceArray, here typed as source
    /// item pointers.
    /// </summary>
    internal static unsafe CNorbelioSourceItem** GetSourceItemArray(std.hx* self)
    {
        return (CNorbelioSourceItem**) (*((long *) self) + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool EqualSourceIterators(std.jp* self, std.jp* _Right)
    {
        return (*((long *) self) == *((long *) _Right));
    }

    internal static unsafe CNorbelioTimelineSource** GetSourceIteratorArray(std.jp* self)
    {
        return (CNorbelioTimelineSource**) (*((long *) self) + 16);
    }

    internal static unsafe void CopyTimelineInfoPointer(std.qo* allocator, CNorbelioTimelineInfo** _Ptr, CNorbelioTimelineInfo** source)
    {
        *((long *) _Ptr) = *((long *) source);
    }

    internal static unsafe void CopyTimelineSourcePointer(std.qp* allocator, CNorbelioTimelineSource** _Ptr, CNorbelioTimelineSource** source)
    {
        *((long *) _Ptr) = *((long *) source);
    }

    internal static unsafe std.jp* ReturnJpArgAlt(std.jp* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reads the address held in the first word of _List_data and passes it to hdh along with both
    /// objects.
    /// </summary>
    internal static unsafe void AssignTimelineSourceList(std.qz* self, std.jo* _List_data)
    {
        hdh(self, _List_data, (std.jq*) (*((long *) _List_data)));
    }

    internal static unsafe std.hv* ExchangeHvPointerAlt(std.hv** _Val, std.hv** _New_val)
    {
        std.hv* previous;
        previous = (std.hv*) (*((long *) _Val));
        *((long *) _Val) = *((long *) _New_val);
        return previous;
    }

    /// <summary>
    /// Same exchange for a plain ulong: returns the old value after writing the new one. Example:
    /// old 5 and new 9 return 5 and leave 9.
    /// </summary>
    internal static unsafe ulong ExchangeUlongValue(ulong * _Val, ulong * _New_val)
    {
        ulong previous;
        previous = *((ulong *) _Val);
        *((ulong *) _Val) = *((ulong *) _New_val);
        return previous;
    }

    internal static unsafe std.hv** ReturnHvPointerRef(std.hv** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.jn** ReturnJnPointerRef(std.jn** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.ma** ReturnMaPointerRef(std.ma** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Replaces the stored address with the value behind the void pointer and returns the previous
    /// address with its original type.
    /// </summary>
    internal static unsafe std.hv* ExchangeHvWithVoid(std.hv** _Val, void** _New_val)
    {
        std.hv* previous;
        previous = (std.hv*) (*((long *) _Val));
        *((long *) _Val) = *((long *) _New_val);
        return previous;
    }

    internal static unsafe void AssignJnPointer(std.jn** _Obj, std.jn** source)
    {
        *((long *) _Obj) = *((long *) source);
    }

    internal static unsafe std.jn* ExchangeJnPointer(std.jn** _Val, std.jn** _New_val)
    {
        std.jn* previous;
        previous = (std.jn*) (*((long *) _Val));
        *((long *) _Val) = *((long *) _New_val);
        return previous;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NotEqualSourceIterators(std.jp* self, std.jp* _Right)
    {
        return !(*((long *) self) == *((long *) _Right));
    }

    internal static unsafe void* TimelineInfoPointerAsVoid(CNorbelioTimelineInfo** _It)
    {
        return _It;
    }

    internal static unsafe void* TimelineSourcePointerAsVoid2(CNorbelioTimelineSource** _It)
    {
        return _It;
    }

    internal static unsafe std.jn* ExchangeJnPointerAlt(std.jn** _Val, std.jn** _New_val)
    {
        std.jn* previous;
        previous = (std.jn*) (*((long *) _Val));
        *((long *) _Val) = *((long *) _New_val);
        return previous;
    }

    internal static unsafe std.jn** ReturnJnPointerRefAlt(std.jn** _Arg)
    {
        return _Arg;
    }

    internal static uint ThreeUint()
    {
        return 3;
    }

    internal static unsafe void* PlacementNewAd(ulong size, void* _Where, j.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe void ResetTimer(CNorbelioTimer* self)
    {
        hdp(self);
    }

    /// <summary>
    /// As with the list helpers, the window info sits 16 bytes past the node address kept in the
    /// first word.
    /// </summary>
    internal static unsafe CNorbelioTimer.WNDINFO* GetTimerWindowInfo(std.rb* self)
    {
        return (CNorbelioTimer.WNDINFO*) (*((long *) self) + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NotEqualTimerNodes(std.ra* self, std.ra* _Right)
    {
        return !(*((long *) self) == *((long *) _Right));
    }

    /// <summary>
    /// Passes self's head address, read from its first word, with _Val to het.
    /// </summary>
    internal static unsafe void SetTimerWindowInfo(std.rc* self, CNorbelioTimer.WNDINFO* _Val)
    {
        het(self, (std.rd*) (*((long *) self)), _Val);
    }

    internal static unsafe std.rb* CopyTimerNodeTo(std.rc* self, std.rb* result)
    {
        *((long *) result) = *((long *) self);
        return result;
    }

    /// <summary>
    /// Delegates to FreeTimerList, so the head block is released along with the clear.
    /// </summary>
    internal static unsafe void ClearTimerList(std.rc* self)
    {
        FreeTimerList(self);
    }

    internal static unsafe std.rb* InitTimerNode(std.rb* self, std.rd* node, std.re* list)
    {
        *((long *) self) = (long) node;
        return self;
    }

    internal static unsafe std.ra* InitTimerIterator(std.ra* self, std.rd* node, std.re* list)
    {
        *((long *) self) = (long) node;
        return self;
    }

    internal static unsafe CNorbelioTimer.WNDINFO* ReturnWindowInfoArg(CNorbelioTimer.WNDINFO* _Val)
    {
        return _Val;
    }

    internal static unsafe CNorbelioTimer.WNDINFO* GetTimerWindowInfoAlt(std.rb* self)
    {
        return (CNorbelioTimer.WNDINFO*) (*((long *) self) + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool EqualTimerNodes(std.ra* self, std.ra* _Right)
    {
        return (*((long *) self) == *((long *) _Right));
    }

    internal static unsafe std.rg* InitTimerNodeList(std.rg* self, std.rd* _Pnode, std.re* _Plist)
    {
        *((long *) self) = (long) _Pnode;
        return self;
    }

    internal static unsafe std.rh* AsTimerListBase(std.rc* self)
    {
        return (std.rh*) self;
    }

    /// <summary>
    /// hey receives the head address before that 32-byte head block is freed. Self's first word
    /// still holds the released address afterwards.
    /// </summary>
    internal static unsafe void FreeTimerList(std.rc* self)
    {
        hey((std.rh*) self, (std.rd*) (*((long *) self)));
        delete((void*) (*((long *) self)), 32ul);
    }

    /// <summary>
    /// Stores _Where directly as result's address; self is not read.
    /// </summary>
    internal static unsafe std.rb* CopyTimerNodeAt(std.rc* self, std.rb* result, std.rd* _Where)
    {
        *((long *) result) = (long) _Where;
        return result;
    }

    internal static unsafe CNorbelioTimer.WNDINFO* GetTimerWindowInfoFromIterator(std.ra* self)
    {
        return (CNorbelioTimer.WNDINFO*) (*((long *) self) + 16);
    }

    internal static unsafe std.rh* AsTimerListBaseAlt(std.ri* self)
    {
        return (std.rh*) self;
    }

    internal static unsafe void DestroyTimerNodeNoOp(std.re* self, std.rd* _Ptr)
    {
    }

    internal static unsafe std.rd* AllocateTimerNodes(std.rh* self, ulong _Count)
    {
        if (0x7FFFFFFFFFFFFFF < _Count)
        {
            fgn();
        }
        ulong byteCount;
        byteCount = _Count * 32;
        void* buffer;
        if (4096 <= byteCount)
        {
            buffer = fml(byteCount);
        }
        else
        {
            if (0 != byteCount)
            {
                buffer = @new(byteCount);
            }
            else
            {
                buffer = (void*) 0;
            }
        }
        return (std.rd*) buffer;
    }

    /// <summary>
    /// Frees a fixed 32 bytes, one element's size in AllocateTimerNodes; the allocator argument is
    /// not consulted.
    /// </summary>
    internal static unsafe void DeallocateTimerNode(std.rh* _Al, std.rd* _Ptr)
    {
        delete(_Ptr, 32ul);
    }

    internal static unsafe std.re* ReturnReArg(std.re* _Val)
    {
        return _Val;
    }

    internal static unsafe CNorbelioTimer.WNDINFO* ReturnWindowInfoArgAlt(CNorbelioTimer.WNDINFO* _Val)
    {
        return _Val;
    }

    internal static unsafe void AssignTimerNodePointer(std.rd** _Obj, std.rd** source)
    {
        *((long *) _Obj) = *((long *) source);
    }

    internal static unsafe void DeallocateTimerNodeAlt(std.rh* _Al, std.rd* _Ptr)
    {
        delete(_Ptr, 32ul);
    }

    internal static unsafe std.re* ReturnReArgAlt(std.re* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Same limit and 32-byte size as AllocateTimerNodes, computed without allocating. Example: 3
    /// nodes give 96 bytes.
    /// </summary>
    internal static ulong ByteSizeForTimerNodes(ulong _Count)
    {
        if (0x7FFFFFFFFFFFFFF < _Count)
        {
            fgn();
        }
        return _Count * 32;
    }

    internal static unsafe void DestroyRjList(std.rj* self)
    {
        hfi((std.rl*) self);
    }

    /// <summary>
    /// The same count limit that AllocateTimerNodes and ByteSizeForTimerNodes check.
    /// </summary>
    internal static unsafe ulong MaxTimerNodeCount(std.rc* self)
    {
        return 0x7FFFFFFFFFFFFFF;
    }

    internal static unsafe std.rh* ReturnRhArg(std.rh* self)
    {
        return self;
    }

    internal static unsafe std.rh* AsTimerNodeBase(std.rc* self)
    {
        return (std.rh*) self;
    }

    internal static unsafe ulong MaxTimerNodeCountFromRh(std.rh* allocator)
    {
        return 0x7FFFFFFFFFFFFFF;
    }

    internal static unsafe std.rh* AsTimerNodeBaseAlt(std.ri* self)
    {
        return (std.rh*) self;
    }

    internal static unsafe void DestroyWindowInfoNoOp(std.rh* allocator, CNorbelioTimer.WNDINFO* _Ptr)
    {
    }

    internal static unsafe CNorbelioTimer.WNDINFO* ReturnWindowInfoArgAlt2(CNorbelioTimer.WNDINFO* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.rd** ReturnRdPointerRef(std.rd** _Val)
    {
        return _Val;
    }

    internal static unsafe void* RdPointerAsVoid(std.rd** _It)
    {
        return _It;
    }

    internal static unsafe std.rd** ReturnRdPointerRefAlt(std.rd** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void DestroyRdPointerNoOp(std.rd** _Obj)
    {
    }

    internal static unsafe void AssignRdPointer(std.rd** _Obj, std.rd** source)
    {
        *((long *) _Obj) = *((long *) source);
    }

    internal static unsafe std.rd** ReturnRdPointerRefAlt2(std.rd** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void* WindowInfoAsVoid(CNorbelioTimer.WNDINFO* _It)
    {
        return _It;
    }

    internal static unsafe void* PlacementNewAd(ulong size, void* _Where, l.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe ATL.rm* ResetAtlRm(ATL.rm* self)
    {
        *((long *) self) = 0;
        return self;
    }

    /// <summary>
    /// Reinterprets self as the address of its stored interface pointer, so a caller can write a
    /// new pointer into the slot through the result.
    /// </summary>
    internal static unsafe IXMLDOMText** AsXmlTextPointer(ATL.rn* self)
    {
        return (IXMLDOMText**) self;
    }

    /// <summary>
    /// Returns the stored pointer and leaves the slot as it is, unlike TakeXmlElement, which clears
    /// it.
    /// </summary>
    internal static unsafe IXMLDOMText* GetXmlTextNode(ATL.rn* self)
    {
        return (IXMLDOMText*) (*((long *) self));
    }

    /// <summary>
    /// Returns the buffer address held in the first word; no characters are copied.
    /// </summary>
    internal static unsafe char* GetAtlRoBuffer(ATL.ro* self)
    {
        return (char*) (*((long *) self));
    }

    /// <summary>
    /// Reads the stored element pointer, then zeroes the slot, so the caller gets the pointer and
    /// the holder no longer refers to it. A second call returns null.
    /// </summary>
    internal static unsafe IXMLDOMElement* TakeXmlElement(ATL.ki* self)
    {
        IXMLDOMElement* element;
        element = (IXMLDOMElement*) (*((long *) self));
        *((long *) self) = 0;
        return element;
    }

    /// <summary>
    /// Passes the address in self's first word, together with _Val, to hhj.
    /// </summary>
    internal static unsafe void AssignXmlNodeRange(std.kc* self, XmlNode** _Val)
    {
        hhj(self, (XmlNode**) (*((long *) self)), _Val);
    }

    internal static unsafe ATL.rn* ResetAtlRn(ATL.rn* self)
    {
        *((long *) self) = 0;
        return self;
    }

    /// <summary>
    /// Calls free only when pBuff is a different address from the fixed buffer. When they are
    /// equal, the fixed buffer is left to whoever owns it.
    /// </summary>
    internal static unsafe void FreeIfNotFixedBuffer(char* pBuff, char* pszFixedBuffer, int nFixedBufferLength)
    {
        if (pBuff != pszFixedBuffer)
        {
            free(pBuff);
        }
    }
}
